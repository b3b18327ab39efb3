<%@ WebHandler Language="C#" Class="Site_Interface.TALDETO.LSTSeria2" %>
