<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Rules" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<!DOCTYPE html>
<html>
<head>
<title>Rules</title>
<style type="text/css">tr.selected { background: #cde; }</style>
<script type="text/javascript" src="javascript/prototype/prototype.js"></script>
<script type="text/javascript">
// The rule picked in the grid (its RuleID, the rule's position), or null.
function SelectedRuleID() {
	var keys = grdRules.getSelectedKeys();
	return keys.length > 0 ? keys[0] : null;
}
function NewClick() {
	location.href = 'RulesAdd.aspx';
}
function EditClick() {
	var id = SelectedRuleID();
	if (id != null) location.href = 'RulesAdd.aspx?id=' + id;
}
function MoveUpClick() {
	var id = SelectedRuleID();
	if (id != null) CallActionPage('moveup', id);
}
function MoveDownClick() {
	var id = SelectedRuleID();
	if (id != null) CallActionPage('movedown', id);
}
function DeleteClick() {
	var id = SelectedRuleID();
	if (id != null) CallActionPage('delete', id);
}
// RulesAction.aspx answers <xml><result>success</result></xml> or the error text.
// On success the list is loaded again in its new order, with the moved rule selected.
function ShowResult(transport, id) {
	var result = transport.responseXML ? transport.responseXML.getElementsByTagName('result')[0] : null;
	if (result && result.textContent == 'success') location.replace('Rules.aspx' + (id == null ? '' : '?id=' + id));
	else document.getElementById('lblError').textContent = result ? result.textContent : transport.responseText;
}
function MoveUp(transport) {
	var id = Number(SelectedRuleID());
	ShowResult(transport, id > 0 ? id - 1 : id);
}
function MoveDown(transport) {
	var id = Number(SelectedRuleID());
	ShowResult(transport, id < grdRules.getRows().length - 1 ? id + 1 : id);
}
function DeleteRule(transport) {
	ShowResult(transport, null);
}
</script>
</head>
<body>
<form id="Form1" runat="server">
<h2><asp:Label id="lblHeader" runat="server" /></h2>
<div>
<pw:ImageLinkButton id="lnkNew" runat="server" />
<pw:ImageLinkButton id="lnkEdit" runat="server" />
<pw:ImageLinkButton id="lnkMoveUp" runat="server" />
<pw:ImageLinkButton id="lnkMoveDown" runat="server" />
<pw:ImageLinkButton id="lnkDelete" runat="server" />
</div>
<p><asp:Label id="lblError" runat="server" /></p>
<ComponentArt:ClientTemplate id="LoadingFeedbackTemplate" runat="server" />
<ComponentArt:ClientTemplate id="SliderTemplate_Client" runat="server" />
<ComponentArt:Grid id="grdRules" runat="server">
	<Levels>
		<ComponentArt:GridLevel DataKeyField="RuleID">
			<Columns>
				<ComponentArt:GridColumn DataField="RuleID" Visible="false" />
				<ComponentArt:GridColumn DataField="Name" />
				<ComponentArt:GridColumn DataField="Action" />
				<ComponentArt:GridColumn DataField="Conditions" />
				<ComponentArt:GridColumn DataField="Destination" />
			</Columns>
		</ComponentArt:GridLevel>
	</Levels>
</ComponentArt:Grid>
</form>
<script type="text/javascript">
// Rules.aspx?id=N (after a move, or back from RulesAdd) shows rule N selected.
(function () {
	var selected = /[?&]id=(\d+)/.exec(location.search);
	var rows = document.getElementById('grdRules').getElementsByTagName('tbody')[0].rows;
	for (var i = 0; selected && i < rows.length; i++)
		if (rows[i].getAttribute('data-key') == selected[1]) rows[i].className = 'selected';
})();
</script>
</body>
</html>
