<%@ Page Language="C#" AutoEventWireup="true" Inherits="ComposeMessageCE" ValidateRequest="false" EnableEventValidation="false" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<%@ Register TagPrefix="ce" Namespace="CuteEditor" Assembly="CuteEditor" %>
<!DOCTYPE html>
<html>
<head>
<title>Compose</title>
<script type="text/javascript">
function showDiv(id) {
	var d = document.getElementById(id);
	d.style.display = (d.style.display == 'none') ? 'block' : 'none';
}
function switchEditMode() {
	var plain = document.getElementById('chkPlainText').checked;
	document.getElementById('hdnPlainTextEdit').value = plain ? 'true' : 'false';
	document.getElementById('richText').style.display = plain ? 'none' : 'block';
	document.getElementById('plainText').style.display = plain ? 'block' : 'none';
}
function refreshFileTree() {
	if (top.frames['folderlist']) top.frames['folderlist'].location.reload();
	return true;
}
// Copies the visible recipient and subject fields into the hidden fields the server reads.
function PrepareSend() {
	var pairs = [['txtTo', 'hdnTo'], ['txtCC', 'hdnCc'], ['txtBCC', 'hdnBcc'], ['txtSubject', 'hdnSubject']];
	for (var i = 0; i < pairs.length; i++)
		document.getElementById(pairs[i][1]).value = document.getElementById(pairs[i][0]).value;
}
function openSpellCheck() {
	window.open('SpellCheck.aspx', 'SpellCheck', 'width=460,height=420,resizable=yes');
}
// Auto-suggest: while the user types in To, Cc or Bcc, the contacts of sContacts (written by the server when
// the option is on) that hold the part after the last comma or semicolon are offered; taking one puts it in
// that part with the name quoted, as Send's check wants it. Distribution lists (entries with the hidden list
// marker, an HTML comment) are left out.
function setupAutoSuggest() {
	if (typeof sContacts == 'undefined') return;
	var decoder = document.createElement('textarea'), entries = [], ids = ['txtTo', 'txtCC', 'txtBCC'];
	for (var i = 0; i < sContacts.length; i++) {
		if (sContacts[i].indexOf('\x3C!--') >= 0) continue;
		decoder.innerHTML = sContacts[i];
		entries.push(decoder.value);
	}
	var list = document.createElement('datalist');
	list.id = 'contactSuggest';
	document.body.appendChild(list);
	for (i = 0; i < ids.length; i++) {
		var box = document.getElementById(ids[i]);
		box.setAttribute('list', list.id);
		box.setAttribute('autocomplete', 'off');
		box.oninput = function () { suggest(this, list, entries); };
	}
}
function suggest(box, list, entries) {
	var i, m, part;
	for (i = 0; i < entries.length; i++) {
		if (box.value != box.suggestPrefix + entries[i]) continue;
		m = /^(.+?)\s*<([^>]*)>$/.exec(entries[i]);
		if (m) box.value = box.suggestPrefix + '"' + m[1] + '" <' + m[2] + '>';
	}
	m = /^((?:.*[,;])?\s*)(.*)$/.exec(box.value);
	box.suggestPrefix = m[1];
	part = m[2].toLowerCase();
	list.innerHTML = '';
	for (i = 0; i < entries.length && part != ''; i++) {
		if (entries[i].toLowerCase().indexOf(part) >= 0) {
			var option = document.createElement('option');
			option.value = m[1] + entries[i];
			list.appendChild(option);
		}
	}
}
// After a round trip the server keeps recipients and subject in the hidden fields and the
// attachment list in hdnAttachLabel: put them back on show.
window.onload = function () {
	var pairs = [['txtTo', 'hdnTo'], ['txtCC', 'hdnCc'], ['txtBCC', 'hdnBcc'], ['txtSubject', 'hdnSubject']];
	for (var i = 0; i < pairs.length; i++) {
		var t = document.getElementById(pairs[i][0]);
		if (t.value == '') t.value = document.getElementById(pairs[i][1]).value;
	}
	document.getElementById('divCc').style.display = document.getElementById('chkShowCc').checked ? 'block' : 'none';
	document.getElementById('divBcc').style.display = document.getElementById('chkShowBcc').checked ? 'block' : 'none';
	switchEditMode();
	setupAutoSuggest();
	var files = document.getElementById('hdnAttachLabel').value;
	document.getElementById('lblFilePath').innerHTML = files;
	document.getElementById('lblFilePathDiv').style.display = files != '' ? 'block' : 'none';
	document.getElementById('attachControlDiv').style.display =
		(files != '' || document.getElementById('hdnAttachmentClicked').value == 'true') ? 'block' : 'none';
};
</script>
</head>
<body>
<form id="compose" runat="server" enctype="multipart/form-data">
<input type="hidden" id="hdnSeqnum" runat="server" />
<input type="hidden" id="hdnFolder" runat="server" />
<input type="hidden" id="hdnCloseWindow" runat="server" />
<input type="hidden" id="hdnSendClicked" runat="server" />
<input type="hidden" id="hdnHome" runat="server" />
<input type="hidden" id="hdnPlainTextEdit" runat="server" />
<input type="hidden" id="hdnTo" runat="server" />
<input type="hidden" id="hdnCc" runat="server" />
<input type="hidden" id="hdnBcc" runat="server" />
<input type="hidden" id="hdnSubject" runat="server" />
<input type="hidden" id="hdnAttachLabel" runat="server" />
<input type="hidden" id="hdnAnswered" runat="server" />
<input type="hidden" id="hdnAttachmentClicked" runat="server" />

