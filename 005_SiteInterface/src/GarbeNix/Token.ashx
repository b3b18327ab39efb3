<%@ WebHandler Language="C#" Class="Site_Interface.GarbeNix.Token" %>
