<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.app.manageforapp" %>
<%@ Register Src="~/uc/APP_TOP.ascx" TagPrefix="uc" TagName="APP_TOP" %>
<form id="form1" runat="server">
    <uc:APP_TOP ID="topnav" runat="server" />
</form>
