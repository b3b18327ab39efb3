<%@ Application Codebehind="Global.asax.cs" Inherits="Site_Interface.Global" Language="C#" %>
