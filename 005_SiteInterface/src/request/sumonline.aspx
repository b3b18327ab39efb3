<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sumonline.aspx.cs" Inherits="Site_Interface.request.sumonline" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<ul id="messageList" runat="server"></ul>
</body>
</html>
