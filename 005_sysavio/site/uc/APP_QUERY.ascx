<%@ Control Language="C#" AutoEventWireup="true" Inherits="sysavio.uc.APP_QUERY" %>
