/*
 * Lets a signed-in user create a mail filtering rule or edit an existing one. Page_Load localizes
 * every control, loads the user's rules into a RulesCollection kept in Session["RuleCollection"],
 * and binds the selected rule's elements to grdRules, one row per element. On save, lnkSave_Click
 * parses the XML posted in the XMLRule field, rebuilds the rule's elements, checks the name and
 * the action target, saves the collection and redirects to Rules.aspx. The localized texts written
 * into the grid and into the client script variables are the same texts the save handler compares
 * against, so display and parsing must use the same resource strings. Page_Load runs before the
 * click handlers on a postback, so the handlers always work on the collection it has just stored.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using IMailAPI_NET;
using Priveren.Web.Common;
using Priveren.Web.Resources;

namespace Priveren.Web.Client
{
	/// <summary>
	/// Page for adding and editing a mail filtering rule.
	/// </summary>
	[LocalizeAttribute( ResourceBaseName="Priveren.Web.Resources.Strings" )]
	public class RulesAdd : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		protected System.Web.UI.WebControls.Label lblHeader;
		protected ImageLinkButton lnkSave;
		protected ImageLinkButton lnkCancel;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label lblInstruct1;
		protected System.Web.UI.WebControls.Label lblRuleName;
		protected System.Web.UI.WebControls.TextBox txtRuleName;
		protected System.Web.UI.WebControls.Label lblError1;
		protected System.Web.UI.WebControls.Label lblInstruct2;
		protected ComponentArt.Web.UI.ClientTemplate ScrollPopupTemplate;
		protected ComponentArt.Web.UI.ClientTemplate LoadingFeedbackTemplate;
		protected ComponentArt.Web.UI.ClientTemplate SliderTemplate_Client;
		protected ComponentArt.Web.UI.Grid grdRules;
		protected System.Web.UI.WebControls.Label lblError2;
		protected System.Web.UI.WebControls.Label lblInstruct3;
		protected System.Web.UI.WebControls.Label lblActionType;
		protected System.Web.UI.HtmlControls.HtmlSelect ddlAction;
		protected System.Web.UI.WebControls.Label lblTarget;
		protected System.Web.UI.HtmlControls.HtmlInputText txtTarget;
		protected System.Web.UI.WebControls.Label lblError3;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.TextBox txtRulesAdd;

		/// <summary>
		/// Exposes the request's profile cast to the default profile type.
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get { return ( System.Web.Profile.DefaultProfile ) Context.Profile; }
		}
		protected ASP.global_asax ApplicationInstance
		{
			get { return ( ASP.global_asax ) Context.ApplicationInstance; }
		}
		
		// ONLOAD
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// kickout to login if session invalid
			if (Session["User"] == null) Server.Transfer("Login.aspx");

			// get the user preferences
			UserData uData	= (UserData)Session["User"];

			// Set all the inital labels
			lnkSave.Text	= ResourceText.GetString( "lnkSaveRule" );
			lnkSave.ToolTip	= ResourceText.GetString( "lnkSaveRuleTT" );
			lnkCancel.Text	= ResourceText.GetString( "lnkCancelRule" );
			lnkCancel.ToolTip	= ResourceText.GetString( "lnkCancelRuleTT" );
			lblError.Text	= ResourceText.GetString( "lblGenericPageError" );
			lblInstruct1.Text	= ResourceText.GetString( "RulesInstruct1" );
			lblInstruct2.Text	= ResourceText.GetString( "RulesInstruct2" );
			lblInstruct3.Text	= ResourceText.GetString( "RulesInstruct3" );
			lblActionType.Text	= ResourceText.GetString( "ActionType" );
			lblRuleName.Text	= ResourceText.GetString( "RuleName" );
			lblTarget.Text	= ResourceText.GetString( "Target" );

			// Set the JS to build the xml on save click
			lnkSave.Attributes.Add("onclick","return BuildXML();");

			// Set up the action types
			ddlAction.Items[0].Text	= ResourceText.GetString( "RulesActionOption0" );
			ddlAction.Items[1].Text	= ResourceText.GetString( "RulesActionOption1" );
			ddlAction.Items[2].Text	= ResourceText.GetString( "RulesActionOption2" );
			ddlAction.Items[3].Text	= ResourceText.GetString( "RulesActionOption3" );
			ddlAction.Items[4].Text	= ResourceText.GetString( "RulesActionOption4" );

			// set up the column header text items
			grdRules.Levels[0].Columns[1].HeadingText = ResourceText.GetString("RulesFieldColumn");
			grdRules.Levels[0].Columns[2].HeadingText = ResourceText.GetString("RulesComparisonColumn");
			grdRules.Levels[0].Columns[3].HeadingText = ResourceText.GetString("RulesSearchTextColumn");
			grdRules.Levels[0].Columns[4].HeadingText = ResourceText.GetString("RulesMatchCaseColumn");

			txtRuleName.ToolTip = ResourceText.GetString("txtRuleNameTT");

			// build the client side resources
			string script = ResourceStringsScript();
			// Registered on every request, postbacks included, so the client variables exist
			// whenever the page renders.
			this.Page.RegisterStartupScript("ResourceStringsJScript", script);

			// -1 marks a new rule; ReturnRuleAsDataSet returns an empty table for it and the rule
			// fields are left blank.
			int iRuleID = -1;

			// Set up the page
			if (Request.QueryString["id"] != null)
			{
				lblHeader.Text	= ResourceText.GetString( "EditRule" );
				// Convert.ToInt32 throws on a non-numeric id, and a null id never reaches this
				// branch.
				iRuleID = System.Convert.ToInt32(Request.QueryString["id"]);
			}
			else
			{
				lblHeader.Text	= ResourceText.GetString( "AddRule" );
			}

			// init the rules collection 
			RulesCollection colRules	= new RulesCollection(uData.Name,uData.Domain);
			Session["RuleCollection"]	= colRules;

			// Setup the grid
			DataSet ds = new DataSet();
			ds = ReturnRuleAsDataSet(iRuleID);
			// The grid is rebound on postbacks too, so it always shows the stored rule rather than
			// any unsaved client edits.
			grdRules.SearchOnKeyPress = true;
			grdRules.DataSource	= ds;
			grdRules.DataBind();

			// populate the rule fields if not a postback
			if (!this.Page.IsPostBack && iRuleID >= 0)
			{
				// get the rule
				IMailAPI_NET.Rules ruleItem		= colRules[iRuleID];
				txtRuleName.Text	= ruleItem.Name;
				// The stored action name is turned into the option value, for example "Forward"
				// becomes "1".
				ddlAction.Value		= TranslateActionToIndex(ruleItem.Action);
				txtTarget.Value		= ruleItem.Destination;

				// no target is needed for delete or bounce
				if (ddlAction.Value.Equals("2") || ddlAction.Value.Equals("4"))
				{
					txtTarget.Disabled = true;
				}
			}
			
			// Registered under a separate key, so both startup scripts are emitted.
			script = ClientSideResourceStrings();
			this.Page.RegisterStartupScript("ClientSideResourceStringsScript", script);

			// Brand the page to match the look and feel of the application.
			BrandSettings.BrandPage( this );
		}

		/// <summary>
		/// Formats a rule for datagrid binding
		/// </summary>
		/// <param name="iRuleID"></param>
		/// <returns></returns>
		private DataSet ReturnRuleAsDataSet(int iRuleID)
		{
			// create dataset
			DataSet dsRule = new DataSet();

			// create a table
			DataTable dsTable = new DataTable();

			// create table collection
			dsRule.Tables.Add(dsTable);

			// the columns for the editing table
			dsRule.Tables[0].Columns.Add("CondID", System.Type.GetType("System.Int32"));
			// The five columns line up with the grid's columns by name; CondID holds the element's
			// position in the rule.
			dsRule.Tables[0].Columns.Add("Field", System.Type.GetType("System.String"));
			dsRule.Tables[0].Columns.Add("Comparison", System.Type.GetType("System.String"));
			dsRule.Tables[0].Columns.Add("SearchText", System.Type.GetType("System.String"));
			dsRule.Tables[0].Columns.Add("MatchCase", System.Type.GetType("System.String"));

			// if it comes here as -1 then it is a new rule...return empty dataset
			if (iRuleID < 0) 
			{
				// A new rule has nothing to show, so the table keeps its columns but has no rows.
				return dsRule;
			}

			RulesCollection colRules = (RulesCollection)Session["RuleCollection"];
				
			if (colRules == null)
			{
				// Without a stored collection an empty table is bound rather than throwing.
				return dsRule;
			}

			IMailAPI_NET.Rules ruleItem	= colRules[iRuleID];
				
			if (ruleItem == null)
			{
				// An id with no matching rule also yields an empty table.
				return dsRule;
			}

			// now return a rule based on the ruleID that is passed in or populate a new one
			for (int ir = 0; ir < ruleItem.ElementCount; ir++)
			{
				// create a new row and populate
				DataRow dRow = dsRule.Tables[0].NewRow();

				// The row number is the element's index, so the rows keep the rule's element
				// order.
				dRow[0] = ir;

				RuleElement ruleElem = (RuleElement)ruleItem.ElementArray[ir];

				// A conjunction row fills only the SearchText column, with the literal "AND" or
				// "OR"; for example, elements [condition, AND, condition] give rows 0 to 2, where
				// row 1 has Field, Comparison and MatchCase empty.
				if (ruleElem.AND)
				{
					dRow[3] = "AND";
				}
					
				else if (ruleElem.OR) 
				{
					dRow[3] = "OR";
				}
					
				else 
				{
					// Condition rows get display texts from the three helpers below; lnkSave_Click
					// later matches these same texts to rebuild the element.
					dRow[1] = GetFieldString(ruleElem.SearchLocation);
					dRow[2] = GetConditionString(ruleElem.Contains);
					// The search text is HTML-encoded twice before binding; on save it is
					// URL-decoded and then HTML-decoded once.
					dRow[3] = HttpUtility.HtmlEncode( HttpUtility.HtmlEncode( ruleElem.SearchText) );
					dRow[4] = GetMatchCaseString(ruleElem.MatchCase);
				}
				
				// add the row to the table
				dsRule.Tables[0].Rows.Add(dRow);
			}

			return dsRule;
		}

		/// <summary>
		/// Returns a translatable string from a boolean match parameter
		/// </summary>
		/// <param name="match"></param>
		/// <returns></returns>
		private string GetMatchCaseString(bool match) 
		{
			// true becomes the txtYes text and false the txtNo text; lnkSave_Click sets MatchCase
			// only when the posted value equals txtYes.
			if (match == true)
			{
				return ResourceText.GetString("txtYes");
			}
			if (match == false)
			{
				return ResourceText.GetString("txtNo");
			}
			return match.ToString();
		}

		/// <summary>
		/// Returns a translatable string from the condition
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		private string GetConditionString(bool condition ) 
		{
			// true becomes the bContainsOption0 text and false the bContainsOption1 text; on save,
			// any value other than bContainsOption0 gives Contains = false.
			if (condition == true)
			{
				return ResourceText.GetString("bContainsOption0");
			}
			if (condition == false)
			{
				return ResourceText.GetString("bContainsOption1");
			}
			return condition.ToString();
		}

		/// <summary>
		/// Returns a translatable string from a field character string 
		/// </summary>
		/// <param name="field">The field to test</param>
		/// <returns></returns>
		private string GetFieldString(string field) 
		{
			// Maps the one-letter search location codes F, S, N, T, B and H to localized names.
			// Any other code is shown as it is, and on save it matches none of the names, so no
			// location flag is set for that condition.
			if (field == "F")
			{
				return ResourceText.GetString("RulesFromAddress");
			}
			if (field == "S")
			{
				return ResourceText.GetString("RulesSubjectText");
			}
			if (field == "N")
			{
				return ResourceText.GetString("RulesSender");
			}
			if (field == "T")
			{
				return ResourceText.GetString("RulesToAddress");
			}
			if (field == "B")
			{
				return ResourceText.GetString("RulesBody");
			}
			if (field == "H")
			{
				return ResourceText.GetString("RuleHeaderText");
			}
			return field;
		}
		
		// Add the client side resource strings...
		private string ClientSideResourceStrings()
		{
			// build/replace the strings to the javascript
			StringBuilder sb = new StringBuilder("");
			// Each value goes through Utility.HandleJavascriptReservedChars because it is placed
			// inside a single-quoted JavaScript literal. The output declares page-wide variables
			// holding the dialog titles, option labels, button captions and validation messages
			// for the client-side rule editor.
			sb.Append("<script language=\"javascript\">");
			sb.Append(Environment.NewLine);
			sb.Append("\t <!--");
			sb.Append(Environment.NewLine);
			sb.Append("var sEditConj='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblEditConjTitle"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sDefineCond='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblDefineCondTitle"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sWhere='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblRulesWhere"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSearch='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblRulesSearch"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sComparison='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblRulesComparison"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sMatchCase='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("bMatchCase"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSearchLocationOption0='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("nSearchLocationOption0"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSearchLocationOption1='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("nSearchLocationOption1"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSearchLocationOption2='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("nSearchLocationOption2"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSearchLocationOption3='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("nSearchLocationOption3"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSearchLocationOption4='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("nSearchLocationOption4"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSearchLocationOption5='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("nSearchLocationOption5"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sContainsOption0='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("bContainsOption0"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sContainsOption1='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("bContainsOption1"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sBtnAddCondition='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("btnAddCondition"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sBtnAddConjunction='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("btnAddConjunction"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sBtnDelete='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("btnDelete"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sBtnEdit='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("btnEdit"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sBtnMoveUp='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("btnMoveUp"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sBtnMoveDown='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("btnMoveDown"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sFromAddress='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesFromAddress"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSubjectText='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesSubjectText"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sSender='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesSender"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sToAddress='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesToAddress"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sBody='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesBody"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sHeaderText='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RuleHeaderText"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sYes='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("txtYes"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sNo='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("txtNo"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRuleConditionDeleteError='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RuleConditionDeleteError"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRulesMoveUpErrorMsg='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesMoveUpErrorMsg"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRulesMoveDownErrorMsg='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesMoveDownErrorMsg"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRuleAddAnotherCondition='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RuleAddAnotherCondition"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRuleNameError='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RuleNameError"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRulesOneConditionErrorMsg='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesOneConditionErrorMsg"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRuleMailboxInvalid='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RuleMailboxInvalid"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRuleEmailBlank='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RuleEmailBlank"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRuleEmailInvalid='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RuleEmailInvalid"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRulesSpecialChars='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesSpecialChars"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sRulesBlankSearchStringMsg='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("RulesBlankSearchStringMsg"))+"';");
			sb.Append(Environment.NewLine);
			// sSave and sCancel use the lnkSave and lnkCancel keys, not the lnkSaveRule and
			// lnkCancelRule keys used for the link texts in Page_Load.
			sb.Append("var sSave='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("lnkSave"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("var sCancel='"+Utility.HandleJavascriptReservedChars(ResourceText.GetString("lnkCancel"))+"';");
			sb.Append(Environment.NewLine);
			sb.Append("// -->");
			sb.Append(Environment.NewLine);
			sb.Append("</script>");

			// return javascript to initialize page
			return (sb.ToString());
		}

		// Build client side resource strings
		private string ResourceStringsScript()
		{
			// build/replace the strings to the javascript
			StringBuilder sb = new StringBuilder("");
			// These two assignments have no var, so they set global variables rather than
			// declaring new ones.
			sb.Append("<script language=\"javascript\">");
			sb.Append(Environment.NewLine);
			sb.AppendFormat( "sEnterMailboxName = '{0}';", Utility.HandleJavascriptReservedChars( ResourceText.GetString( "EnterMailboxName" ) ) );
			sb.Append(Environment.NewLine);
			sb.AppendFormat( "sEnterEmailAddress = '{0}';", Utility.HandleJavascriptReservedChars( ResourceText.GetString( "EnterEmailAddress" ) ) );
			
			// The script ends with a line break so the next startup script starts on a new line.
			sb.Append(Environment.NewLine);
			
			sb.Append("</script>");

			sb.Append(Environment.NewLine);

			// return javascript to initialize page
			return (sb.ToString());
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent is empty, so this override only hands control to the base class.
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

		// cancel editing and return to the rules list
		protected void lnkCancel_Click(object sender, System.EventArgs e)
		{
			// The current id is passed back unchanged; when adding a rule it is null and the URL
			// ends in "id=".
			Response.Redirect("Rules.aspx?id=" + Request.QueryString["id"]);
		}

		// save the rule
		protected void lnkSave_Click(object sender, System.EventArgs e)
		{
			// load the XML posted by the page
			string s = Request.Params["XMLRule"];
			// An empty post saves nothing, and the page renders again without redirecting.
			if (s.Length == 0) return;

			XmlDocument xDoc = new XmlDocument();
			// With no resolver, external resources referenced by the posted XML are not fetched
			// while it is loaded.
			xDoc.XmlResolver = null;
			xDoc.LoadXml(s);
			//parse through the xml
			XmlNodeList rNodeList = null;
			rNodeList = xDoc.GetElementsByTagName("rule");
			foreach( XmlNode xRuleNode in rNodeList)
			{
				int iNumRows = 0;
				// Conditions and conjunctions alternate, so n conditions need n-1 conjunctions,
				// giving 2n-1 rows. For example, 3 rows pass while 2 rows, or 0 rows, are even and
				// are rejected with RuleAddAnotherCondition.
				iNumRows = System.Convert.ToInt32(xRuleNode.Attributes.GetNamedItem("numrows").Value);

				int iCheck = iNumRows % 2;
				if (iCheck == 0)
				{
					lblError2.Text = ResourceText.GetString("RuleAddAnotherCondition");
					return;
				}
				else 
				{
					// A negative id means a new rule, as in Page_Load.
					int iRuleID = System.Convert.ToInt32(xRuleNode.Attributes.GetNamedItem("id").Value);

					try
					{
						// update a rule with these values
						RulesCollection colRules = (RulesCollection)Session["RuleCollection"];
						IMailAPI_NET.Rules ruleItem;
						if (iRuleID >= 0)
						{
							// Clearing the elements makes the posted list replace the existing
							// conditions instead of adding to them.
							ruleItem	= colRules[iRuleID];
							// clear the element array if it exists 
							ruleItem.ElementArray.Clear();
						}
						else 
						{
							// a new rule?
							ruleItem = colRules[colRules.AddRule()];
						}
						// The action attribute holds the dropdown index, which is turned back into
						// the action name, for example "3" becomes "Copy".
						ruleItem.Action = TranslateActionFromIndex(xRuleNode.Attributes.GetNamedItem("action").Value);
						ruleItem.Destination = xRuleNode.Attributes.GetNamedItem("target").Value;
						// The posted name is URL-decoded before it is stored.
						ruleItem.Name = HttpUtility.UrlDecode(xRuleNode.Attributes.GetNamedItem("name").Value);

						// Convert "inbox" into "main".
						if ( string.Compare( ruleItem.Destination, "inbox" , true ) == 0 )
							ruleItem.Destination = "main";

						// Returning here skips SaveRules and the redirect, so the page renders
						// again with the name error shown.
						if (ruleItem.Name.Length == 0)
						{
							lblError1.Text = ResourceText.GetString("RuleNameError");
							// return 'cause you can't go back with this message...
							return;
						}
						
						// IsValidAction has already set lblError3 when it returns false; as with
						// the name check, nothing is saved.
						if (!IsValidAction(ruleItem.Action,ruleItem.Destination))
							return;

						XmlNodeList childRuleNodes = xRuleNode.ChildNodes;
						foreach (XmlNode xChildItem in childRuleNodes)
						{
							int eNewRow = 0;
							string sTemp = "";
							// check and see if we are adding an element 
							sTemp = xChildItem.Attributes.GetNamedItem("andor").Value;
							// An andor value of "0" marks a condition; any other value marks a
							// conjunction, whose kind is given by searchtext.
							if ( sTemp.CompareTo("0") == 0 )
							{
								// if yes, add and element and get an index
								eNewRow = ruleItem.AddElement();
								RuleElement ruleElem =  (RuleElement)(ruleItem.ElementArray[eNewRow]);

								// get the element data
								sTemp = xChildItem.Attributes.GetNamedItem("field").Value;
								// The field is matched against the same localized names
								// GetFieldString produced. If nothing matches, the element gets no
								// location flag.
								if (sTemp.Equals(ResourceText.GetString("RulesFromAddress")))
								{
									ruleElem.From = true;
								}
									
								else if (sTemp.Equals(ResourceText.GetString("RulesSubjectText"))) 
								{
									ruleElem.Subject = true;
								}
									
								else if (sTemp.Equals(ResourceText.GetString("RulesSender"))) 
								{
									ruleElem.Sender = true;
								}
									
								else if (sTemp.Equals(ResourceText.GetString("RulesToAddress"))) 
								{
									ruleElem.To = true;
								}
									
								else if (sTemp.Equals(ResourceText.GetString("RulesBody"))) 
								{
									ruleElem.Body = true;
								}
								else if (sTemp.Equals(ResourceText.GetString("RuleHeaderText"))) 
								{
									ruleElem.Header = true;
								}

								sTemp = xChildItem.Attributes.GetNamedItem("compare").Value;
								// Contains is true only when the posted text equals the
								// bContainsOption0 text.
								ruleElem.Contains = sTemp.Equals(ResourceText.GetString("bContainsOption0"));

								sTemp = xChildItem.Attributes.GetNamedItem("match").Value;
								ruleElem.MatchCase = sTemp.Equals(ResourceText.GetString("txtYes"));

								sTemp = xChildItem.Attributes.GetNamedItem("searchtext").Value;
								// The text is trimmed, URL-decoded and then HTML-decoded, in that
								// order.
								ruleElem.SearchText = HttpUtility.HtmlDecode( HttpUtility.UrlDecode(sTemp.Trim()) );
							}
							else 
							{
								// either adding an AND or an OR
								sTemp = xChildItem.Attributes.GetNamedItem("searchtext").Value;
								// add an AND element
								if (sTemp.CompareTo("AND") == 0) 
								{
									eNewRow = ruleItem.AddANDElement();
								}
								// add an OR element
								else 
								{
									// Any value other than exactly "AND" adds an OR element.
									eNewRow = ruleItem.AddORElement();
								}
							}
						}
						// The collection is saved once, after all elements of the rule are
						// rebuilt.
						colRules.SaveRules();

						// set session variables back to NULL
						Session.Remove("CurrentRule");
						// Both keys are dropped; Page_Load builds and stores a new collection on
						// the next request anyway.
						Session.Remove("RuleCollection");
					}
					catch ( Exception eAddRuleCatch )
					{
						// Any failure while building or saving writes the HTML-encoded exception
						// text to the response and stops before the redirect.
						Response.Write(HttpUtility.HtmlEncode(eAddRuleCatch.ToString()));
						return;
					}
				}
			}
			//exit and session items will be cleared
			Response.Redirect("Rules.aspx");

		}

		/// <summary>
		/// Checks the target for the chosen action, sets lblError3 on failure and returns false. A
		/// target containing "@" counts as an email address. Move needs a non-empty mailbox without
		/// "@"; Forward and Copy need a non-empty address with "@"; Delete and Bounce accept any
		/// target. For example, Move with "a@b" fails with RuleMailboxInvalid, Forward with ""
		/// fails with RuleEmailBlank, Forward with "sales" fails with RuleEmailInvalid, and Delete
		/// with "" passes.
		/// </summary>
		private bool IsValidAction(string sAction, string sDestination)
		{
			// determine if we have an email error.  email addresses required for
			// copy and forward.  Mailbox expected for move.
			int i;

			// Determine if the contents contains the "@" symbol
			if (sDestination.IndexOf("@")< 0)
				i = 0;
			else
				i = 1;

			// Convert.ToBoolean gives true for any non-zero integer, so this is true only when "@"
			// was found.
			bool bAssumeEmail = System.Convert.ToBoolean ( i );

			// empty destination rule check here:
			if( sAction.CompareTo("Move") == 0)
			{
				if (bAssumeEmail || sDestination.Length == 0 )
				{
					lblError3.Text = ResourceText.GetString("RuleMailboxInvalid");
					return false;
				}
			}
			// The blank check comes before the "@" check, so an empty Forward or Copy target
			// reports RuleEmailBlank rather than RuleEmailInvalid.
			if (sDestination.Length == 0)
			{
				if( sAction.CompareTo("Forward") == 0 || sAction.CompareTo("Copy") == 0)
				{
					lblError3.Text = ResourceText.GetString("RuleEmailBlank");
					return false;
				}
			}
			if ( !bAssumeEmail)
			{
				if( sAction.CompareTo("Forward") == 0 || sAction.CompareTo("Copy") == 0)
				{
					lblError3.Text = ResourceText.GetString("RuleEmailInvalid");
					return false;
				}
			}
				
			return true;
		}

		/// <summary>
		/// Maps the dropdown index "0" to "4" to Move, Forward, Delete, Copy and Bounce; any other
		/// input gives an empty string.
		/// </summary>
		private string TranslateActionFromIndex(string sIndex)
		{
			if (sIndex.CompareTo("0") == 0) 
			{
				return "Move";
			}
			else if (sIndex.CompareTo("1") == 0)
			{
				return "Forward";
			}
			else if (sIndex.CompareTo("2") == 0)
			{
				return "Delete";
			}
			else if (sIndex.CompareTo("3") == 0)
			{
				return "Copy";
			}
			else if (sIndex.CompareTo("4") == 0)
			{
				return "Bounce";
			}
			return "";
		}

		/// <summary>
		/// Reverses TranslateActionFromIndex; an unknown action gives an empty string, which leaves
		/// no option matching the select's value.
		/// </summary>
		private string TranslateActionToIndex(string sAction)
		{			
			if (sAction.CompareTo("Move") == 0)
			{
				return "0";
			}
			else if (sAction.CompareTo("Forward") == 0)
			{
				return "1";
			}
			else if (sAction.CompareTo("Delete") == 0)
			{
				return "2";
			}
			else if (sAction.CompareTo("Copy") == 0)
			{
				return "3";
			}
			else if (sAction.CompareTo("Bounce") == 0)
			{
				return "4";
			}
			return "";
		}
	}
}
