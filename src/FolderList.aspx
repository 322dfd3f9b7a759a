<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.FolderList" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<html>
<head>
<meta id="metaRefresh" runat="server" />
<style type="text/css">
/* FolderList.aspx.cs sizes the links at 7 pixels a character, too narrow for this font: they take their text's width. */
#lnkNewMbox, #lnkRenameMBox, #lnkDeleteMBox { width: auto !important; margin-right: 0.5em; }
/* The selected folder, which New, Rename and Delete act on. */
#treeBox .selected { background: #cde; }
</style>
<script type="text/javascript" src="javascript/prototype/prototype.js"></script>
<script type="text/javascript" src="stubs/FolderTree/foldertree.js"></script>
<script type="text/javascript" src="script/folderlist.js"></script>
</head>
<body>
<form id="Form1" runat="server">
<input type="hidden" id="hdnFirstSelect" runat="server" />
<input type="hidden" id="hdnRldMsgList" runat="server" />
<input type="hidden" id="hdnTotalUsage" runat="server" />
<div>
<pw:ImageLinkButton id="lnkNewMbox" runat="server" />
<pw:ImageLinkButton id="lnkRenameMBox" runat="server" />
<pw:ImageLinkButton id="lnkDeleteMBox" runat="server" />
</div>
<div id="treeBox"></div>
<table><tr id="UsageBarRow" style="display:none"><td><pw:UsageBarCtrl id="ubSpace" runat="server" /></td></tr></table>
</form>
</body>
</html>
