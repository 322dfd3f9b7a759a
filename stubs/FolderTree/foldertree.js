// Stand-in for the outside folder-tree (tree view) script the folder list page uses. It loads the XML
// that FoldersXML.aspx writes:
//   <tree id="0"><item id="..." text="..." [open="true"] [tooltip="..."] im0="leaf.gif" im1="open.gif"
//   im2="closed.gif"><userdata name="...">value</userdata><item ...>...</item></item></tree>
// and shows it as nested lists in an element of the page. An item's text is HTML (FoldersXML puts a
// <font> unread count in it); the tooltip is plain text. im0 is the image of an item without children,
// im1 of an opened item with children, im2 of a closed one; images are named relative to setImagePath.
//
//   var tree = new FolderTree(element or element id);
//   tree.setImagePath(path)              folder of the item images, ending in '/'
//   tree.setOnClickHandler(fn)           fn(id) after the user selects an item by a click
//   tree.enableRTL(on)                   right-to-left layout
//   tree.load(url, done)                 fetches the XML, (re)builds the tree, then calls done()
//   tree.selectItem(id, callHandler)     selects the item (and opens its parents); true: also calls the click handler
//   tree.getSelectedItemId()             id of the selected item, or ''
//   tree.getItemText(id) / tree.setItemText(id, html)
//   tree.getUserData(id, name)
//   tree.getParentId(id) / tree.getChildIds(id)
//   tree.findItem(text)                  id of the first item whose text (tags removed, trimmed) equals text, ignoring case; or ''
//   tree.addItem(parentId, id, html, images, userdata)
//                                        adds a child at the end; images: [im0, im1, im2]; userdata: { name: value }
//   tree.renameItem(id, newId, html)     new id and text; descendants' ids that begin with id + '/' get newId + '/'
//   tree.deleteItem(id)                  removes the item and its children (the selection is cleared if inside)
// An id that is not in the tree makes the getters return '' (or []) and the other calls do nothing.
function FolderTree(container) {
  this.container = typeof container == 'string' ? document.getElementById(container) : container;
  this.imagePath = '';
  this.onClick = null;
  this.items = {};
  this.root = { id: '0', children: [], ul: null };
  this.selected = '';
}

FolderTree.prototype.setImagePath = function (path) { this.imagePath = path; };
FolderTree.prototype.setOnClickHandler = function (fn) { this.onClick = fn; };
FolderTree.prototype.enableRTL = function (on) { this.container.dir = on ? 'rtl' : ''; };

FolderTree.prototype.load = function (url, done) {
  var self = this, xhr = new XMLHttpRequest();
  xhr.open('GET', url, true);
  xhr.onreadystatechange = function () {
    if (xhr.readyState != 4) return;
    var doc = xhr.responseXML || new DOMParser().parseFromString(xhr.responseText, 'text/xml');
    self.items = {};
    self.selected = '';
    self.root.children = [];
    self.container.innerHTML = '';
    self.root.ul = document.createElement('ul');
    self.root.ul.className = 'folderTree';
    self.container.appendChild(self.root.ul);
    self.readItems(doc.documentElement, self.root);
    done();
  };
  xhr.send(null);
};

FolderTree.prototype.readItems = function (element, parent) {
  for (var el = element.firstChild; el; el = el.nextSibling) {
    if (el.nodeName != 'item') continue;
    var userdata = {};
    for (var u = el.firstChild; u; u = u.nextSibling) {
      if (u.nodeName == 'userdata') userdata[u.getAttribute('name')] = u.textContent;
    }
    var item = this.makeItem(parent, el.getAttribute('id'), el.getAttribute('text') || '',
      [el.getAttribute('im0'), el.getAttribute('im1'), el.getAttribute('im2')], userdata,
      el.getAttribute('tooltip'), el.getAttribute('open') == 'true');
    this.readItems(el, item);
  }
};

