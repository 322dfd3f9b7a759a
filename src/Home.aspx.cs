/*
 * Renders the home page for the session's user: a localized welcome text, a grid of the user's
 * mailboxes with size and message counts, a total space figure, and links to compose, contacts,
 * rules and preferences. Page_Load transfers requests with no session user to Login.aspx.
 * Otherwise it disables caching, fills the texts, registers client script and binds the grid only
 * on the first, non-postback request. ReturnFoldersAsDataSet turns the MailboxCollection into
 * display rows, decoding modified-Base64 names and mapping special folders to localized names.
 * ComposeClick uses Session["compose_in"] to choose whether compose opens in a popup or in place.
 */
namespace Priveren.Web.Client
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Web;
    using System.Text;
    using System.Web.Caching;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using ComponentArt.Web.UI;
    using NetSpell.SpellChecker;
    using Priveren.Web.Mail;
    using Priveren.Web.Common;
    using Priveren.Web.Resources;
    using IMailAPI_NET;
    using System.Web.SessionState;

	[ 
	Localize(Mode = LocalizeAttribute.LocalizeMode.ExpressionMap,
	 ResourceBaseName="Priveren.Web.Resources.Strings")]
 	public class Home : System.Web.UI.Page,IRequiresSessionState
	{
        #region aspx Layout

        protected Label lblHeader;
        protected Label lblFolderSizeHeader;
        protected ComponentArt.Web.UI.ClientTemplate LoadingFeedbackTemplate;
        protected ComponentArt.Web.UI.ClientTemplate SliderTemplate_Client;
        protected ComponentArt.Web.UI.Grid grdFolders;
        protected Label lblTotalFolderSize;
        protected LinkButton lnkComposeEmail;
        protected Label lblTextUnderCompose;
        protected HyperLink hypManageContacts;
        protected Label lblTextUnderManageContacts;
        protected HyperLink hypManageRules;
        protected Label lblTextUnderManageRules;
        protected HyperLink hypConfigurePrefs;
        protected Label lblTextUnderConfigurePreferences;
        protected HtmlForm Form1;

        #endregion

		#region Page Load

		protected void Page_Load(object sender, System.EventArgs e)
		{

            //in case someone trys to go directly to this page, if not send back to Login
            if( Session["User"] != null )
			{
				Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
				Response.AddHeader("Pragma", "no-cache");
				Response.Expires = -1;
				
				UserData  udUser = (UserData)Session["User"];

				// Localized texts and client script are rebuilt on every request, postbacks
				// included, while the grid is loaded only on the first one.
				AddTextToPage();
				AddJavascriptToPage();


                //clear any existing client catch information
                Session["SequenceNumber"]=0;	//client sequence counter

                //we need to hit the email source get the folders
                if (!Page.IsPostBack)
				    LoadFoldersGrid(udUser);

                BrandSettings.BrandPage(this);

			}
			else
			{
                //send back to log in
				Server.Transfer("Login.aspx" );
			}
		}
		#endregion

		#region Private Methods

		private void LoadFoldersGrid(UserData udUser)
		{
            DataSet dsFolders = ReturnFoldersAsDataSet(udUser);
            grdFolders.DataSource = dsFolders;

            grdFolders.DataBind();
		}

        private DataSet ReturnFoldersAsDataSet(UserData udUser)
        {
            DataSet dsFolders = new DataSet();
            DataTable dtData = new DataTable();
            dsFolders.Tables.Add(dtData);
            // Rows are filled by column index below, so this order (name, size text, unread,
            // total) must stay in step with drFolder[0] to drFolder[3].
            dsFolders.Tables[0].Columns.Add("Mailbox",System.Type.GetType("System.String") );
            dsFolders.Tables[0].Columns.Add("Size",System.Type.GetType("System.String") );
            dsFolders.Tables[0].Columns.Add("UnreadCount",System.Type.GetType("System.Int32") );
            dsFolders.Tables[0].Columns.Add("TotalMessages",System.Type.GetType("System.Int32") );

			// "Inbox" replaces the store's "main" mailbox name, and ".mbx" is stripped from
			// rebuilt child paths.
			const string DEFAULT_MAILBOX = "Inbox";
			const string SPEC_FOLDER_INBOX = ".mbx";
            string sPath = string.Empty;
			string sParent = string.Empty;
            string[] arrPath;
			decimal dSize = 0;
			string defaultUnits = string.Empty;
			string defaultDisplayAmt = string.Empty;


			//get all the SMTP mail boxes for a user
			MailboxCollection mbxFolders = new MailboxCollection( udUser.Name, udUser.Domain );

			// dSize first holds the total over all mailboxes for the summary label, and is reused
			// below for each mailbox's own size.
			dSize = mbxFolders.TotalSize();
			defaultUnits = Utility.GetCorrectDisplayUnits(dSize);
			// The amount and the unit come from separate calls on the same size; the second
			// argument to GetCorrectDisplayAmt is 1 here and below.
			defaultDisplayAmt = Utility.GetCorrectDisplayAmt(dSize, 1);
			// GetCorrectDisplayUnits returns a resource key, which is then looked up to get the
			// localized unit label.
			defaultUnits = ResourceText.GetString(defaultUnits);

			lblTotalFolderSize.Text = ResourceText.GetString("TotalSpaceUsed") + " " + defaultDisplayAmt + " " + defaultUnits;

			for(int i = 0; i  < mbxFolders.Count; i++)
			{
				Mailbox mbxTemp = (Mailbox)mbxFolders[i];

				// Names arrive in modified Base64 and are decoded first. "main" in any letter case
				// becomes Inbox, and GetSpecialFolderName then substitutes a localized name for
				// known folders.
				string sName = Utility.DecodeModBase64Text(mbxTemp.Name);

				//check if its the Main mbx
				if( sName.ToLower() == "main")
					sName = DEFAULT_MAILBOX; //"Inbox";

                //try get the display name
                sName = Priveren.Web.Resources.ResourceText.GetSpecialFolderName(sName);


				// A backslash in RelativePath marks a nested folder, and the displayed name then
				// becomes the whole decoded path instead of the leaf name.
				if(mbxTemp.RelativePath.IndexOf("\\") != -1)
				{
					//build the folder structure
					sPath = mbxTemp.RelativePath;

					// Ok. if the character '\' is found we are dealing with a child folder.
					try
					{
                        // Only the top segment goes through GetSpecialFolderName; deeper segments
                        // are only decoded. An encoded "Work\Reports" thus shows as "Work\Reports"
                        // once each part is decoded, minus any ".mbx".
                        arrPath = sPath.Split('\\');
						sParent = Utility.DecodeModBase64Text(arrPath[0]);
						sParent = ResourceText.GetSpecialFolderName(sParent);
						sPath = sParent;
					
						for(int j = 1; j < arrPath.Length; j++)
						{
							sParent = Utility.DecodeModBase64Text(arrPath[j]);
							sPath = sPath + "\\" + sParent;
						}
                        sName = sPath.Replace(SPEC_FOLDER_INBOX, "");
					}
					catch
					{
						// If decoding any segment throws, the raw, still-encoded relative path is
						// shown, with ".mbx" removed.
						sName = mbxTemp.RelativePath.Replace(SPEC_FOLDER_INBOX, "");
					}
				}

                dSize = mbxTemp.Size;

				defaultUnits = Utility.GetCorrectDisplayUnits(dSize);
				defaultDisplayAmt = Utility.GetCorrectDisplayAmt(dSize, 1);
				defaultUnits = ResourceText.GetString(defaultUnits);
				// Single-character unit labels are padded with an HTML non-breaking space, so the
				// size cell carries markup rather than plain text.
				if( defaultUnits.Length == 1 )
					defaultUnits += "&nbsp;";

				string sDisplayWithFolderSize = defaultDisplayAmt + " " + defaultUnits;

                DataRow drFolder = dsFolders.Tables[0].NewRow();
                drFolder[0] = sName;
                drFolder[1] = sDisplayWithFolderSize;
                drFolder[2] = mbxTemp.UnreadCount;
                drFolder[3] = mbxTemp.MessageCount;
                dsFolders.Tables[0].Rows.Add(drFolder);
			}

            return dsFolders;
        }

		private void AddJavascriptToPage()
		{
            //Add client side attributes to the controls
            lnkComposeEmail.Attributes.Add("onclick","return OnComposeClick()");
            // The three navigation links also select a node in the sibling folderlist frame. That
            // node is named by the localized lnkOptions or Rules string, or by the literal
            // "contacts".
            hypConfigurePrefs.Attributes.Add("onclick", "parent.frames['folderlist'].SelectNode('" + ResourceText.GetString("lnkOptions") + "');");
            hypManageRules.Attributes.Add("onclick", "parent.frames['folderlist'].SelectNode('" + ResourceText.GetString("Rules") + "');");
            hypManageContacts.Attributes.Add("onclick", "parent.frames['folderlist'].SelectNode('contacts');");

            //We will need localized text for the Loading screen and the slider
            StringBuilder sbClientLocalizedText = new StringBuilder(); 

            //Send some text to the client for the loading indicator and the slider
            //We won't want to localize these onserver as they are client side display items
            sbClientLocalizedText.AppendFormat("var sOKBtnText = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("BtnTextOK")));
            sbClientLocalizedText.Append(Environment.NewLine);
            sbClientLocalizedText.AppendFormat("var sCancelBtnText = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("BtnTextCancel")));
            sbClientLocalizedText.Append(Environment.NewLine);

            // Each string passes through HandleJavascriptReservedChars before it is placed inside
            // a single-quoted JavaScript literal.
            sbClientLocalizedText.AppendFormat("var sPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblPage")));
            sbClientLocalizedText.Append(Environment.NewLine);

            sbClientLocalizedText.AppendFormat("var sMessage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblMessage")));
            sbClientLocalizedText.Append(Environment.NewLine);

            sbClientLocalizedText.AppendFormat("var sOf='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblOf")));
            sbClientLocalizedText.Append(Environment.NewLine);

            sbClientLocalizedText.AppendFormat("var sItems='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblItems")));
            sbClientLocalizedText.Append(Environment.NewLine);

            // The compose function is appended to the same block, so one registration under the
            // key ComposeClickScript emits both the strings and OnComposeClick. The final true
            // argument makes ASP.NET wrap the block in script tags.
            sbClientLocalizedText.Append(ComposeClick());




            //Register the script block with the page
            ClientScript.RegisterClientScriptBlock(this.GetType(),"ComposeClickScript",sbClientLocalizedText.ToString(),true);
		}

		private void AddTextToPage()
		{
            string welcomeBanner = AppSettings.GetSetting("WelcomeBanner");

            // Only an empty setting triggers the fallback; any configured banner text is used as
            // it is.
            if (welcomeBanner == "")
            {
                welcomeBanner = ResourceText.GetString("WelcomeMessage");
            }

            lblHeader.Text = welcomeBanner;

			lblFolderSizeHeader.Text = ResourceText.GetString("lblFolderSizeHeader");

			grdFolders.Levels[0].Columns[0].HeadingText = ResourceText.GetString("FoldersGridCol0Hdr");
			grdFolders.Levels[0].Columns[1].HeadingText = ResourceText.GetString("FoldersGridCol1Hdr");
			grdFolders.Levels[0].Columns[2].HeadingText = ResourceText.GetString("FoldersGridCol2Hdr");
			grdFolders.Levels[0].Columns[3].HeadingText = ResourceText.GetString("FoldersGridCol3Hdr");

			lnkComposeEmail.Text = ResourceText.GetString("lnkComposeEmail");
			lnkComposeEmail.ToolTip = ResourceText.GetString("ttCompse");

			// These Text values carry raw list markup, so the localized strings end up inside
			// HTML.
			lblTextUnderCompose.Text = "<ul><li>" + ResourceText.GetString("lblTextUnderCompose1") + "</li>" + "<li>" + ResourceText.GetString("lblTextUnderCompose2") + "</li></ul>";
			lblTextUnderManageContacts.Text = "<ul><li>" + ResourceText.GetString("lblTextUnderManageContacts1") + "</li>" + "<li>" + ResourceText.GetString("lblTextUnderManageContacts2") + "</li></ul>";
			lblTextUnderManageRules.Text = "<ul><li>" + ResourceText.GetString("lblTextUnderManageRules1") + "</li>" + "<li>" + ResourceText.GetString("lblTextUnderManageRules2") + "</li></ul>";
			lblTextUnderConfigurePreferences.Text = "<ul><li>" + ResourceText.GetString("lblTextUnderConfigurePreferences1") + "</li>" + "<li>" + ResourceText.GetString("lblTextUnderConfigurePreferences2") + "</li><li>" + ResourceText.GetString("lblTextUnderConfigurePreferences3") + "</li></ul>";

			hypConfigurePrefs.Text = ResourceText.GetString("hypConfigurePrefs");
			hypManageRules.Text = ResourceText.GetString("hypManageRules");
			hypManageContacts.Text = ResourceText.GetString("hypManageContacts");

		}

		private string ComposeClick() 
		{	
			
			StringBuilder codestring = new StringBuilder("");

			codestring.Append("function OnComposeClick ()");
			codestring.Append(System.Environment.NewLine);
			codestring.Append("{");

			// Only a compose_in value of "0", compared case-insensitively, opens a new window; a
			// missing or any other value navigates the current frame.
			if (Session["compose_in"] != null && Session["compose_in"].ToString().ToLower() == "0")
			{
                // The window name is "win" plus a number from 0 to 10000, so repeated clicks
                // usually open separate windows instead of reusing one.
                codestring.Append("var randomname='win' + Math.floor(Math.random()*10001);");
                codestring.Append(System.Environment.NewLine);

                codestring.Append("window.open('composemessage.aspx?prior=home', randomname, 'width=650,height=600,toolbar=no,location=no,directories=no,status=no,menubar=no,scrollbars=yes,copyhistory=yes,resizable=yes');");
			}
			else
			{
				codestring.Append("location.href = \"composemessage.aspx?prior=home\";");
				codestring.Append(System.Environment.NewLine);
			}

			codestring.Append(System.Environment.NewLine);
			// lnkComposeEmail's onclick returns this value, so false cancels the LinkButton's
			// postback.
			codestring.Append("return false;");		
			codestring.Append(System.Environment.NewLine);
			codestring.Append("}");	
			codestring.Append(System.Environment.NewLine);		

			return codestring.ToString();	

		}

		#endregion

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
        /// Typed accessors over the current context; each cast throws InvalidCastException if the
        /// runtime object is of another type.
        /// </summary>
        protected DefaultProfile Profile
        {
            get
            {
                return (DefaultProfile)this.Context.Profile;
            }
        }
        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }
    }
}
