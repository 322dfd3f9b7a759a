<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Login" %>
<!DOCTYPE html>
<html>
<head>
<title>Sign in</title>
<script type="text/javascript">
// Opened inside a frame (the session ended), the sign-in page takes the whole window, as Logout.aspx does.
if (top != self) top.location.replace('Login.aspx');
// A saved password (cookie iUserPwd) shows as stars; the server uses the saved one until the user types.
function PopulatePassword(stars) {
	document.getElementById('txtPassword').value = stars;
	document.getElementById('hdnPwdChanged').value = 'no';
}
// The password is remembered only together with the user name.
function ClearPwdChkbox() {
	if (!document.getElementById('chkRememberUsername').checked)
		document.getElementById('chkRememberPassword').checked = false;
}
function CheckUnameChkbox() {
	if (document.getElementById('chkRememberPassword').checked)
		document.getElementById('chkRememberUsername').checked = true;
}
</script>
</head>
<body>
<form id="Form1" runat="server">
<asp:Panel id="pnlLogin" runat="server">
<p><asp:Label id="lblUsername" runat="server" /><br /><asp:TextBox id="txtUsername" runat="server" /></p>
<p><asp:Label id="lblPassword" runat="server" /><br /><input type="password" id="txtPassword" runat="server" oninput="document.getElementById('hdnPwdChanged').value = 'yes';" />
<input type="hidden" id="hdnPwdChanged" runat="server" value="yes" /></p>
<p><asp:Label id="lblLanguage" runat="server" /><br /><asp:DropDownList id="ddlLanguage" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlLanguage_SelectedIndexChanged" /></p>
<p><asp:CheckBox id="chkRememberUsername" runat="server" /><br /><asp:CheckBox id="chkRememberPassword" runat="server" /></p>
<p><asp:Button id="btnLogin" runat="server" OnClick="btnLogin_Click" /></p>
<p><asp:Label id="lblStatus" runat="server" /> <asp:Label id="lblMaxAttemptsReached" runat="server" /></p>
</asp:Panel>
<asp:Label id="lblVersion" runat="server" />
</form>
</body>
</html>