FolderTree.prototype.makeItem = function (parent, id, html, images, userdata, tooltip, open) {
  var self = this;
  var item = { id: id, parent: parent, children: [], images: images || [], userdata: userdata || {}, open: !!open };
  item.li = document.createElement('li');
  item.toggle = document.createElement('span');
  item.toggle.className = 'toggle';
  item.toggle.onclick = function () { item.open = !item.open; self.draw(item); };
  item.img = document.createElement('img');
  item.label = document.createElement('span');
  item.label.className = 'text';
  item.label.innerHTML = html;
  if (tooltip) item.label.title = tooltip;
  item.label.onclick = function () {
    self.selectItem(item.id, true);
  };
  item.ul = document.createElement('ul');
  item.li.appendChild(item.toggle);
  item.li.appendChild(item.img);
  item.li.appendChild(item.label);
  item.li.appendChild(item.ul);
  parent.children.push(item);
  parent.ul.appendChild(item.li);
  this.items[id] = item;
  this.draw(item);
  if (parent.li) this.draw(parent);
  return item;
};

// Shows the open or closed state, the toggle sign and the image that goes with it.
FolderTree.prototype.draw = function (item) {
  var hasChildren = item.children.length > 0;
  var image = !hasChildren ? item.images[0] : (item.open ? item.images[1] : item.images[2]);
  item.toggle.textContent = !hasChildren ? '\u00a0' : (item.open ? '-' : '+');
  item.ul.style.display = hasChildren && item.open ? '' : 'none';
  if (image) item.img.src = this.imagePath + image;
  item.img.style.display = image ? '' : 'none';
};

FolderTree.prototype.selectItem = function (id, callHandler) {
  var item = this.items[id];
  if (!item) return;
  if (this.items[this.selected]) this.items[this.selected].label.className = 'text';
  this.selected = id;
  item.label.className = 'text selected';
  for (var p = item.parent; p && p.li; p = p.parent) {
    p.open = true;
    this.draw(p);
  }
  if (callHandler && this.onClick) this.onClick(id);
};

FolderTree.prototype.getSelectedItemId = function () { return this.selected; };

FolderTree.prototype.getItemText = function (id) {
  return this.items[id] ? this.items[id].label.innerHTML : '';
};

FolderTree.prototype.setItemText = function (id, html) {
  if (this.items[id]) this.items[id].label.innerHTML = html;
};

FolderTree.prototype.getUserData = function (id, name) {
  var item = this.items[id];
  return item && item.userdata[name] != null ? item.userdata[name] : '';
};

FolderTree.prototype.getParentId = function (id) {
  var item = this.items[id];
  return item && item.parent.li ? item.parent.id : '';
};

FolderTree.prototype.getChildIds = function (id) {
  var item = this.items[id];
  return item ? item.children.map(function (c) { return c.id; }) : [];
};

FolderTree.prototype.getAllIds = function () {
  var ids = [];
  (function walk(children) {
    for (var i = 0; i < children.length; i++) {
      ids.push(children[i].id);
      walk(children[i].children);
    }
  })(this.root.children);
  return ids;
};

FolderTree.prototype.findItem = function (text) {
  var ids = this.getAllIds(), wanted = String(text).toLowerCase();
  for (var i = 0; i < ids.length; i++) {
    if (this.items[ids[i]].label.textContent.trim().toLowerCase() == wanted) return ids[i];
  }
  return '';
};

FolderTree.prototype.addItem = function (parentId, id, html, images, userdata) {
  var parent = this.items[parentId];
  if (!parent) return;
  this.makeItem(parent, id, html, images, userdata, null, false);
  parent.open = true;
  this.draw(parent);
};

FolderTree.prototype.renameItem = function (id, newId, html) {
  var item = this.items[id];
  if (!item) return;
  var self = this;
  (function move(it) {
    delete self.items[it.id];
    if (it.id == id) it.id = newId;
    else if (it.id.indexOf(id + '/') == 0) it.id = newId + it.id.substring(id.length);
    self.items[it.id] = it;
    for (var i = 0; i < it.children.length; i++) move(it.children[i]);
  })(item);
  if (this.selected == id) this.selected = newId;
  else if (this.selected.indexOf(id + '/') == 0) this.selected = newId + this.selected.substring(id.length);
  item.label.innerHTML = html;
};

FolderTree.prototype.deleteItem = function (id) {
  var item = this.items[id];
  if (!item) return;
  var self = this;
  (function forget(it) {
    if (self.selected == it.id) self.selected = '';
    delete self.items[it.id];
    for (var i = 0; i < it.children.length; i++) forget(it.children[i]);
  })(item);
  var siblings = item.parent.children;
  siblings.splice(siblings.indexOf(item), 1);
  item.parent.ul.removeChild(item.li);
  if (item.parent.li) this.draw(item.parent);
};
