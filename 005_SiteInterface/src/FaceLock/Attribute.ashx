<%@ WebHandler Language="C#" Class="Site_Interface.FaceLock.Attribute" %>
