<%@ WebHandler Language="C#" Class="Site_Interface.STKqjl.STRecord1" %>
