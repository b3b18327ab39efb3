<%@ WebHandler Language="C#" Class="Site_Interface.BRINEZA.HatDetection" %>
