<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.FileNotFound" %>
<!DOCTYPE html>
<html>
<head><title>Not found</title></head>
<body>
<form id="Form1" runat="server">
<p><asp:Label id="lblApologies" runat="server" /></p>
<p><asp:Label id="lblPageNotFound" runat="server" /> <asp:Label id="lblPageNotFoundSpelling" runat="server" /></p>
<p><asp:HyperLink id="hlPreviousPage" runat="server" NavigateUrl="javascript:history.back()" /></p>
</form>
</body>
</html>
