<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Home" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<!DOCTYPE html>
<html>
<head><title>Home</title></head>
<body>
<form id="Form1" runat="server">
<h2><asp:Label id="lblHeader" runat="server" /></h2>
<h3><asp:Label id="lblFolderSizeHeader" runat="server" /></h3>
<ComponentArt:ClientTemplate id="LoadingFeedbackTemplate" runat="server" />
<ComponentArt:ClientTemplate id="SliderTemplate_Client" runat="server" />
<ComponentArt:Grid id="grdFolders" runat="server">
	<Levels>
		<ComponentArt:GridLevel DataKeyField="Mailbox">
			<Columns>
				<ComponentArt:GridColumn DataField="Mailbox" />
				<ComponentArt:GridColumn DataField="Size" />
				<ComponentArt:GridColumn DataField="UnreadCount" />
				<ComponentArt:GridColumn DataField="TotalMessages" />
			</Columns>
		</ComponentArt:GridLevel>
	</Levels>
</ComponentArt:Grid>
<p><asp:Label id="lblTotalFolderSize" runat="server" /></p>
<p><asp:LinkButton id="lnkComposeEmail" runat="server" /></p>
<asp:Label id="lblTextUnderCompose" runat="server" />
<p><asp:HyperLink id="hypManageContacts" runat="server" NavigateUrl="#" /></p>
<asp:Label id="lblTextUnderManageContacts" runat="server" />
<p><asp:HyperLink id="hypManageRules" runat="server" NavigateUrl="#" /></p>
<asp:Label id="lblTextUnderManageRules" runat="server" />
<p><asp:HyperLink id="hypConfigurePrefs" runat="server" NavigateUrl="#" /></p>
<asp:Label id="lblTextUnderConfigurePreferences" runat="server" />
</form>
</body>
</html>
