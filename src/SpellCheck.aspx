<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.SpellCheckCode" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head>
<title>Spelling</title>
<script type="text/javascript">
// The text being checked is the compose page's message field (plain or rich, whichever is on show).
function sourceField() {
	var w = window.opener || (parent != window ? parent.opener : null);
	if (!w || w.closed) return null;
	var d = w.document, mode = d.getElementById('hdnPlainTextEdit');
	return d.getElementById(mode && mode.value == 'true' ? 'txtPlainText' : 'txtMessage');
}
function changeWord(list) {
	document.getElementById('ReplacementWord').value = list.options[list.selectedIndex].value;
}
function closeWindow() {
	if (parent != window) parent.close(); else window.close();
}
window.onload = function () {
	var mode = document.getElementById('SpellMode'), field = sourceField();
	if (!mode || !field) return;
	if (mode.value == 'load') {
		document.getElementById('CurrentText').value = field.value;
		document.getElementById('WordIndex').value = '0';
		mode.value = 'start';
		document.getElementById('SpellingForm').submit();
	} else {
		field.value = document.getElementById('CurrentText').value;
	}
};
</script>
</head>
<body>
<form id="SpellingForm" runat="server">
<asp:Panel id="ModalFrame" runat="server" Visible="false">
	<iframe id="SpellCheckFrame" runat="server" src="SpellCheck.aspx" width="100%" height="400" frameborder="0"></iframe>
</asp:Panel>
<asp:Panel id="SuggestionForm" runat="server">
	<input type="hidden" id="WordIndex" runat="server" />
	<input type="hidden" id="CurrentText" runat="server" />
	<input type="hidden" id="IgnoreList" runat="server" />
	<input type="hidden" id="ReplaceKeyList" runat="server" />
	<input type="hidden" id="ReplaceValueList" runat="server" />
	<input type="hidden" id="ElementIndex" runat="server" />
	<input type="hidden" id="SpellMode" runat="server" value="load" />
	<table>
	<tr><td colspan="2"><asp:Label id="lblNotInDictionary" runat="server" /></td></tr>
	<tr><td><asp:Label id="CurrentWord" runat="server" Font-Bold="true" /></td>
		<td><asp:Button id="IgnoreButton" runat="server" OnClick="IgnoreButton_Click" />
			<asp:Button id="IgnoreAllButton" runat="server" OnClick="IgnoreAllButton_Click" /></td></tr>
	<tr><td colspan="2"><asp:Label id="lblChangeTo" runat="server" /></td></tr>
	<tr><td><asp:TextBox id="ReplacementWord" runat="server" /></td>
		<td><asp:Button id="AddButton" runat="server" OnClick="AddButton_Click" /></td></tr>
	<tr><td colspan="2"><asp:Label id="lblSuggestions" runat="server" /></td></tr>
	<tr><td><asp:ListBox id="Suggestions" runat="server" Rows="8" /></td>
		<td><asp:Button id="ReplaceButton" runat="server" OnClick="ReplaceButton_Click" /><br />
			<asp:Button id="ReplaceAllButton" runat="server" OnClick="ReplaceAllButton_Click" /><br />
			<asp:Button id="btnCancel" runat="server" /></td></tr>
	<tr><td colspan="2"><asp:Label id="StatusText" runat="server" /></td></tr>
	</table>
</asp:Panel>
</form>
</body>
</html>
