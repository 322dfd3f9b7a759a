<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Error" %>
<!DOCTYPE html>
<html>
<head><title>Error</title></head>
<body>
<form id="Form1" runat="server">
<p><asp:Image id="imgError" runat="server" AlternateText="!" /> <asp:Label id="lblErrorPageMsg" runat="server" /></p>
<p><asp:Label id="lblError" runat="server" /></p>
<p><asp:HyperLink id="hlPreviousPage" runat="server" NavigateUrl="javascript:history.back()" /></p>
</form>
</body>
</html>
