<%@ WebService Language="C#" Class="Site_Interface.DevService.FaceBlacklist" %>
