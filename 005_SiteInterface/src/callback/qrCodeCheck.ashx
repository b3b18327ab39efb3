<%@ WebHandler Language="C#" Class="Site_Interface.callback.qrCodeCheck" %>
