<%@ WebHandler Language="C#" Class="Site_Interface.parking.Parking1" %>
