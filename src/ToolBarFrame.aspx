<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="pw" TagName="ToolBar" Src="ToolBar.ascx" %>
<script runat="server">
	// The top frame of default.aspx: the toolbar with the signed-in user's name.
	protected void Page_Load(object sender, EventArgs e)
	{
		IMailAPI_NET.UserData user = Session["User"] as IMailAPI_NET.UserData;
		if (user != null)
		{
			toolbar.LoggedInUser = user.Name;
		}
	}
</script>
<!DOCTYPE html>
<html>
<head><title>Toolbar</title></head>
<body>
<form id="Form1" runat="server"><pw:ToolBar id="toolbar" runat="server" /></form>
</body>
</html>
