<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.UserOptions" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<!DOCTYPE html>
<html>
<head>
<title>Options</title>
<script type="text/javascript" src="javascript/prototype/prototype.js"></script>
<script type="text/javascript">
// The auto-responder's and the vacation message's fields can be edited while their box is ticked.
function AutoResponderClick() {
	var off = !document.Form1.ckAutoRespondEnable.checked;
	document.Form1.txtAutoRespondForwardTo.disabled = off;
	document.Form1.txtAutoResponderMessage.disabled = off;
}
function VacationMessageClick() {
	document.Form1.txtVacationMessage.disabled = !document.Form1.ckVacationMessageEnable.checked;
}
// Keeps the auto-responder's fields in their hidden copies.
function PopHiddenFields() {
	document.Form1.hdnAutoRespondForwardTo.value = document.Form1.txtAutoRespondForwardTo.value;
	document.Form1.hdnAutoResponderMessage.value = document.Form1.txtAutoResponderMessage.value;
}
// UserOptionsAction.aspx answers with the chosen folder's auto-responder:
// <xml><result><Checked>True|False</Checked><ForwardTo/><Message/></result></xml>, or <result><error>.
function UpdateAR(transport) {
	var xml = transport.responseXML;
	var result = xml ? xml.getElementsByTagName('result')[0] : null;
	if (!result) return;
	var error = result.getElementsByTagName('error')[0];
	if (error) { alert(error.textContent); return; }
	document.Form1.ckAutoRespondEnable.checked = result.getElementsByTagName('Checked')[0].textContent == 'True';
	document.Form1.txtAutoRespondForwardTo.value = result.getElementsByTagName('ForwardTo')[0].textContent;
	document.Form1.txtAutoResponderMessage.value = result.getElementsByTagName('Message')[0].textContent;
	AutoResponderClick();
	PopHiddenFields();
}
</script>
</head>
<body>
<form id="Form1" runat="server">
<asp:Literal id="litJavascript" runat="server" />
<input type="hidden" id="hdnAutoRespondForwardTo" runat="server" />
<input type="hidden" id="hdnAutoResponderMessage" runat="server" />
<input type="hidden" id="hdnAutoRespondFolder" runat="server" />
<input type="hidden" id="hdnOrigPreviewExists" runat="server" />
<input type="hidden" id="hdnEnableUsageBar" runat="server" />
<h2><asp:Label id="lblUserOptsHeader" runat="server" /></h2>
<p><pw:ImageLinkButton id="lnkSave" runat="server" OnClick="lnkSave_Click" /></p>

<h3><asp:Label id="lblUserOptsGeneral" runat="server" /></h3>
<p><asp:Label id="lblFullName" runat="server" /><br /><asp:TextBox id="txtFullName" runat="server" /></p>
<p><asp:Label id="lblEmailAddr" runat="server" /><br /><asp:TextBox id="txtEmailAddr" runat="server" />
<asp:RegularExpressionValidator id="revEmailAddress" runat="server" ControlToValidate="txtEmailAddr" Display="Dynamic"
	ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></p>
<p><asp:Label id="lblUserOptsAddToForwardTo" runat="server" /><br /><asp:TextBox id="txtForwardAddress" runat="server" /></p>
<p><asp:CheckBox id="ckShowMessagePreview" runat="server" /></p>

<h3><asp:Label id="lblUserOptsChangePwdText" runat="server" /></h3>
<p><asp:Label id="lblPwdMsg" runat="server" /></p>
<p><asp:Label id="lblUserOptsNewPwdText" runat="server" /><br /><asp:TextBox id="txtNewPwd" runat="server" TextMode="Password" />
<asp:CustomValidator id="PasswordCustVal" runat="server" ControlToValidate="txtNewPwd" Display="Dynamic" OnServerValidate="InvalidPasswordCheck" /></p>
<p><asp:Label id="lblUserOptsRetypePwdText" runat="server" /><br /><asp:TextBox id="txtPwdRetype" runat="server" TextMode="Password" />
<asp:CustomValidator id="RetypePwdCustVal" runat="server" ControlToValidate="txtPwdRetype" Display="Dynamic" OnServerValidate="InvalidPasswordRetypeCheck" /></p>

<h3><asp:Label id="lblUserOptsComposingText" runat="server" /></h3>
<p><asp:Label id="lblUserDefaultMsgEncoding" runat="server" /><br /><asp:DropDownList id="drpMessageCharset" runat="server" /></p>
<p><asp:Label id="lblMessageStyle" runat="server" /><br /><asp:DropDownList id="drpMessageStyle" runat="server" /></p>
<p><asp:Label id="lblUserOptsOpenComposeIn" runat="server" /><br />
<asp:DropDownList id="drpComposeIn" runat="server">
	<asp:ListItem Value="1">same window</asp:ListItem>
	<asp:ListItem Value="0">new window</asp:ListItem>
</asp:DropDownList></p>
<p><asp:Label id="lblUserSaveOutgoingText" runat="server" /><br />
<asp:CheckBox id="ckSaveCopyToSent" runat="server" /><br />
<asp:CheckBox id="chkSaveRecip" runat="server" /><br />
<asp:CheckBox id="chkEnableAutoSuggest" runat="server" /></p>

<h3><asp:Label id="lblUserOptsForwardingText" runat="server" /></h3>
<p><asp:CheckBox id="ckFwdIncludeOriginal" runat="server" /><br /><asp:CheckBox id="ckIncludeAttachments" runat="server" /></p>
<h3><asp:Label id="lblUserOptsReplyingText" runat="server" /></h3>
<p><asp:CheckBox id="ckReplyIncludeOriginal" runat="server" /></p>

<h3><asp:Label id="lblUserDeleteOptionsText" runat="server" /></h3>
<p><asp:RadioButton id="rdoMoveToDeleted" runat="server" GroupName="DeleteOptions" /><br />
<asp:RadioButton id="rdoPurgeMessage" runat="server" GroupName="DeleteOptions" /><br />
<asp:CheckBox id="ckConfirmBeforeDelete" runat="server" /></p>

<h3><asp:Label id="lblUserAutoResponderText" runat="server" /></h3>
<p><asp:Label id="lblUserFolderText" runat="server" /><br /><asp:DropDownList id="drpAutoRespondFolder" runat="server" /></p>
<p><asp:CheckBox id="ckAutoRespondEnable" runat="server" /></p>
<p><asp:Label id="lblUserAfterRespondingText" runat="server" /><br /><input type="text" id="txtAutoRespondForwardTo" runat="server" /></p>
<p><asp:Label id="lblUserMessageText" runat="server" /><br /><textarea id="txtAutoResponderMessage" runat="server" rows="5" cols="60"></textarea></p>

<h3><asp:Label id="lblUserSignatureText" runat="server" /></h3>
<p><textarea id="txtSignature" runat="server" rows="5" cols="60"></textarea></p>

<h3><asp:Label id="lblUserVacationMsgText" runat="server" /></h3>
<p><asp:CheckBox id="ckVacationMessageEnable" runat="server" /><br /><textarea id="txtVacationMessage" runat="server" rows="5" cols="60"></textarea></p>
</form>
<script type="text/javascript">
// The form renders with its id but no name, so document.Form1, which this page's script and the
// script useroptions.aspx.cs writes use, is set here.
document.Form1 = document.getElementById('Form1');
</script>
</body>
</html>
