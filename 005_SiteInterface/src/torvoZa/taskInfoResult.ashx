<%@ WebHandler Language="C#" Class="Site_Interface.torvoZa.taskInfoResult" %>
