<%@ WebHandler Language="C#" Class="Site_Interface.Attendance.DownPerson" %>
