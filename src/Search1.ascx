<%@ Control Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Search1" %>
<script type="text/javascript">
function showHideSearchDiv() {
	var div = document.getElementById('searchDiv');
	div.style.display = div.style.display == 'none' ? '' : 'none';
}
</script>
<div id="searchDiv">
<asp:Label id="lblResults" runat="server" />
<table>
<tr><td><asp:Label id="lblFrom" runat="server" /></td><td><asp:TextBox id="txtFrom" runat="server" /></td></tr>
<tr><td><asp:Label id="lblTo" runat="server" /></td><td><asp:TextBox id="txtTo" runat="server" /></td></tr>
<tr><td><asp:Label id="lblSubject" runat="server" /></td><td><asp:TextBox id="txtSubject" runat="server" /></td></tr>
<tr><td><asp:Label id="lblBody" runat="server" /></td><td><asp:TextBox id="txtBody" runat="server" /></td></tr>
<tr><td><asp:Label id="lblHeaderOrBody" runat="server" /></td><td><asp:TextBox id="txtHeaderOrBody" runat="server" /></td></tr>
<tr><td><asp:Label id="lblDateWithin" runat="server" /></td><td>
	<asp:DropDownList id="ddlDate" runat="server">
		<asp:ListItem Value="1" /><asp:ListItem Value="3" /><asp:ListItem Value="7" /><asp:ListItem Value="14" />
		<asp:ListItem Value="30" /><asp:ListItem Value="60" /><asp:ListItem Value="180" /><asp:ListItem Value="365" />
	</asp:DropDownList>
	<asp:Label id="lblOf" runat="server" /> <asp:TextBox id="txtDate" runat="server" /> <asp:Label id="lblDateExample" runat="server" /></td></tr>
<tr><td><asp:Label id="lblHasAttachment" runat="server" /></td><td><asp:CheckBox id="chkAttachment" runat="server" /></td></tr>
</table>
<asp:Button id="btnSearch" runat="server" OnClick="OnSearchBtnClick" />
<asp:Button id="btnCancel" runat="server" OnClick="OnCancelBtnClick" />
</div>
