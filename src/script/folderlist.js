// The folder pane (FolderList.aspx): the folder tree, its New/Rename/Delete links and the calls other
// frames make on this one. FolderList.aspx.cs emits CallActionPage and the localized strings (sEnterFolderName...).
var tree;

window.addEventListener('load', function () {
  tree = new FolderTree('treeBox');
  tree.setImagePath('images/');
  tree.setOnClickHandler(OpenItem);
  tree.load('FoldersXML.aspx', function () {
    // hdnRldMsgList asks to reload the message list: only when the right frame shows one (not Home).
    var first = document.getElementById('hdnFirstSelect').value, right = parent.frames['rightframe'];
    if (first) tree.selectItem(first, document.getElementById('hdnRldMsgList').value == 'true' && right && /msglist/i.test(right.location.href));
  });
});

// Shows the page of a tree item in the right frame, by the item's actiontype.
function OpenItem(id) {
  var page = '';
  switch (tree.getUserData(id, 'actiontype')) {
    case 'mail':
      var folder = encodeURIComponent(id.substring('email/'.length));
      page = bPreviewWindowVisible ? 'msglistwpreview.aspx?folder=' + folder : 'msglist.aspx?folder=' + folder;
      break;
    case 'contacts':
    case 'publiccontacts':
      page = 'Contacts.aspx?cf=' + encodeURIComponent(id.substring('contacts/'.length));
      break;
    case 'contactsrootnode':
      var children = tree.getChildIds(id);
      if (children.length > 0) tree.selectItem(children[0], true);
      return;
    case 'rules': page = 'Rules.aspx'; break;
    case 'options': page = 'useroptions.aspx'; break;
    case 'calendar': page = 'CalendarNav.aspx'; break;
  }
  if (page) parent.frames['rightframe'].location = page;
}

// The text of an item without the unread count FoldersXML adds to it.
function FolderName(id) {
  var div = document.createElement('div');
  div.innerHTML = tree.getItemText(id);
  var fonts = div.getElementsByTagName('font');
  while (fonts.length > 0) fonts[0].parentNode.removeChild(fonts[0]);
  return div.textContent.trim();
}

function ReplyValue(transport, name) {
  var doc = transport.responseXML || new DOMParser().parseFromString(transport.responseText, 'text/xml');
  var el = doc.getElementsByTagName(name)[0];
  return el ? el.textContent : '';
}

var sPendingId = '';

function AddNewChildNode() {
  var id = tree.getSelectedItemId();
  if (!id || tree.getUserData(id, 'addable') != 'true') id = 'email';
  var name = window.prompt(sEnterFolderName, sNewFolderName);
  if (!name || IsReservedName(name)) return;
  sPendingId = id;
  // The mail root's id is "email"; FolderAction takes "email/" + the parent folder.
  CallActionPage('addnew', name, id == 'email' ? 'email/' : id);
}

// The names of the inbox, drafts, sent and deleted folders, in any case, are refused with sReservedNameAlert.
function IsReservedName(name) {
  var reserved = [sInboxName, sDraftsName, sSentName, sDeletedName];
  for (var i = 0; i < reserved.length; i++) {
    if (name.toLowerCase() == reserved[i].toLowerCase()) { alert(sReservedNameAlert); return true; }
  }
  return false;
}

function AddNodeInTree(transport) {
  var result = ReplyValue(transport, 'result');
  if (result != 'success') { alert(result); return; }
  var newId = sPendingId + '/' + ReplyValue(transport, 'newid');
  tree.addItem(sPendingId, newId, EscapeHtml(ReplyValue(transport, 'newname')), ['folderclosed.gif', 'folderopen.gif', 'folderclosed.gif'],
    { editable: 'true', deletable: 'true', addable: 'true', actiontype: 'mail' });
  tree.selectItem(newId, true);
}

