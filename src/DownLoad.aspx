<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.DownLoad" %>
<html>
<body>
<form id="Form1" runat="server"></form>
</body>
</html>
