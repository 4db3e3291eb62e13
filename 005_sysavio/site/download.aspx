<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.download" %>
<form id="form1" runat="server">
</form>
