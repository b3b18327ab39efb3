<%@ WebService Language="C#" Class="Site_Interface.torvoZa.taskInfo" %>
