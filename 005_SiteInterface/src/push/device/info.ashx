<%@ WebHandler Language="C#" Class="Site_Interface.push.device.info" %>
