<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="pw" TagName="Search" Src="Search1.ascx" %>
<script runat="server">
	// An example host for Search1.ascx (its own host, the message list, is not in this code):
	// shows the search criteria the control builds.
	protected void Search_Clicked(object sender, EventArgs e)
	{
		lblCriteria.Text = Server.HtmlEncode(search.Criteria);
	}
</script>
<!DOCTYPE html>
<html>
<head><title>Search</title>
<script type="text/javascript">
// The message list pauses its keyboard shortcuts while a search box has the focus; this page has none.
function DisableKeyPressAction() {}
function EnableKeyPressAction() {}
</script>
</head>
<body>
<form id="Form1" runat="server">
<pw:Search id="search" runat="server" OnSearchBtnClicked="Search_Clicked" />
<p>Criteria: <asp:Label id="lblCriteria" runat="server" /></p>
</form>
</body>
</html>
