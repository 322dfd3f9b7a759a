// Stand-in for ComponentArt.Web.UI.Grid, the outside UI suite's data grid. Written from its callers
// (Home, ContactsAddCompose, RulesAdd, Rules): the levels and columns come from the page markup, the
// page sets HeadingText, SearchOnKeyPress and DataSource (a DataSet; its first table is shown) and
// calls DataBind. Cell values are decoded once and written as HTML: the pages encode them for a grid
// that decodes once (RulesAdd says so), and the browser decodes the rest.
//
// Markup:
//   <ComponentArt:Grid id="grdRules" runat="server">
//     <Levels>
//       <ComponentArt:GridLevel DataKeyField="RuleID">
//         <Columns>
//           <ComponentArt:GridColumn DataField="RuleID" Visible="false" />
//           <ComponentArt:GridColumn DataField="Name" HeadingText="Name" />
//         </Columns>
//       </ComponentArt:GridLevel>
//     </Levels>
//   </ComponentArt:Grid>
//
// In the browser each row is a <tr data-key="..."> that a click selects or unselects (class
// "selected"). A global object named after the grid's ClientID offers:
//   getSelectedKeys()      the data-key of each selected row
//   getSelectedRows()      each selected row as an array of its cell texts, in column order
//   getRows()              every row, the same way
//   addRow(key, cells)     appends a row (cells: array of texts, in column order)
//   removeRow(key)         removes the row with that key
//   search(text)           shows only the rows whose text holds text (SearchOnKeyPress wires it to a box)
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class Grid : WebControl
	{
		private readonly GridLevelCollection levels = new GridLevelCollection();
		private readonly List<string> keys = new List<string>();
		private readonly List<string[]> rows = new List<string[]>();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GridLevelCollection Levels
		{
			get { return levels; }
		}

		public bool SearchOnKeyPress { get; set; }

		public object DataSource { get; set; }

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		public override void DataBind()
		{
			base.DataBind();
			keys.Clear();
			rows.Clear();
			GridLevel level = levels[0];
			foreach (DataRow row in ((DataSet)DataSource).Tables[0].Rows)
			{
				string[] cells = new string[level.Columns.Count];
				for (int i = 0; i < cells.Length; i++)
				{
					cells[i] = Convert.ToString(row[level.Columns[i].DataField]);
				}
				keys.Add(Convert.ToString(row[level.DataKeyField]));
				rows.Add(cells);
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			GridLevel level = levels[0];
			string id = ClientID;
			if (SearchOnKeyPress)
			{
				writer.Write("<input type=\"text\" class=\"gridSearch\" onkeyup=\"" + id + ".search(this.value)\" />");
			}
			writer.Write("<table class=\"grid\"><thead><tr>");
			foreach (GridColumn column in level.Columns)
			{
				writer.Write(column.Visible ? "<th>" : "<th style=\"display:none\">");
				writer.Write(HttpUtility.HtmlEncode(column.HeadingText));
				writer.Write("</th>");
			}
			writer.Write("</tr></thead><tbody>");
			for (int r = 0; r < rows.Count; r++)
			{
				writer.Write("<tr data-key=\"" + HttpUtility.HtmlAttributeEncode(keys[r]) + "\">");
				for (int i = 0; i < rows[r].Length; i++)
				{
					writer.Write(level.Columns[i].Visible ? "<td>" : "<td style=\"display:none\">");
					writer.Write(HttpUtility.HtmlDecode(rows[r][i]));
					writer.Write("</td>");
				}
				writer.Write("</tr>");
			}
			writer.Write("</tbody></table>");
			writer.Write("<script type=\"text/javascript\">var " + id + " = (" + ClientScript + ")(document.getElementById('" + id + "'));</script>");
		}

		private const string ClientScript = @"function (div) {
 var body = div.getElementsByTagName('tbody')[0], hidden = [];
 var heads = div.getElementsByTagName('th');
 for (var h = 0; h < heads.length; h++) hidden.push(heads[h].style.display == 'none');
 function texts(tr) { var a = []; for (var i = 0; i < tr.cells.length; i++) a.push(tr.cells[i].textContent); return a; }
 function pick(all) { var a = []; for (var i = 0; i < body.rows.length; i++) if (all || /(^| )selected( |$)/.test(body.rows[i].className)) a.push(body.rows[i]); return a; }
 body.onclick = function (e) {
  var tr = e.target; while (tr && tr.tagName != 'TR') tr = tr.parentNode;
  if (!tr) return;
  tr.className = /(^| )selected( |$)/.test(tr.className) ? tr.className.replace(/(^| )selected( |$)/, ' ').trim() : (tr.className + ' selected').trim();
 };
 return {
  getSelectedKeys: function () { return pick(false).map(function (tr) { return tr.getAttribute('data-key'); }); },
  getSelectedRows: function () { return pick(false).map(texts); },
  getRows: function () { return pick(true).map(texts); },
  addRow: function (key, cells) {
   var tr = body.insertRow(-1); tr.setAttribute('data-key', key);
   for (var i = 0; i < cells.length; i++) { var td = tr.insertCell(-1); td.textContent = cells[i]; if (hidden[i]) td.style.display = 'none'; }
  },
  removeRow: function (key) { pick(true).forEach(function (tr) { if (tr.getAttribute('data-key') == String(key)) body.removeChild(tr); }); },
  search: function (text) {
   text = text.toLowerCase();
   pick(true).forEach(function (tr) { tr.style.display = tr.textContent.toLowerCase().indexOf(text) >= 0 ? '' : 'none'; });
  }
 };
}";
	}

	/// <summary>One level of the grid: the key field and the columns, from the markup.</summary>
	[ParseChildren(true)]
	public class GridLevel
	{
		private readonly GridColumnCollection columns = new GridColumnCollection();

		public string DataKeyField { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GridColumnCollection Columns
		{
			get { return columns; }
		}
	}

	/// <summary>One column: the data field it shows and its heading. Visible="false" hides it but keeps its value.</summary>
	public class GridColumn
	{
		public GridColumn()
		{
			Visible = true;
		}

		public string DataField { get; set; }

		public string HeadingText { get; set; }

		public bool Visible { get; set; }
	}

	public class GridLevelCollection : System.Collections.CollectionBase
	{
		public GridLevel this[int index]
		{
			get { return (GridLevel)List[index]; }
		}

		public void Add(GridLevel level)
		{
			List.Add(level);
		}
	}

	public class GridColumnCollection : System.Collections.CollectionBase
	{
		public GridColumn this[int index]
		{
			get { return (GridColumn)List[index]; }
		}

		public void Add(GridColumn column)
		{
			List.Add(column);
		}
	}
}