function DisplayFolderNameEntry() {
  var id = tree.getSelectedItemId();
  if (!id || tree.getUserData(id, 'editable') != 'true') { alert(sSelectFolderToRename); return; }
  var name = window.prompt(sEnterFolderName, FolderName(id));
  if (!name || name == FolderName(id) || IsReservedName(name)) return;
  sPendingId = id;
  CallActionPage('rename', name, id);
}

function RenameNodesInTree(transport) {
  var result = ReplyValue(transport, 'result');
  if (result != 'success') { alert(result); return; }
  var newId = sPendingId.substring(0, sPendingId.lastIndexOf('/') + 1) + ReplyValue(transport, 'newid');
  var count = tree.getItemText(sPendingId).match(/<font[\s\S]*<\/font>/i);
  tree.renameItem(sPendingId, newId, EscapeHtml(ReplyValue(transport, 'newname')) + (count ? ' ' + count[0] : ''));
  tree.selectItem(newId, true);
}

function DeleteSelectedNode() {
  var id = tree.getSelectedItemId();
  if (!id || tree.getUserData(id, 'deletable') != 'true') return;
  if (tree.getChildIds(id).length > 0) { alert(sDeleteSubsFirst); return; }
  if (!window.confirm(sDeleteConfMsg)) return;
  sPendingId = id;
  CallActionPage('delete', '', id);
}

function RemoveNodesFromTree(transport) {
  var result = ReplyValue(transport, 'result');
  if (result != 'success') { alert(result); return; }
  var parentId = tree.getParentId(sPendingId);
  tree.deleteItem(sPendingId);
  tree.selectItem(parentId == 'email' ? 'email/INBOX' : parentId, true);
}

function UpdateUnreadCounts(transport) {
  if (ReplyValue(transport, 'result') == 'success') {
    var id = tree.getSelectedItemId();
    tree.load('FoldersXML.aspx', function () { if (id) tree.selectItem(id, false); });
  }
}

function GetFolderUnreadCount(transport) {
  if (ReplyValue(transport, 'result') != 'success') return;
  updateFolderCount(ReplyValue(transport, 'folder').substring('email/'.length), ReplyValue(transport, 'unread'), ReplyValue(transport, 'total'));
}

// The usage bar is drawn by the server: when it shows, the pane is reloaded to redraw it.
function UpdateIndicator(transport) {
  if (ReplyValue(transport, 'result') != 'success') return;
  document.getElementById('hdnTotalUsage').value = ReplyValue(transport, 'size');
  if (document.getElementById('UsageBarRow').style.display != 'none') {
    location.replace('FolderList.aspx?nomsgload=true&folder=' + encodeURIComponent(tree.getSelectedItemId()));
  }
}

function DoNothing(transport) {
}

function EscapeHtml(s) {
  return s.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;');
}

// Called from other frames.
function SelectNode(text) {
  tree.selectItem(tree.getUserData(text, 'actiontype') ? text : tree.findItem(text), true);
}

function SelectNodeNoMsgReload(id) {
  tree.selectItem(id, false);
}

function SelectMailFolderByName(name) {
  tree.selectItem('email/' + name, false);
}

function updatePreviewPaneExists(visible) {
  bPreviewWindowVisible = visible;
}

function AddSentFolder() {
  if (tree.getUserData('email/Sent', 'actiontype')) return;
  tree.addItem('email', 'email/Sent', EscapeHtml(sSentName), ['ipswsent.gif', 'ipswsent.gif', 'ipswsent.gif'],
    { editable: 'false', deletable: 'true', addable: 'true', actiontype: 'mail' });
}

function updateFolderCount(folder, unread, total) {
  var id = 'email/' + folder;
  tree.setItemText(id, EscapeHtml(FolderName(id)) + (unread > 0 ? ' <font class="folderUnreadMsgCount">(' + unread + ')</font>' : ''));
}

function updateDiskSpace(bAddition, size) {
  CallActionPage('updatediskspaceindicator', '', '');
}
