<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.ContactsAddCompose" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<!DOCTYPE html>
<html>
<head runat="server">
<title>Select names</title>
<style type="text/css">tr.selected { background: #cde; }</style>
<script type="text/javascript">
// Appends the addresses of the grid's selected rows (column 2) to the box with that id.
function AddSelectedRowValues(id) {
	var rows = grdContacts.getSelectedRows(), box = document.getElementById(id);
	for (var i = 0; i < rows.length; i++) {
		if (rows[i][2] == '') continue;
		box.value += (box.value.replace(/[\s,;]/g, '') == '' ? '' : ', ') + rows[i][2];
	}
}
// Hands To, Cc and Bcc to the compose window that opened this one, then closes.
function addContacts() {
	var pairs = [['txtTo', 'txtTo'], ['txtCc', 'txtCC'], ['txtBcc', 'txtBCC']];
	if (window.opener && !window.opener.closed) {
		for (var i = 0; i < pairs.length; i++) {
			var from = document.getElementById(pairs[i][0]).value, to = window.opener.document.getElementById(pairs[i][1]);
			if (from.replace(/[\s,;]/g, '') == '' || !to) continue;
			to.value += (to.value.replace(/[\s,;]/g, '') == '' ? '' : ', ') + from;
		}
	}
	closeWindow();
}
function closeWindow() {
	window.close();
}
</script>
</head>
<body>
<form id="Form1" runat="server">
<p><asp:Label id="lblSelectContactFolder" runat="server" />
	<asp:DropDownList id="dropContactFolders" runat="server" AutoPostBack="true" /></p>
<p><asp:Label id="lblSelectNames" runat="server" /></p>
<ComponentArt:ClientTemplate id="LoadingFeedbackTemplate" runat="server" />
<ComponentArt:ClientTemplate id="SliderTemplate_Client" runat="server" />
<ComponentArt:Grid id="grdContacts" runat="server">
	<Levels>
		<ComponentArt:GridLevel DataKeyField="ContactID">
			<Columns>
				<ComponentArt:GridColumn DataField="ContactID" Visible="false" />
				<ComponentArt:GridColumn DataField="DisplayName" />
				<ComponentArt:GridColumn DataField="EmailAddress" />
			</Columns>
		</ComponentArt:GridLevel>
	</Levels>
</ComponentArt:Grid>
<p><asp:Label id="lblMessageRecipients" runat="server" /></p>
<table>
<tr><td><asp:Button id="btnTo" runat="server" /></td><td><asp:TextBox id="txtTo" runat="server" Columns="60" /></td></tr>
<tr><td><asp:Button id="btnCc" runat="server" /></td><td><asp:TextBox id="txtCc" runat="server" Columns="60" /></td></tr>
<tr><td><asp:Button id="btnBcc" runat="server" /></td><td><asp:TextBox id="txtBcc" runat="server" Columns="60" /></td></tr>
</table>
<p><pw:ImageLinkButton id="lnkOK" runat="server" /> <pw:ImageLinkButton id="lnkClose" runat="server" /></p>
</form>
</body>
</html>
