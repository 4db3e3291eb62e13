<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.report.apprpttree" %>
<%@ Register Src="~/uc/DELBOX.ascx" TagPrefix="uc" TagName="DELBOX" %>
<form id="form1" runat="server">
    <uc:DELBOX ID="delbox1" runat="server" />
</form>
