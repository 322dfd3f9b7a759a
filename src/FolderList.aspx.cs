/*
 * Builds the folder-tree pane of the web mail client. On each load it localizes and sizes the
 * three folder-action links and wires them to client-side functions, shows a storage usage bar,
 * and decides which folder the browser should select first and whether the message list reloads.
 * It then emits startup scripts: localized strings as JavaScript variables, a CallActionPage
 * dispatcher that posts folder and message-list actions to FolderAction.aspx or MsgListAction.aspx
 * along with the session's security token, and, for the ar-SA culture, a right-to-left switch for
 * the tree. Page_Load needs the session to hold "User" and "SecToken", and DisplayUsageBar caches
 * the mail source in the session for later requests.
 */
namespace Priveren.Web.Client {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using Priveren.Web.Resources;
	using IMailAPI_NET;
	using Priveren.Web.Common;
	using Priveren.Web.Mail;
	using System.Threading;
	using NetSpell.SpellChecker.Dictionary;


	[Localize(Mode=LocalizeAttribute.LocalizeMode.AutoResource, ResourceBaseName="Priveren.Web.Resources.Strings")]
	public class FolderList : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
		#region Controls
		protected System.Web.UI.HtmlControls.HtmlGenericControl metaRefresh;
		/// <summary>
		/// Filled by DisplayUsageBar with a localized text and a percentage; hidden when neither
		/// the user nor the domain has a size limit.
		/// </summary>
		protected UsageBarCtrl ubSpace;
		protected ImageLinkButton lnkNewMbox;
		protected ImageLinkButton lnkDeleteMBox;
		protected ImageLinkButton lnkRenameMBox;
		/// <summary>
		/// Tree path the client selects first, such as "email/INBOX", or empty for no selection.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnFirstSelect;
		/// <summary>
		/// "true" or "false" string that tells the client whether to reload the message list after
		/// selecting.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnRldMsgList;
		/// <summary>
		/// Raw byte total from the mail source, stored before it is scaled to a larger unit for
		/// display.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnTotalUsage;
		
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		#endregion

		/// <summary>
		/// Both properties hide the base members with typed casts of the current context's profile
		/// and application instance.
		/// </summary>
		protected new System.Web.Profile.DefaultProfile Profile {
			get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}
	
		protected new ASP.global_asax ApplicationInstance {
			get { return (ASP.global_asax)Context.ApplicationInstance; }
		}
	
		#region Page_Load
		/// <summary>
		/// The order matters: labels are set before their widths are computed from them, and the
		/// hidden fields are decided before branding and the startup scripts are added.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
			//Set the cache to expire
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Response.AddHeader("Pragma","no-cache");
			Response.Expires=-1;
			
			// Server.Transfer ends this page's execution, so the cast below only runs when a user
			// is stored in the session.
			if(Session["User"]==null) {
				Server.Transfer("Login.aspx");
			}

			UserData udUser=(UserData)Session["User"];

			lnkNewMbox.Text = ResourceText.GetString("lnkNewMbox");
			lnkNewMbox.ToolTip = ResourceText.GetString("lnkNewMboxTT");

			lnkDeleteMBox.Text = ResourceText.GetString("lnkDeleteMBox");
			lnkDeleteMBox.ToolTip = ResourceText.GetString("lnkDeleteMBoxTT");

			lnkRenameMBox.Text = ResourceText.GetString("lnkRenameMBox");
			lnkRenameMBox.ToolTip = ResourceText.GetString("lnkRenameMBoxTT");

			
			// Width is estimated at 7 pixels per character so it follows the localized label
			// length; a 10-character label gives 70 px.
			int nNewMboxTextLgnth = lnkNewMbox.Text.Length * 7;
			lnkNewMbox.Width = Unit.Pixel(nNewMboxTextLgnth);

			int nDelMboxTextLgnth = lnkDeleteMBox.Text.Length * 7;
			lnkDeleteMBox.Width = Unit.Pixel(nDelMboxTextLgnth);
			
			int nRenameMboxTextLgnth = lnkRenameMBox.Text.Length * 7;
			lnkRenameMBox.Width = Unit.Pixel(nRenameMboxTextLgnth);

