<%@ Page Language="C#" AutoEventWireup="true" Inherits="sysavio.main" %>
