<%@ WebHandler Language="C#" Class="Site_Interface.api.websocket" %>
