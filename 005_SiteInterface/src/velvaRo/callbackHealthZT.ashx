<%@ WebHandler Language="C#" Class="Site_Interface.velvaRo.callbackHealthZT" %>
