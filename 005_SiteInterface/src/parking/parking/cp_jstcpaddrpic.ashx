<%@ WebHandler Language="C#" Class="Site_Interface.parking.parking.uploadfile" %>
