<%@ Control Language="C#" AutoEventWireup="true" Inherits="sysavio.uc.ASKBOX" %>
