<%@ WebHandler Language="C#" Class="Site_Interface.Ralsatia.Message" %>
