<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Contacts" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Contacts</title></head>
<body>
<form id="Form1" runat="server">
<h2><asp:Label id="lblContacts" runat="server" /></h2>
<p><pw:ImageLinkButton id="lnkNewContact" runat="server" OnClick="lnkNewContact_Click" />
	<pw:ImageLinkButton id="lnkNewGroup" runat="server" OnClick="lnkNewGroup_Click" /></p>
<asp:Literal id="litTable" runat="server" />
</form>
</body>
</html>
