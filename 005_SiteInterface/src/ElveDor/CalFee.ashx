<%@ WebHandler Language="C#" Class="Site_Interface.ElveDor.CalFee" %>