<h3><asp:Label id="lblNewMsg" runat="server" /></h3>
<div>
	<pw:ImageLinkButton id="lnkSend" runat="server" OnClick="lnkSend_Click" />
	<pw:ImageLinkButton id="lnkSaveDraft" runat="server" OnClick="lnkSaveDraft_Click" />
	<pw:ImageLinkButton id="lnkAddAttachment" runat="server" />
	<pw:ImageLinkButton id="lnkCancel" runat="server" OnClick="lnkCancel_Click" />
	<input type="button" value="Spelling" onclick="openSpellCheck()" />
</div>
<asp:Label id="lblError1" runat="server" ForeColor="Red" />

<div>
	<asp:CheckBox id="chkShowCc" runat="server" />
	<asp:CheckBox id="chkShowBcc" runat="server" />
	<asp:CheckBox id="chkPlainText" runat="server" />
	<asp:CheckBox id="chkSaveSent" runat="server" />
	<asp:CheckBox id="chkSaveRecip" runat="server" />
	<asp:DropDownList id="drpContactFolders" runat="server" />
	<asp:Label id="lblEncodingText" runat="server" />
	<asp:DropDownList id="drpMessageCharset" runat="server" />
	<input type="button" id="btnOptionsDone" runat="server" style="display:none" />
</div>

<table>
<tr><td><input type="button" id="btnHtmlTo" runat="server" onclick="window.open('ContactsAddCompose.aspx', 'AddContacts', 'width=600,height=500,resizable=yes')" /></td>
	<td><asp:TextBox id="txtTo" runat="server" Columns="70" /></td></tr>
</table>
<div id="divCc">
<table><tr><td><input type="button" id="btnHtmlCc" runat="server" onclick="window.open('ContactsAddCompose.aspx', 'AddContacts', 'width=600,height=500,resizable=yes')" /></td>
	<td><asp:TextBox id="txtCC" runat="server" Columns="70" /></td></tr></table>
</div>
<div id="divBcc" style="display:none">
<table><tr><td><input type="button" id="btnHtmlBcc" runat="server" onclick="window.open('ContactsAddCompose.aspx', 'AddContacts', 'width=600,height=500,resizable=yes')" /></td>
	<td><asp:TextBox id="txtBCC" runat="server" Columns="70" /></td></tr></table>
</div>
<table><tr><td><asp:Label id="lblSubject" runat="server" /></td>
	<td><asp:TextBox id="txtSubject" runat="server" Columns="70" /></td></tr></table>

<div id="attachControlDiv" runat="server" style="display:none">
	<table id="tblFileBrowsers" runat="server"><tr><td>
		<asp:Label id="lblFileToAttach" runat="server" />
		<input type="file" id="htmlInputFile" runat="server" />
		<asp:Button id="lbAddFile" runat="server" OnClick="lbAddFile_Click" />
	</td></tr></table>
	<div id="lblFilePathDiv" style="display:none">
		<asp:Label id="lblAttachments" runat="server" /> <span id="lblFilePath"></span>
	</div>
	<asp:LinkButton id="lbRemoveFile" runat="server" OnClick="lbRemoveFile_Click" style="display:none" />
	<asp:LinkButton id="lbRemoveAllFiles" runat="server" Visible="false" />
</div>

<div id="richText" runat="server">
	<ce:Editor id="txtMessage" runat="server" Width="100%" Height="300px" />
</div>
<div id="plainText" runat="server" style="display:none">
	<asp:TextBox id="txtPlainText" runat="server" TextMode="MultiLine" Columns="80" Rows="18" />
</div>
</form>
</body>
</html>
