<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.app.list" %>
<%@ Register Src="~/uc/APP_QUERY.ascx" TagPrefix="uc" TagName="APP_QUERY" %>
<%@ Register Src="~/uc/ASKBOX.ascx" TagPrefix="uc" TagName="ASKBOX" %>
<%@ Register Src="~/uc/DELBOX.ascx" TagPrefix="uc" TagName="DELBOX" %>
<%@ Register Src="~/uc/SELBOX.ascx" TagPrefix="uc" TagName="SELBOX" %>
<form id="form1" runat="server">
    <uc:DELBOX ID="delbox1" runat="server" />
    <uc:ASKBOX ID="askbox1" runat="server" />
    <uc:APP_QUERY ID="query1" runat="server" />
    <uc:SELBOX ID="selbox1" runat="server" />
</form>
