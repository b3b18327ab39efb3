<%@ WebHandler Language="C#" Class="Site_Interface.DevService.RecUserInfo" %>
