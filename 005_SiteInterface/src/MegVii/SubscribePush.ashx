<%@ WebHandler Language="C#" Class="Site_Interface.MegVii.SubscribePush" %>
