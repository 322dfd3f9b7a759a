<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.ContactAdd" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Contact</title></head>
<body>
<%-- The text boxes sit directly in the form: lnkSave_Click reads them back as Request.Form["<id>"]. --%>
<form id="Form1" runat="server">
<h2><asp:Label id="lblHeader" runat="server" /></h2>
<p><pw:ImageLinkButton id="lnkSave" runat="server" OnClick="lnkSave_Click" />
	<pw:ImageLinkButton id="lnkCancel" runat="server" OnClick="lnkCancel_Click" /></p>
<p><asp:Image id="imgError" runat="server" AlternateText="!" /> <asp:Label id="lblError" runat="server" /></p>
<table>
<tr><th colspan="2" align="left"><asp:Label id="lblGenContactInfo" runat="server" /></th></tr>
<tr><td><asp:Label id="lblFirstName" runat="server" /></td><td><asp:TextBox id="txtFirstName" runat="server" /></td></tr>
<tr><td><asp:Label id="lblLastName" runat="server" /></td><td><asp:TextBox id="txtLastName" runat="server" /></td></tr>
<tr><td><asp:Label id="lblEmailAddress" runat="server" /></td><td><asp:TextBox id="txtEmailAddress" runat="server" /></td></tr>
<tr><th colspan="2" align="left"><asp:Label id="lblPhoneNumbers" runat="server" /></th></tr>
<tr><td><asp:Label id="lblHomePhone" runat="server" /></td><td><asp:TextBox id="txtHomePhone" runat="server" /></td></tr>
<tr><td><asp:Label id="lblMobilePhone" runat="server" /></td><td><asp:TextBox id="txtMobilePhone" runat="server" /></td></tr>
<tr><td><asp:Label id="lblBusinessPhone" runat="server" /></td><td><asp:TextBox id="txtBusPhone" runat="server" /></td></tr>
<tr><td><asp:Label id="lblBusinessFax" runat="server" /></td><td><asp:TextBox id="txtBusFax" runat="server" /></td></tr>
<tr><th colspan="2" align="left"><asp:Label id="lblCompanyInfo" runat="server" /></th></tr>
<tr><td><asp:Label id="lblCompanyName" runat="server" /></td><td><asp:TextBox id="txtCompName" runat="server" /></td></tr>
<tr><td><asp:Label id="lblJobTitle" runat="server" /></td><td><asp:TextBox id="txtJobTitle" runat="server" /></td></tr>
<tr><td><asp:Label id="lblDepartment" runat="server" /></td><td><asp:TextBox id="txtDepartment" runat="server" /></td></tr>
<tr><th colspan="2" align="left"><asp:Label id="lblBusAddress" runat="server" /></th></tr>
<tr><td><asp:Label id="lblBusStreet" runat="server" /></td><td><asp:TextBox id="txtBusStreet" runat="server" /></td></tr>
<tr><td><asp:Label id="lblBusCity" runat="server" /></td><td><asp:TextBox id="txtBusCity" runat="server" /></td></tr>
<tr><td><asp:Label id="lblBusState" runat="server" /></td><td><asp:TextBox id="txtBusState" runat="server" /></td></tr>
<tr><td><asp:Label id="lblBusZipCode" runat="server" /></td><td><asp:TextBox id="txtBusPostalCode" runat="server" /></td></tr>
<tr><td><asp:Label id="lblBusCountry" runat="server" /></td><td><asp:TextBox id="txtBusCountry" runat="server" /></td></tr>
<tr><th colspan="2" align="left"><asp:Label id="lblHomeAddress" runat="server" /></th></tr>
<tr><td><asp:Label id="lblHomeStreet" runat="server" /></td><td><asp:TextBox id="txtHomeStreet" runat="server" /></td></tr>
<tr><td><asp:Label id="lblHomeCity" runat="server" /></td><td><asp:TextBox id="txtHomeCity" runat="server" /></td></tr>
<tr><td><asp:Label id="lblHomeState" runat="server" /></td><td><asp:TextBox id="txtHomeState" runat="server" /></td></tr>
<tr><td><asp:Label id="lblHomeZipCode" runat="server" /></td><td><asp:TextBox id="txtHomePostalCode" runat="server" /></td></tr>
<tr><td><asp:Label id="lblHomeCountry" runat="server" /></td><td><asp:TextBox id="txtHomeCountry" runat="server" /></td></tr>
</table>
</form>
</body>
</html>
