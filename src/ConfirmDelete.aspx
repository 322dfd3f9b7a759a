<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.ConfirmDelete" %>
<!DOCTYPE html>
<html>
<head><title>Delete contact</title></head>
<body>
<form id="Form1" runat="server">
<h2><asp:Label id="lblConfirmDeletion" runat="server" /></h2>
<p><asp:Label id="lblDeleteContactMsg" runat="server" /> <b><asp:Label id="lblItems" runat="server" /></b></p>
<p><asp:Button id="btnYes" runat="server" OnClick="btnYes_Click" /> <asp:Button id="btnNo" runat="server" OnClick="btnNo_Click" /></p>
</form>
</body>
</html>
