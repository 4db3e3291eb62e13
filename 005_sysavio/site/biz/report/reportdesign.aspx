<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.report.reportdesign" %>
<%@ Register Src="~/uc/DELBOX.ascx" TagPrefix="uc" TagName="DELBOX" %>
<%@ Register Src="~/uc/SELBOX.ascx" TagPrefix="uc" TagName="SELBOX" %>
<form id="form1" runat="server">
    <uc:SELBOX ID="selbox1" runat="server" />
    <uc:DELBOX ID="delbox1" runat="server" />
</form>
