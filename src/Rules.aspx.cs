/*
 * Renders the rules page: it localizes the toolbar links, tooltips and grid headings, fills the
 * grid from the session user's mail rules and emits two script blocks. Page_Load drives everything
 * on each request. ReturnRulesAsDataSet reads the rules into a one-table DataSet and calls
 * GetActionString to turn each action keyword into a localized label. ClientSideResourceStrings
 * supplies localized paging words to client script. ClientSideCallActionPage writes a
 * CallActionPage function that posts move-up, move-down and delete requests to RulesAction.aspx,
 * carrying the session's SecToken value and a caller-supplied ID.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using Priveren.Web.Resources;
using Priveren.Web.Common;
using ComponentArt.Web.UI;
using IMailAPI_NET;
using CuteEditor;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;

namespace Priveren.Web.Client
{
	[Priveren.Web.Resources.Localize(Mode = Priveren.Web.Resources.LocalizeAttribute.LocalizeMode.None, ResourceBaseName = "Priveren.Web.Resources.Strings")]
	public class Rules : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblHeader;
		protected ImageLinkButton lnkNew;
		protected ImageLinkButton lnkEdit;
		protected ImageLinkButton lnkMoveUp;
		protected ImageLinkButton lnkMoveDown;
		protected ImageLinkButton lnkDelete;
		protected System.Web.UI.WebControls.Label lblError;
		protected ComponentArt.Web.UI.ClientTemplate LoadingFeedbackTemplate;
		protected ComponentArt.Web.UI.ClientTemplate SliderTemplate_Client;
		/// <summary>
		/// Grid bound on every request to the table from ReturnRulesAsDataSet; Page_Load gives its
		/// level-0 columns 1 to 4 localized headings.
		/// </summary>
		protected ComponentArt.Web.UI.Grid grdRules;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Set up the controls with localized strings. 
			lnkNew.Text				= ResourceText.GetString("lnkNew");
			lnkDelete.Text			= ResourceText.GetString("lnkDelete");
			lnkEdit.Text			= ResourceText.GetString("lnkEdit");
			lnkMoveUp.Text			= ResourceText.GetString("lnkMoveUp");
			lblError.Text			= ResourceText.GetString("lblError");
			lnkMoveDown.Text		= ResourceText.GetString("lnkMoveDown");

			//
			//No caching...
			//
			Response.Cache.SetCacheability( HttpCacheability.NoCache);
			Response.AddHeader("Pragma", "no-cache");
			Response.Expires = -1;
			//
			// Set the page title
			lblHeader.Text = ResourceText.GetString("Rules");
								
			// Set up the control tool tips.
			lnkNew.ToolTip = ResourceText.GetString("lnkNewRulesTT");
			lnkEdit.ToolTip = ResourceText.GetString("lnkEditRulesTT");
			lnkDelete.ToolTip = ResourceText.GetString("lnkDeleteRulesTT");
			lnkMoveUp.ToolTip = ResourceText.GetString("lnkMoveUpRulesTT");
			lnkMoveDown.ToolTip = ResourceText.GetString("lnkMoveDownRulesTT");

			//Initialize the resource strings 
			string js = ClientSideResourceStrings();
			// Registered under a fixed key, so a second registration with the same key in this
			// request would not emit the block again.
			this.Page.RegisterStartupScript("ClientSideResourceStringsScript", js);

			//Initialize the page calls
			js = ClientSideCallActionPage();
			this.Page.RegisterStartupScript("ClientSideActionPageCall", js);

			// Set up button events
			lnkEdit.Attributes.Add("onclick","EditClick();return false;");
			lnkNew.Attributes.Add("onclick","NewClick();return false;");
			lnkMoveUp.Attributes.Add("onclick","MoveUpClick();return false;");
			lnkMoveDown.Attributes.Add("onclick","MoveDownClick();return false;");
			lnkDelete.Attributes.Add("onclick","DeleteClick();return false;");

			lblError.Text = string.Empty;

			// Set up the grid headings
			this.grdRules.Levels[0].Columns[1].HeadingText = ResourceText.GetString( "RulesNameColumn" );
			this.grdRules.Levels[0].Columns[2].HeadingText = ResourceText.GetString( "RulesActionColumn" );
			this.grdRules.Levels[0].Columns[3].HeadingText = ResourceText.GetString( "RulesConditionsColumn" );
			this.grdRules.Levels[0].Columns[4].HeadingText = ResourceText.GetString( "RulesDestinationColumn" );

			// Rebuilt and rebound on every request, postbacks included, since nothing here checks
			// IsPostBack.
			DataSet result = ReturnRulesAsDataSet();

			this.grdRules.SearchOnKeyPress		= true;
			this.grdRules.DataSource			= result;
			this.grdRules.DataBind();

            // Initialize brand images for intranet / internet
            BrandSettings.BrandPage(this);

		}//end Page_Load


		/// <summary>
		/// Builds a single-table DataSet with columns RuleID, Name, Action, Conditions and
		/// Destination in that order, which matters because rows are filled by position. With no
		/// User in session, the table is returned with its columns but no rows.
		/// </summary>
		private DataSet ReturnRulesAsDataSet()
		{
			DataSet data = new DataSet();
			DataTable rulesTable = new DataTable();
			data.Tables.Add( rulesTable );

			data.Tables[0].Columns.Add( "RuleID", System.Type.GetType(
				"System.Int32"));
			data.Tables[0].Columns.Add( "Name", System.Type.GetType(
				"System.String"));
			data.Tables[0].Columns.Add( "Action", System.Type.GetType(
				"System.String"));
			data.Tables[0].Columns.Add( "Conditions", System.Type.GetType(
				"System.String"));
			data.Tables[0].Columns.Add( "Destination", System.Type.GetType(
				"System.String"));

			if( Session["User"] != null )
			{
				UserData user = (UserData)Session["User"];
				if( user != null )
				{
					// Loads the rules for the session user, keyed by name and domain; RulesCount
					// bounds the loop below.
					RulesCollection rules = new RulesCollection(user.Name, user.Domain );
					 
					for( int idx = 0; idx < rules.RulesCount; idx++ )
					{
						IMailAPI_NET.Rules rule = rules[idx];
						// A null entry is skipped, but the loop index keeps counting.
						if( rule != null )
						{
							DataRow row		= data.Tables[0].NewRow();

							// RuleID holds the loop position, so with entry 1 null the rows get
							// IDs 0 and 2, each matching the rule's place in the collection.
							row[0]			= idx;
							// Text fields are HTML-encoded twice, so a name containing & reaches
							// the grid as &amp;amp;. The Action column is not encoded and holds
							// the localized label instead.
							row[1]			= HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(rule.Name));
							row[2]			= GetActionString(rule.Action);
							row[3]			= HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(rule.ConditionString));
							row[4]			= HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(rule.Destination));
							data.Tables[0].Rows.Add( row );
						}
					}

				}
			}

			return data;
		}//end ReturnRulesAsDataSet


		/// <summary>
		/// Maps the five action keywords to localized labels. The resource numbering runs Move 0,
		/// Forward 1, Delete 2, Copy 3, Bounce 4, not the order of the list below. Matching is
		/// exact and case-sensitive, so for example "move" falls through.
		/// </summary>
		private string GetActionString( string action )
		{
			/*
				Move
				Delete
				Copy
				Forward
				Bounce
			*/
			if( action == "Bounce" )
			{
				return ResourceText.GetString( "RulesActionOption4" );
			}
			if( action == "Copy" )
			{
				return ResourceText.GetString( "RulesActionOption3" );
			}
			if( action == "Delete" )
			{
				return ResourceText.GetString( "RulesActionOption2" );
			}
			if( action == "Forward" )
			{
				return ResourceText.GetString( "RulesActionOption1" );
			}
			if( action == "Move" )
			{
				return ResourceText.GetString( "RulesActionOption0" );
			}
			// Any other value, including null, is returned unchanged.
			return action;
		}//end GetActionString


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion


		/// <summary>
		/// This method declares javascript constants and resource text strings.
		/// filename - Rules.aspx 
		/// Filepath - iMail/
		/// The resource	strings will be populated with the localized values.
		/// The constants will be assigned non-localized values.
		/// </summary>
		private string ClientSideResourceStrings()
		{
			System.Text.StringBuilder scriptString = new System.Text.StringBuilder("");

			scriptString.Append("<script>");
			scriptString.Append(Environment.NewLine);
			// The HTML comment markers hide the script text from browsers that don't run script.
			scriptString.Append("\t <!--");
			scriptString.Append(Environment.NewLine);
			// Each localized value passes through HandleJavascriptReservedChars before it is
			// placed inside single quotes, because a raw quote in a translation would end the
			// JavaScript literal.
			scriptString.AppendFormat("var sPage='{0}';",Priveren.Web.Common.Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblPage")));
			scriptString.Append(Environment.NewLine);
			scriptString.AppendFormat("var sMessage='{0}';",Priveren.Web.Common.Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblMessage")));
			scriptString.Append(Environment.NewLine);
			scriptString.AppendFormat("var sOf='{0}';",Priveren.Web.Common.Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblOf")));
			scriptString.Append(Environment.NewLine);
			scriptString.AppendFormat("var sItems='{0}';",Priveren.Web.Common.Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblItems")));
			scriptString.Append(Environment.NewLine);
			scriptString.Append("// -->");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("</script>");

			return scriptString.ToString();

		}

		/// <summary>
		/// This method declares javascript constants and resource text strings.
		/// The resource	strings will be populated with the localized values.
		/// The constants will be assigned non-localized values.
		/// </summary>
		private string ClientSideCallActionPage()
		{
			// The token is read once and written as literal text into each of the three request
			// bodies below.
			string sectoken = Session["SecToken"].ToString();

			System.Text.StringBuilder scriptString = new System.Text.StringBuilder("");

			scriptString.Append("<script>");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t <!--");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("function CallActionPage(sAction, sID)");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("{");
			scriptString.Append(Environment.NewLine);
			// Milliseconds since the epoch plus a random 0 to 10000 gives a value that differs per
			// call; it is sent as nocache so that no two requests are identical.
			scriptString.Append("\tvar sUniqueValue = new Date().getTime() + Math.floor(Math.random()*10001);");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\tswitch (sAction)");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t{");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\tcase \"moveup\":");
			scriptString.Append(Environment.NewLine);
			// Each case posts action, sectoken, id and nocache to RulesAction.aspx. Only the
			// action value and the onSuccess callback differ: MoveUp, MoveDown or DeleteRule.
			scriptString.Append("\t\tnew Ajax.Request(\"RulesAction.aspx\", {");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tmethod: \"post\",");
			scriptString.Append(Environment.NewLine);
			// The sectoken is joined in C# when the page is built, while sID and sUniqueValue are
			// joined in the browser at call time. For action moveup and ID 3, the body reads
			// action=moveup&sectoken=<token>&id=3&nocache=<number>.
			scriptString.Append("\t\t\tparameters: \"action=moveup&sectoken=" + sectoken + "&id=\" + sID + \"&nocache=\" + sUniqueValue,");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tonSuccess: MoveUp");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\t});");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\tbreak;");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\tcase \"movedown\":");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\tnew Ajax.Request(\"RulesAction.aspx\", {");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tmethod: \"post\",");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tparameters: \"action=movedown&sectoken=" + sectoken + "&id=\" + sID + \"&nocache=\" + sUniqueValue,");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tonSuccess: MoveDown");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\t});");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\tbreak;");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\tcase \"delete\":");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\tnew Ajax.Request(\"RulesAction.aspx\", {");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tmethod: \"post\",");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tparameters: \"action=delete&sectoken=" + sectoken + "&id=\" + sID + \"&nocache=\" + sUniqueValue,");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\tonSuccess: DeleteRule");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\t\t});\t");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\tbreak;");
			scriptString.Append(Environment.NewLine);
			// Any other action string, including one differing only in case such as MoveUp, sends
			// nothing and shows an alert.
			scriptString.Append("\tdefault:");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t\talert('Invalid Action Type: ' + sAction);");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("\t}");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("}");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("// -->");
			scriptString.Append(Environment.NewLine);
			scriptString.Append("</script>");
			
			return scriptString.ToString();
		}


	}//end class
}//end namespace
