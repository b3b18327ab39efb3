<%@ WebHandler Language="C#" Class="Site_Interface.velvaRoNew.callbackDKLimit" %>
