<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Progress" %>
<!DOCTYPE html>
<html>
<head><title>Progress</title></head>
<body>
<form id="Form1" runat="server"><p>...</p></form>
</body>
</html>
