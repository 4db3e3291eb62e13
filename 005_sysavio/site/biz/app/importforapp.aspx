<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.app.importforapp" %>
<form id="forms" runat="server">
</form>