			// Each handler returns false so the link never posts back; the action runs in the
			// browser and reaches the server through CallActionPage.
			lnkNewMbox.Attributes.Add("onClick","AddNewChildNode(); return false;");
			lnkRenameMBox.Attributes.Add("onClick","DisplayFolderNameEntry(); return false;");
			lnkDeleteMBox.Attributes.Add( "onClick", "DeleteSelectedNode(); return false;" );

			/// Display the usage bar
			DisplayUsageBar(udUser);
			
			// First, unsuppressed load: select the folder remembered in the session, prefixed with
			// "email/", or fall back to INBOX, and ask for a message list reload.
			if(!Page.IsPostBack && Request["nomsgload"] != "true") {				
				if(Session["folder"]!=null) {
					hdnFirstSelect.Value="email/" + Session["folder"].ToString();
					hdnRldMsgList.Value = "true";
				}
				else {
					hdnFirstSelect.Value="email/INBOX";
					hdnRldMsgList.Value = "true";
				}
			}
			else {
				// Postback or nomsgload=true: the request's folder value is used as given, without
				// the "email/" prefix, and the message list is not reloaded.
				if(Request["folder"].Length > 0) {
					hdnFirstSelect.Value = Request["folder"];
				}
				else {
					hdnFirstSelect.Value = string.Empty;
				}

				hdnRldMsgList.Value = "false";
			}			
			// noselection=true overrides whatever was chosen above, leaving the reload flag
			// unchanged.
			if(Request["noselection"] == "true") {
				hdnFirstSelect.Value = string.Empty;
			}

			// Scripts are registered under fixed keys; a second registration with the same key in
			// one request is ignored by ASP.NET.
			string sClientSideResourceStrings=ClientSideResourceStrings();
			Page.RegisterStartupScript("ClientSideResourceStringsScript", sClientSideResourceStrings);
			
			string sClientSideCallActionPage=ClientSideCallActionPage();
			Page.RegisterStartupScript("ClientSideActionPageCall", sClientSideCallActionPage);

			// Only the exact culture name "ar-SA" matches; other Arabic cultures keep the
			// left-to-right tree.
			if(System.Threading.Thread.CurrentThread.CurrentUICulture.Name=="ar-SA") { //if its arabic
				string sClientSideMakeTreeRTL=ClientSideMakeTreeRTL();
				Page.RegisterStartupScript("ClientSideMakeTreeRTL", sClientSideMakeTreeRTL);
			}
			
