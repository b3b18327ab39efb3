<%@ WebHandler Language="C#" Class="Site_Interface.push.parkingLot.lanes" %>
