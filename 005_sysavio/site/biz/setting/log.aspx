<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.setting.log" %>
<%@ Register Src="~/uc/QUERY.ascx" TagPrefix="uc" TagName="QUERY" %>
<form id="form1" runat="server">
    <uc:QUERY ID="query1" runat="server" />
</form>