			BrandSettings.BrandPage(this);
		}
		#endregion

		/// <summary>
		/// The limit comes from the user, falls back to the domain, and zero at both levels means
		/// no bar. Exceptions thrown here are caught, so Page_Load still completes.
		/// </summary>
		private void DisplayUsageBar(UserData udUser)
		{
			try
			{
				// Check if its not in the session, then create it and store it in the session
				IMailSource ms = (IMailSource)Session["mailSource"];
				// The mail source is created once per session and reused by later loads through
				// the "mailSource" key.
				if (ms == null)
				{
					ms = MailSourceHelper.GetMailSource(udUser);
					Session.Add("mailSource", ms);
				}

				double dMaxSize = udUser.MaxSize;
				double dUsageNow;

				if (dMaxSize == 0)// there is no space limit on the user account level so get it from the domain level
				{
					DomainData dd = new DomainData(udUser.Domain);
					dMaxSize = dd.MaxSize;
				}

				string sScript = string.Empty;
				// Still zero after the domain lookup, so there is no limit to compare against and
				// the bar is hidden.
				if (dMaxSize == 0)
				{
					// Hide the usage bar
					ubSpace.Visible = false;
				}
				else
				{
					// Clears the row's inline display style so the UsageBarRow element is shown in
					// the browser.
					sScript = "<script>document.getElementById(\"UsageBarRow\").style.display=\"\";</script>";

					dUsageNow = ms.TotalSize();
					// Store the total usage in the hidden field					
					hdnTotalUsage.Value = dUsageNow.ToString();
					// The percentage uses the raw byte values before any scaling, computed in
					// decimal and rounded by Convert.ToInt32; 300 bytes of 1000 gives 30.
					int percentFull = Convert.ToInt32(Convert.ToDecimal(dUsageNow) / Convert.ToDecimal(dMaxSize) * 100);
					string sMaxPostBytes = "b";
					string sCurUsgBytes = "b";
					// Limit and usage are each divided by 1024 in alternating steps up to "pb", so
					// their units can differ: 1,572,864 bytes becomes 1536 kb then 1.5 mb, while a
					// limit of 10,737,418,240 bytes ends as 10 gb. A value still at or above 1024
					// pb stays in pb.
					if (dMaxSize >= 1024)
					{
						dMaxSize /= 1024;
						sMaxPostBytes="kb";
					}
					if (dUsageNow >= 1024)
					{
						dUsageNow /= 1024;
						sCurUsgBytes = "kb";
					}
					if (dMaxSize >= 1024)
					{
						dMaxSize /= 1024;
						sMaxPostBytes = "mb";
					}
					if (dUsageNow >= 1024)
					{
						dUsageNow /= 1024;
						sCurUsgBytes = "mb";
					}
					if (dMaxSize >= 1024)
					{
						dMaxSize /= 1024;
						sMaxPostBytes = "gb";
					}
					if (dUsageNow >= 1024)
					{
						dUsageNow /= 1024;
						sCurUsgBytes = "gb";
					}
					if (dMaxSize >= 1024)
					{
						dMaxSize /= 1024;
						sMaxPostBytes = "tb";
					}
					if (dUsageNow >= 1024)
					{
						dUsageNow /= 1024;
						sCurUsgBytes = "tb";
					}

					if (dMaxSize >= 1024)
					{
						dMaxSize /= 1024;
						sMaxPostBytes = "pb";
					}
					if (dUsageNow >= 1024)
					{
						dUsageNow /= 1024;
						sCurUsgBytes = "pb";
					}
					// Truncates both values to one decimal place rather than rounding: 1.56
					// becomes 15 and then 1.5.
					long lUsedNow = (long)(dUsageNow * 10);
					long lUsedMax = (long)(dMaxSize * 10);
					dUsageNow = lUsedNow / 10.0;
					dMaxSize = lUsedMax / 10.0;

					/// Create the alt text for the usage bar
					ubSpace.Text = CreateUsageBarString(dMaxSize.ToString(), dUsageNow.ToString(), sMaxPostBytes, sCurUsgBytes);
					ubSpace.Amount = percentFull;
					// The browser name goes to the control together with the text and amount.
					ubSpace.Browser = Request.Browser.Browser.ToString(); //used to substitute the IE eq for safari
				}
				if (sScript != string.Empty)
				{
					/// Used to show the usage bar row
					Page.RegisterStartupScript("HideShowUsageBar", sScript);
				}
			}
			catch (Exception e)
			{

			}

		}

		/// <summary>
		/// The unit codes "b", "kb", "mb" and so on are themselves resource keys, so the units are
		/// localized too. The result reads like "&lt;UsageAmtUsed&gt; 1.5 &lt;mb&gt;
		/// &lt;UsageLimit&gt; 10 &lt;gb&gt;", with each bracket being a looked-up string.
		/// </summary>
		private string CreateUsageBarString(string sSizeLimit, string sTotalSize, string sSLUnit, string sTSUnit)
		{
			sTSUnit = ResourceText.GetString(sTSUnit);
			sSLUnit = ResourceText.GetString(sSLUnit);

			System.Text.StringBuilder sbUsageBarString=new System.Text.StringBuilder("");
			
			sbUsageBarString.Append(ResourceText.GetString("UsageAmtUsed"));
			sbUsageBarString.Append(" ");
			sbUsageBarString.Append(sTotalSize);
			sbUsageBarString.Append(" ");
			sbUsageBarString.Append(sTSUnit);
			sbUsageBarString.Append(" ");
			sbUsageBarString.Append(ResourceText.GetString("UsageLimit"));
			sbUsageBarString.Append(" ");
			sbUsageBarString.Append(sSizeLimit);
			sbUsageBarString.Append(" ");
			sbUsageBarString.Append(sSLUnit);
			
			return sbUsageBarString.ToString();
		}
		
		/// <summary>
		/// Assigns window.onload directly, replacing any handler set the same way earlier, and
		/// calls enableRTL on the client-side tree object once the page has loaded.
		/// </summary>
		private string ClientSideMakeTreeRTL() {
			System.Text.StringBuilder sbTreeRTL=new System.Text.StringBuilder("");
			sbTreeRTL.Append("<script>");
			sbTreeRTL.Append(System.Environment.NewLine);
			sbTreeRTL.Append("\t <!--");
			sbTreeRTL.Append(System.Environment.NewLine);

			sbTreeRTL.Append("function InitializeRTL()");
			sbTreeRTL.Append(System.Environment.NewLine);
			sbTreeRTL.Append("\t {");
			sbTreeRTL.Append(System.Environment.NewLine);
			sbTreeRTL.Append("\t tree.enableRTL(true);");
			sbTreeRTL.Append(System.Environment.NewLine);
			sbTreeRTL.Append("\t }");
			sbTreeRTL.Append(System.Environment.NewLine);

			sbTreeRTL.Append("window.onload = InitializeRTL;");
			sbTreeRTL.Append(System.Environment.NewLine);
			sbTreeRTL.Append("// -->");
			sbTreeRTL.Append(System.Environment.NewLine);
			sbTreeRTL.Append("</script>");

			return sbTreeRTL.ToString();
		}
		
		/// <summary>
		/// Each localized text passes through HandleJavascriptReservedChars before it is placed
		/// inside a single-quoted JavaScript literal, so the client scripts get these messages as
		/// global variables.
		/// </summary>
		private string ClientSideResourceStrings() {
			string sShowPreview=String.Empty;
			
			System.Text.StringBuilder sbResourceStrings=new System.Text.StringBuilder("");
			sbResourceStrings.Append("<script>");
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.Append("\t <!--");
			sbResourceStrings.Append(System.Environment.NewLine);

			sbResourceStrings.AppendFormat("var sDeleteConfMsg='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("ConfirmDeleteFolder")));
			sbResourceStrings.Append(System.Environment.NewLine);

			// Only an explicit "false", in any letter case, hides the preview; a missing value
			// gives true. The value is emitted unquoted, so the client sees a boolean.
			if(Session["show_preview_message"]!=null && Session["show_preview_message"].ToString().ToLower()=="false") { 
				sShowPreview="false";
			}
			else {
				sShowPreview="true";
			}
			sbResourceStrings.AppendFormat("var bPreviewWindowVisible = {0};", sShowPreview);
			sbResourceStrings.AppendFormat("var sSelectFolderToRename = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("SelectAFolderToRename")));
			sbResourceStrings.Append(System.Environment.NewLine);			
			sbResourceStrings.AppendFormat("var sDeleteSubsFirst = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("NonDeleteChildFolder")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sAddBtnText = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("AddButton")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sChangeBtnText = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("BtnTextChange")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sCancelBtnText = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("BtnTextCancel")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sEnterFolderName = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblEnterFolderName")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sNewFolderName = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("NewFolderName")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sInboxName = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("InboxFolderName")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sDraftsName = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("DraftFolderName")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sSentName = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("SentFolderName")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sDeletedName = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("DeletedFolderName")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sReservedNameAlert = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("ReservedFolderName")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.AppendFormat("var sErrLoadingFolder = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("ErrLoadingFolder")));
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.Append("// -->");
			sbResourceStrings.Append(System.Environment.NewLine);
			sbResourceStrings.Append("</script>");

			return sbResourceStrings.ToString();
		}
		
		/// <summary>
		/// The security token is written into the generated script at render time, so every action
		/// posted from this page carries it; the ToString call expects the session to hold
		/// "SecToken".
		/// </summary>
		private string ClientSideCallActionPage() {
			string sSecToken=Session["SecToken"].ToString();

			System.Text.StringBuilder sbCallActionPage=new System.Text.StringBuilder("");
			sbCallActionPage.Append("<script>");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t <!--");
			sbCallActionPage.Append(System.Environment.NewLine);

			sbCallActionPage.Append("function CallActionPage(sAction,sNewText,sID)");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("{");
			sbCallActionPage.Append(System.Environment.NewLine);
			// Timestamp plus a random number sent as nocache, so repeated identical requests each
			// get a distinct body.
			sbCallActionPage.Append("\tvar sUniqueValue = new Date().getTime() + Math.floor(Math.random()*10001);");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\tswitch (sAction)");
			sbCallActionPage.Append(System.Environment.NewLine);			
			sbCallActionPage.Append("\t{");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\tcase \"rename\":");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tnew Ajax.Request(\"FolderAction.aspx\", {");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tmethod: \"post\",");
			sbCallActionPage.Append(System.Environment.NewLine);
			// Folder names are URI-encoded before they are joined into the form body;
			// RenameNodesInTree handles the response.
			sbCallActionPage.Append("\t\t\tparameters: \"action=rename&sectoken=" + sSecToken 
											+ "&newname=\" + encodeURIComponent(sNewText).split('+').join('%2B') + \"&folder=\" + encodeURIComponent(sID).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tonSuccess: RenameNodesInTree");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\t});");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tbreak;");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\tcase \"delete\":");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tnew Ajax.Request(\"FolderAction.aspx\", {");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tmethod: \"post\",");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tparameters: \"action=delete&sectoken=" + sSecToken 
												 + "&folder=\" + encodeURIComponent(sID).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tonSuccess: RemoveNodesFromTree");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\t});\t");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tbreak;");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\tcase \"setwidthcookie\":");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tnew Ajax.Request(\"FolderAction.aspx\", {");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tmethod: \"post\",");
			sbCallActionPage.Append(System.Environment.NewLine);
			// The width value in sNewText is appended to the body as it stands.
			sbCallActionPage.Append("\t\t\tparameters: \"action=setwidthcookie&sectoken=" + sSecToken 
												+ "&SizeWidth=\" + sNewText + \"&nocache=\" + sUniqueValue,");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tonSuccess: DoNothing");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\t});\t");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tbreak;");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\tcase \"addnew\":");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tnew Ajax.Request(\"FolderAction.aspx\", {");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tmethod: \"post\",");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tparameters: \"action=addnew&sectoken=" + sSecToken 
												+ "&newname=\" + encodeURIComponent(sNewText).split('+').join('%2B') + \"&folder=\" + encodeURIComponent(sID).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tonSuccess: AddNodeInTree");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\t});");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tbreak;");
			sbCallActionPage.Append(System.Environment.NewLine);
			// This case and getmessagecounts go to MsgListAction.aspx; all the other actions go to
			// FolderAction.aspx.
			sbCallActionPage.Append("\tcase \"newmessagesavailable\":");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tmethod: \"post\",");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tparameters: \"action=newmessagesavailable&sectoken=" + sSecToken + "&nocache=\" + sUniqueValue,");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tonSuccess: UpdateUnreadCounts");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\t});\t");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tbreak;");
			sbCallActionPage.Append(System.Environment.NewLine);
			// Refreshes the usage indicator after actions that change stored size, with
			// UpdateIndicator handling the reply.
			sbCallActionPage.Append("\tcase \"updatediskspaceindicator\":");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tnew Ajax.Request(\"FolderAction.aspx\", {");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tmethod: \"post\",");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tparameters: \"action=updatediskspaceindicator&sectoken=" + sSecToken + "&nocache=\" + sUniqueValue,");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tonSuccess: UpdateIndicator");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\t});\t");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tbreak;");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\tcase \"getmessagecounts\":");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tmethod: \"post\",");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tparameters: \"action=getmessagecounts&sectoken=" + sSecToken + "&folder=\" + encodeURIComponent(sID).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\tonSuccess: GetFolderUnreadCount");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\t\t});\t");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\tbreak;");
		
			sbCallActionPage.Append(System.Environment.NewLine);
			// Any unknown action name only shows an alert and sends no request.
			sbCallActionPage.Append("\tdefault:");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t\talert('Invalid Action Type: ' + sAction);");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("\t}");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("}");
			sbCallActionPage.Append(System.Environment.NewLine);			
			sbCallActionPage.Append("// -->");
			sbCallActionPage.Append(System.Environment.NewLine);
			sbCallActionPage.Append("</script>");

			return sbCallActionPage.ToString();
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so any designer setup would be done before
		/// the base class raises Init.
		/// </summary>
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {

		}
		#endregion
	}
}
