<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.RulesAdd" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<!DOCTYPE html>
<html>
<head>
<title>Rule</title>
<style type="text/css">tr.selected { background: #cde; }</style>
<script type="text/javascript">
// The grid's rows are conditions (Field, Comparison, SearchText, MatchCase) with an AND or OR row
// (SearchText only) between two of them. SearchText cells show the plain text (the page binds it
// encoded twice, the grid decodes it once and the browser once); BuildXML encodes it once again,
// as lnkSave_Click decodes it once.
var sEnterMailboxName, sEnterEmailAddress, newKey = 0;
function el(id) { return document.getElementById(id); }
function htmlEncode(s) { return s.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;'); }
function xmlAttr(s) { return htmlEncode(s).replace(/'/g, '&apos;'); }
function isConjunction(row) { return row[1] == ''; }
function lastRow() { var rows = grdRules.getRows(); return rows.length ? rows[rows.length - 1] : null; }
function addOption(select, text) { var o = document.createElement('option'); o.text = o.value = text; select.add(o); }
// Fills the editor's lists and labels from the page's localized strings.
function InitEditor() {
	var fields = [sFromAddress, sSubjectText, sSender, sToAddress, sBody, sHeaderText];
	for (var i = 0; i < fields.length; i++) addOption(el('selField'), fields[i]);
	addOption(el('selCompare'), sContainsOption0);
	addOption(el('selCompare'), sContainsOption1);
	el('lblWhere').textContent = sWhere;
	el('lblComparison').textContent = sComparison;
	el('lblSearch').textContent = sSearch;
	el('lblMatchCase').textContent = sMatchCase;
	el('btnAddCondition').value = sBtnAddCondition;
	el('btnAddConjunction').value = sBtnAddConjunction;
	el('btnDelete').value = sBtnDelete;
	ActionChanged();
}
function AddConjunctionRow(word) {
	grdRules.addRow('n' + newKey++, ['', '', '', word, '']);
}
// A condition after a condition comes with the AND or OR chosen in the list.
function AddCondition() {
	var text = el('txtSearch').value;
	if (text.replace(/\s/g, '') == '') { alert(sRulesBlankSearchStringMsg); return; }
	var last = lastRow();
	if (last && !isConjunction(last)) AddConjunctionRow(el('selConjunction').value);
	grdRules.addRow('n' + newKey++, ['', el('selField').value, el('selCompare').value, text, el('chkMatchCase').checked ? sYes : sNo]);
	el('txtSearch').value = '';
}
function AddConjunction() {
	var last = lastRow();
	if (!last) alert(sRulesOneConditionErrorMsg);
	else if (isConjunction(last)) alert(sRuleAddAnotherCondition);
	else AddConjunctionRow(el('selConjunction').value);
}
// Removes the selected rows: a condition with the AND/OR before it (after it, for the first one),
// an AND/OR with the condition after it.
function DeleteCondition() {
	var keys = grdRules.getSelectedKeys();
	if (keys.length == 0) { alert(sRuleConditionDeleteError); return; }
	for (var k = 0; k < keys.length; k++) {
		var trs = el('grdRules').getElementsByTagName('tbody')[0].rows, rows = grdRules.getRows();
		for (var i = 0; i < trs.length && trs[i].getAttribute('data-key') != keys[k]; i++);
		if (i == trs.length) continue;
		var other = isConjunction(rows[i]) ? i + 1 : (i > 0 ? i - 1 : i + 1);
		var otherKey = other < trs.length ? trs[other].getAttribute('data-key') : null;
		grdRules.removeRow(keys[k]);
		if (otherKey != null) grdRules.removeRow(otherKey);
	}
}
// Writes the rule into XMLRule for lnkSave_Click:
// <rule numrows id action target name><row andor field compare match searchtext/>...</rule>
function BuildXML() {
	var rows = grdRules.getRows();
	var id = /[?&]id=(\d+)/.exec(location.search);
	var xml = '<rule numrows="' + rows.length + '" id="' + (id ? id[1] : '-1') + '" action="' + xmlAttr(el('ddlAction').value)
		+ '" target="' + xmlAttr(el('txtTarget').value) + '" name="' + xmlAttr(encodeURIComponent(el('txtRuleName').value)) + '">';
	for (var i = 0; i < rows.length; i++) {
		if (isConjunction(rows[i]))
			xml += '<row andor="1" field="" compare="" match="" searchtext="' + xmlAttr(rows[i][3]) + '"/>';
		else
			xml += '<row andor="0" field="' + xmlAttr(rows[i][1]) + '" compare="' + xmlAttr(rows[i][2]) + '" match="' + xmlAttr(rows[i][4])
				+ '" searchtext="' + xmlAttr(encodeURIComponent(htmlEncode(rows[i][3]))) + '"/>';
	}
	el('XMLRule').value = xml + '</rule>';
	return true;
}
// Delete (2) and Bounce (4) take no target.
function ActionChanged() {
	var action = el('ddlAction').value;
	el('txtTarget').disabled = action == '2' || action == '4';
	el('txtTarget').placeholder = action == '1' || action == '3' ? sEnterEmailAddress : action == '0' ? sEnterMailboxName : '';
}
</script>
</head>
<body>
<form id="Form1" runat="server">
<input type="hidden" name="XMLRule" id="XMLRule" />
<h2><asp:Label id="lblHeader" runat="server" /></h2>
<div>
<pw:ImageLinkButton id="lnkSave" runat="server" OnClick="lnkSave_Click" />
<pw:ImageLinkButton id="lnkCancel" runat="server" OnClick="lnkCancel_Click" />
</div>
<asp:Label id="lblError" runat="server" style="display:none" />
<p><asp:Label id="lblInstruct1" runat="server" /></p>
<p><asp:Label id="lblRuleName" runat="server" /> <asp:TextBox id="txtRuleName" runat="server" />
<asp:Label id="lblError1" runat="server" EnableViewState="false" /></p>
<p><asp:Label id="lblInstruct2" runat="server" /></p>
<ComponentArt:ClientTemplate id="ScrollPopupTemplate" runat="server" />
<ComponentArt:ClientTemplate id="LoadingFeedbackTemplate" runat="server" />
<ComponentArt:ClientTemplate id="SliderTemplate_Client" runat="server" />
<ComponentArt:Grid id="grdRules" runat="server">
	<Levels>
		<ComponentArt:GridLevel DataKeyField="CondID">
			<Columns>
				<ComponentArt:GridColumn DataField="CondID" Visible="false" />
				<ComponentArt:GridColumn DataField="Field" />
				<ComponentArt:GridColumn DataField="Comparison" />
				<ComponentArt:GridColumn DataField="SearchText" />
				<ComponentArt:GridColumn DataField="MatchCase" />
			</Columns>
		</ComponentArt:GridLevel>
	</Levels>
</ComponentArt:Grid>
<p>
<select id="selConjunction"><option>AND</option><option>OR</option></select>
<span id="lblWhere"></span> <select id="selField"></select>
<span id="lblComparison"></span> <select id="selCompare"></select>
<span id="lblSearch"></span> <input type="text" id="txtSearch" />
<input type="checkbox" id="chkMatchCase" /><label for="chkMatchCase" id="lblMatchCase"></label>
<input type="button" id="btnAddCondition" onclick="AddCondition()" />
<input type="button" id="btnAddConjunction" onclick="AddConjunction()" />
<input type="button" id="btnDelete" onclick="DeleteCondition()" />
</p>
<p><asp:Label id="lblError2" runat="server" EnableViewState="false" /></p>
<p><asp:Label id="lblInstruct3" runat="server" /></p>
<p><asp:Label id="lblActionType" runat="server" />
<select id="ddlAction" runat="server" onchange="ActionChanged()">
	<option value="0"></option>
	<option value="1"></option>
	<option value="2"></option>
	<option value="3"></option>
	<option value="4"></option>
</select>
<asp:Label id="lblTarget" runat="server" /> <input type="text" id="txtTarget" runat="server" />
<asp:Label id="lblError3" runat="server" EnableViewState="false" /></p>
<asp:TextBox id="txtRulesAdd" runat="server" Visible="false" />
</form>
<script type="text/javascript">InitEditor();</script>
</body>
</html>
