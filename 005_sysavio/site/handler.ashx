<%@ WebHandler Language="C#" Class="sysavio.Handler" %>
