<%@ WebHandler Language="C#" Class="Site_Interface.request.real" %>
