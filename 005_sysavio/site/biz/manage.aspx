<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.biz.manage" %>
<%@ Register Src="~/uc/NAV.ascx" TagPrefix="uc" TagName="NAV" %>
<%@ Register Src="~/uc/TOP.ascx" TagPrefix="uc" TagName="TOP" %>
<form id="form1" runat="server">
    <uc:TOP ID="topnav" runat="server" />
    <uc:NAV ID="leftnav" runat="server" />
</form>
