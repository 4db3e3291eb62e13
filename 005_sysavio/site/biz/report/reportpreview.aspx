<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.report.reportpreview" %>
<%@ Register Src="~/uc/SELBOX.ascx" TagPrefix="uc" TagName="SELBOX" %>
<form id="form1" runat="server">
    <uc:SELBOX ID="selbox1" runat="server" />
</form>
