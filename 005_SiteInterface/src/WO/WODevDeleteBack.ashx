<%@ WebHandler Language="C#" Class="Site_Interface.WO.WODevDeleteBack" %>
