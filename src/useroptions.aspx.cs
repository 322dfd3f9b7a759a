/*
 * Shows and saves a signed-in user's mail preferences: general, password, compose, forward and
 * reply, delete, auto-responder, signature and vacation settings. Page_Load runs on every request
 * to set localized text and client-side handlers. On the first load it also fills the drop-downs
 * and copies values from the session "User" object into the controls. lnkSave_Click copies the
 * controls back onto that object and saves the preferences and then the account. ApplyChanges then
 * copies the saved preferences into session keys and emits script that reloads the parent frame.
 * Generated client script checks the form before posting, and when the auto-responder folder
 * changes it posts the current auto-responder fields to UserOptionsAction.aspx.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using Priveren.Web.Resources;
using Priveren.Web.Mail;
using Priveren.Web.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Web.UI.HtmlControls;
using Microsoft.Win32;
using NetSpell.SpellChecker.Dictionary;

namespace Priveren.Web.Client
{
	[Localize(ResourceBaseName="Priveren.Web.Resources.Strings", Mode=LocalizeAttribute.LocalizeMode.Explicit)]
	public class UserOptions : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		[Localize]
		protected Label lblUserSaveOutgoingText;
		protected RegularExpressionValidator PwdRegExp;
		protected Literal litJavascript;
		/// <summary>
		/// Hidden inputs posted with the form; the save link's onclick runs PopHiddenFields before
		/// validation, so these are posted back with the rest of the form.
		/// </summary>
		protected HtmlInputHidden hdnAutoRespondForwardTo;
		protected HtmlInputHidden hdnAutoResponderMessage;
		/// <summary>
		/// Holds the folder whose auto-responder values are currently shown; ARChanged sends it as
		/// OldFolder and then overwrites it with the newly selected folder.
		/// </summary>
		protected HtmlInputHidden hdnAutoRespondFolder;
		/// <summary>
		/// Lower-case "true" or "false" from load time, compared by ValidateData to detect a change
		/// in the preview checkbox.
		/// </summary>
		protected HtmlInputHidden hdnOrigPreviewExists;
		/// <summary>
		/// Carries EnableUsageBar as bool.ToString() text ("True"/"False"); SaveXMLUserOptions
		/// parses it with Convert.ToBoolean, so it must stay a parsable boolean string.
		/// </summary>
		protected HtmlInputHidden hdnEnableUsageBar;
		protected Label lblUserOptsHeader;
		protected ImageLinkButton lnkSave;
		protected Label lblUserOptsGeneral;
		protected Label lblFullName;
		protected TextBox txtFullName;
		protected Label lblEmailAddr;
		protected TextBox txtEmailAddr;
		protected RegularExpressionValidator revEmailAddress;
		protected Label lblUserOptsAddToForwardTo;
		protected TextBox txtForwardAddress;
		protected CheckBox ckShowMessagePreview;
		protected Label lblUserOptsChangePwdText;
		protected Label lblPwdMsg;
		protected Label lblUserOptsNewPwdText;
		protected TextBox txtNewPwd;
		protected CustomValidator PasswordCustVal;
		protected CustomValidator RetypePwdCustVal;
		protected Label lblUserOptsRetypePwdText;
		protected TextBox txtPwdRetype;
		protected Label lblUserOptsComposingText;
		protected Label lblUserDefaultMsgEncoding;
		protected DropDownList drpMessageCharset;
		protected Label lblMessageStyle;
		protected DropDownList drpMessageStyle;
		protected Label lblUserOptsOpenComposeIn;
		protected DropDownList drpComposeIn;
		protected CheckBox ckSaveCopyToSent;
		protected CheckBox chkSaveRecip;
		protected CheckBox chkEnableAutoSuggest;
		protected Label lblUserOptsForwardingText;
		protected CheckBox ckFwdIncludeOriginal;
		protected CheckBox ckIncludeAttachments;
		protected Label lblUserOptsReplyingText;
		protected CheckBox ckReplyIncludeOriginal;
		protected Label lblUserDeleteOptionsText;
		protected RadioButton rdoMoveToDeleted;
		protected RadioButton rdoPurgeMessage;
		protected CheckBox ckConfirmBeforeDelete;
		protected Label lblUserAutoResponderText;
		protected Label lblUserFolderText;
		protected DropDownList drpAutoRespondFolder;
		protected CheckBox ckAutoRespondEnable;
		protected Label lblUserAfterRespondingText;
		protected HtmlInputText txtAutoRespondForwardTo;
		protected Label lblUserMessageText;
		protected HtmlTextArea txtAutoResponderMessage;
		protected Label lblUserSignatureText;
		protected HtmlTextArea txtSignature;
		protected Label lblUserVacationMsgText;
		protected CheckBox ckVacationMessageEnable;
		protected HtmlTextArea txtVacationMessage;
		protected HtmlForm Form1;

		/// <summary>
		/// Runs on every request, postbacks included, so each caption is reassigned from the
		/// resource strings; each key equals the control's id.
		/// </summary>
		private void SetControlText()
		{
			ckConfirmBeforeDelete.Text				= ResourceText.GetString("ckConfirmBeforeDelete");
			ckFwdIncludeOriginal.Text				= ResourceText.GetString("ckFwdIncludeOriginal");
			ckIncludeAttachments.Text				= ResourceText.GetString("ckIncludeAttachments");
			ckReplyIncludeOriginal.Text				= ResourceText.GetString("ckReplyIncludeOriginal");
			ckSaveCopyToSent.Text					= ResourceText.GetString("ckSaveCopyToSent");
			chkSaveRecip.Text						= ResourceText.GetString("chkSaveRecip");
			chkEnableAutoSuggest.Text				= ResourceText.GetString("chkEnableAutoSuggest");
			ckShowMessagePreview.Text				= ResourceText.GetString("ckShowMessagePreview");
			rdoMoveToDeleted.Text					= ResourceText.GetString("rdoMoveToDeleted");
			rdoPurgeMessage.Text					= ResourceText.GetString("rdoPurgeMessage");
			ckAutoRespondEnable.Text				= ResourceText.GetString("ckAutoRespondEnable");
			lblUserOptsHeader.Text					= ResourceText.GetString("lblUserOptsHeader");
			lblUserOptsGeneral.Text					= ResourceText.GetString("lblUserOptsGeneral");
			lblUserOptsOpenComposeIn.Text			= ResourceText.GetString("lblUserOptsOpenComposeIn");
			lblUserOptsAddToForwardTo.Text			= ResourceText.GetString("lblUserOptsAddToForwardTo");
			lblUserOptsChangePwdText.Text			= ResourceText.GetString("lblUserOptsChangePwdText");
			lblUserOptsNewPwdText.Text				= ResourceText.GetString("lblUserOptsNewPwdText");
			lblUserOptsRetypePwdText.Text			= ResourceText.GetString("lblUserOptsRetypePwdText");
			lblUserOptsForwardingText.Text			= ResourceText.GetString("lblUserOptsForwardingText");
			lblUserOptsReplyingText.Text			= ResourceText.GetString("lblUserOptsReplyingText");
			lblUserDeleteOptionsText.Text			= ResourceText.GetString("lblUserDeleteOptionsText");
			lblUserAutoResponderText.Text			= ResourceText.GetString("lblUserAutoResponderText");
			lblUserFolderText.Text					= ResourceText.GetString("lblUserFolderText");
			lblUserAfterRespondingText.Text			= ResourceText.GetString("lblUserAfterRespondingText");
			lblUserSignatureText.Text				= ResourceText.GetString("lblUserSignatureText");
			lblUserVacationMsgText.Text				= ResourceText.GetString("lblUserVacationMsgText");
			lblUserMessageText.Text					= ResourceText.GetString("lblUserMessageText");
			lblUserOptsComposingText.Text			= ResourceText.GetString("lblUserOptsComposingText");
			lblFullName.Text						= ResourceText.GetString("lblFullName");
			lblEmailAddr.Text						= ResourceText.GetString("lblEmailAddr");
			lblUserDefaultMsgEncoding.Text			= ResourceText.GetString("lblUserDefaultMsgEncoding");
			lblMessageStyle.Text					= ResourceText.GetString("lblMessageStyle");
		}
		
		protected void Page_Load(object sender, System.EventArgs e)

		{
			// These three cache settings make the browser fetch the page again instead of showing
			// settings from before the last save.
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Response.AddHeader("Pragma", "no-cache");
			Response.Expires = -1;

			// Server.Transfer ends this page's execution, so the cast below only runs when a user
			// object is in session.
			if(Session["User"] == null)
			{
				Server.Transfer("Login.aspx");
			}
			// GET THE CURRENT USER

			IMailAPI_NET.UserData udUser = (IMailAPI_NET.UserData)Session["User"];
	
			// Both calls sit before the IsPostBack test so captions and client handlers are
			// present on postback renders as well.
			SetControlText();
			AddJavascriptToPage();

			// On postback the controls keep their posted or view-state values, which lnkSave_Click
			// then reads, so defaults are filled only on the first load.
			if(!Page.IsPostBack)
			{
				// DETERMINE IF THIS IS A SUBMITTED POST

				// OTHERWISE POPULATE THE PAGE OBJECTS WITH DEFAULTS

				// Disable Editing of Fullname
				bool raAutoCreate = false;

				//Determine if Auto create user flag is turned on - disables fullname
				RegistryKey rk = null;
				try{
				// Opens a registry key named after the user's domain for reading; a missing key
				// leaves raAutoCreate false.
				rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Priveren\\IMail\\Domains\\" + udUser.Domain);
					if(rk != null)
					{
						Object oRa = rk.GetValue("Flags");
						if(oRa != null)
						{
							// The cast requires Flags to be stored as a DWORD, which GetValue
							// returns as an int.
							int iRa = (int)oRa;
							// Tests bit value 16, e.g. Flags 48 gives 48 & 16 = 16, so true; Flags
							// 8 gives 0, so false.
							raAutoCreate = (iRa & 16) == 16;
						}
					}
				}
				finally
				{
					// Runs even when the cast above throws, so the key is always closed.
					if(rk != null) rk.Close();
				}

				if(raAutoCreate)
				{
					lblFullName.Enabled = false;
					txtFullName.Enabled = false;
				}

				// Disable Change Password
				if(udUser.DisablePasswordChange || raAutoCreate)
				{
					// Either condition disables both password boxes and their labels and shows the
					// not-allowed message; otherwise only the length hint is shown.
					lblPwdMsg.Text = ResourceText.GetString("PwdChangesNotAllowed");
					txtNewPwd.Enabled = false;
					txtPwdRetype.Enabled = false;
					lblUserOptsNewPwdText.Enabled = false;
					lblUserOptsRetypePwdText.Enabled = false;
				}

				else
				{
					lblPwdMsg.Text = ResourceText.GetString("PwdLengthMessage");
				}

				// Populate the Message Character Set Drop Down list
				drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("UTF8Extended"), "UTF-8"));
				// Values are charset names stored in MessageCharSet; SetFormValues matches them
				// case-insensitively, so "utf-8" selects the first item. The list must be filled
				// before SetFormValues runs, because it selects among existing items.
				drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("EnglishExtended"), "US-ASCII"));
				drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("WestEuropeExtended"), "ISO-8859-15"));
				drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("ChineseTraditionalExtended"), "BIG5"));
				drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("ChineseSimplifiedExtended"), "GB2312"));
				drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("JapaneseExtended"), "ISO-2022-JP"));

				// Populate the Message Style Drop Down list
				drpMessageStyle.Items.Add(new ListItem("HTML", "0"));  //0
				// Values must stay integer strings: SetFormValues compares them with
				// ComposeStyle.ToString() and SaveXMLUserOptions parses them with Convert.ToInt32.
				drpMessageStyle.Items.Add(new ListItem("Plain Text", "1")); //1
				
				// Populate the IMail Folder list drop-downs
				PopulateFolderDropdowns(udUser);

				if (udUser != null)
				{
					// PULL TEXT FROM RESOURCE FILE
					lblUserOptsAddToForwardTo.Text	= ResourceText.GetString("lblUserOptsAddToForwardTo");
					lnkSave.Text					= ResourceText.GetString("lnkSaveOptions");
					lnkSave.ToolTip	= ResourceText.GetString("lnkSaveOptionsTT");
					// Indexes items declared in the page markup, so the drop-down needs at least
					// two items.
					drpComposeIn.Items[0].Text		= ResourceText.GetString("ComposeInSameWindow");
					drpComposeIn.Items[1].Text		= ResourceText.GetString("ComposeInNewWindow");
					ckVacationMessageEnable.Text	= ResourceText.GetString("VacationMessageEnable");
					lblFullName.Text				= ResourceText.GetString("lblFullName");
					lblEmailAddr.Text				= ResourceText.GetString("lblEmailAddr");
					revEmailAddress.ErrorMessage	= ResourceText.GetString("invalidEmailAddress");

					

					// POPULATE THE PAGE OBJECTS WITH DEFAULTS
					SetFormValues(udUser);


					// This is the item PopulateFolderDropdowns selected, INBOX when present; a
					// DropDownList otherwise reports its first item. A value of "MAIN" in any case
					// is mapped to "INBOX", exactly as lnkSave_Click does, so load and save
					// address the same folder, e.g. "Main" becomes "INBOX".
					string strSelectedFolder = drpAutoRespondFolder.SelectedValue;

					// Fix for CQ00219501
					if (strSelectedFolder.ToUpper().Equals("MAIN"))
						strSelectedFolder = "INBOX";

					// The checkbox shows whether the chosen folder has an auto-responder, and the
					// two fields below are disabled when it does not.
					ckAutoRespondEnable.Checked		= 
						udUser.IsInfoMgr(strSelectedFolder);

					txtAutoRespondForwardTo.Disabled= !ckAutoRespondEnable.Checked;
					txtAutoResponderMessage.Disabled= !ckAutoRespondEnable.Checked;

					txtAutoRespondForwardTo.Value	= 
						udUser.GetInfoMgrForward(strSelectedFolder);

					txtAutoResponderMessage.Value	= 
						udUser.GetInfoMgr(strSelectedFolder);


					// Stores the mapped name, so a later ARChanged reports "INBOX" rather than
					// "MAIN" as the old folder.
					hdnAutoRespondFolder.Value		= strSelectedFolder;
					txtSignature.Value				= udUser.Signature;
				}
			}
			// Applied last on every request, after all text and values are set.
			BrandSettings.BrandPage(this);
		}

		override protected void OnInit(EventArgs e)

		{
			InitializeComponent();
			base.OnInit(e);

		}

		private void InitializeComponent() {
		}

		private void AddJavascriptToPage()
		{
			// Handlers are attached as attribute strings and run only in the browser.
			ckAutoRespondEnable.Attributes.Add("onclick", "AutoResponderClick()");
			ckVacationMessageEnable.Attributes.Add("onclick", "VacationMessageClick()");
	
			// The save link first fills the hidden fields; a false return from ValidateData stops
			// the postback.
			lnkSave.Attributes.Add("onclick", "PopHiddenFields();return ValidateData();");
			drpAutoRespondFolder.Attributes.Add("onclick", "PopHiddenFields();return ValidateData();");
			// On a folder change ARChanged posts the fields of the previously shown folder before
			// they are replaced.
			drpAutoRespondFolder.Attributes.Add("onchange", "ARChanged();");

			string jScript = ValidateDataScript();
			// Startup scripts are registered by key, so each block is emitted once per request and
			// after the form elements it reads.
			Page.RegisterStartupScript("ValidateDataJScript", jScript);
			jScript = ClientSideAutoRespondFolderChanged();
			Page.RegisterStartupScript("ClientSideAutoRespondFolderChanged", jScript);
		}

		/// <summary>
		/// With a filled new password and an empty retype box the error is "fill out both".
		/// Otherwise, when the new password box is non-blank, an untrimmed length under 3 fails,
		/// and so do trimmed values that differ; e.g. "abc" and "abc " match. A blank new password
		/// is valid.
		/// </summary>
		public void InvalidPasswordCheck(Object sender, ServerValidateEventArgs args)
		{
			if(args.Value.Trim() != "" && txtPwdRetype.Text.Trim() == "")
			{
				args.IsValid = false;
				PasswordCustVal.ErrorMessage = ResourceText.GetString("PwdFillOutBoth");
			}
			
			else if(txtNewPwd.Text.Trim() != "")
			{
				if(args.Value.Length < 3)
				{
					args.IsValid = false;
					PasswordCustVal.ErrorMessage = ResourceText.GetString("PwdThreeChars");
				}
				
				else if(args.Value.Trim() != txtPwdRetype.Text.Trim())
				{
					args.IsValid = false;
					PasswordCustVal.ErrorMessage = ResourceText.GetString("PwdMustMatch");
				}

				else
				{
					args.IsValid = true;
				}
			}
			
			else
			{
				args.IsValid = true;
			}
		}

		/// <summary>
		/// Rejects only a filled retype box with a blank new password; it never sets IsValid to
		/// true, so every other case keeps the default of valid.
		/// </summary>
		public void InvalidPasswordRetypeCheck(Object sender, ServerValidateEventArgs args)
		{
			if(txtNewPwd.Text.Trim() == "" && args.Value.Trim() != "")
			{
				args.IsValid = false;
				RetypePwdCustVal.ErrorMessage = ResourceText.GetString("PwdFillOutBoth");
			}
		}

		// Retrieve the IMail folders for the user
		private void PopulateFolderDropdowns(IMailAPI_NET.UserData udUser)
		{
			// The mail source is created once through MailSourceHelper and cached in session under
			// "mailSource", so later loads reuse it.
			IMailSource mailSource = (IMailSource)Session["mailSource"];
			if (mailSource == null)
			{
				mailSource = MailSourceHelper.GetMailSource(udUser);
				Session["mailSource"] = mailSource;
			}

			foreach (IMailFolder folder in mailSource.Folders)
			{
				// Item text is the localized display name, and the value is the raw folder name
				// passed to the auto-responder calls; INBOX is matched case-insensitively and
				// preselected.
				ListItem li = new ListItem(ResourceText.GetSpecialFolderName(folder.DisplayName), folder.Name);

				if (folder.Name.ToUpper().Equals("INBOX"))
					li.Selected = true;

				drpAutoRespondFolder.Items.Add(li);
			}
		}

		protected void lnkSave_Click(object sender, EventArgs e)
		{
			if(Session["User"] == null)
			{
				Server.Transfer("Login.aspx");
			}
			IMailAPI_NET.UserData udUser = (IMailAPI_NET.UserData)Session["User"];

			// Nothing is saved if any validator failed; the page renders again with its error
			// messages.
			if (Page.IsValid)
			{
				// Preferences are written first; the account fields below are saved separately by
				// SaveUser.
				SaveXMLUserOptions(udUser);

				if (udUser != null)
				{
					// A blank name or address leaves the stored value unchanged, but the forward
					// address is always overwritten, so clearing the box clears forwarding.
					if (txtFullName.Text.Length > 0) udUser.FullName = txtFullName.Text;
					if (txtEmailAddr.Text.Length > 0) udUser.MailAddress = txtEmailAddr.Text;
					udUser.Forward = txtForwardAddress.Text;
										
					string strFolderName	= drpAutoRespondFolder.SelectedValue;

					// mail api is using "INBOX" to refer to the Inbox folder, as on load
					if (strFolderName.ToUpper().Equals("MAIN"))
						strFolderName = "INBOX";

					// A failure when switching the auto-responder is ignored, and the rest of the
					// save continues.
					bool bChecked		= ckAutoRespondEnable.Checked;

					try
					{
						udUser.EnableInfoMgr(strFolderName, bChecked);
					}
					catch
					{}

					// Forward address and message are written only when enabled and non-empty;
					// disabling leaves the stored text in place.
					if (bChecked && txtAutoRespondForwardTo.Value.Length > 0)
						udUser.SetInfoMgrForward(strFolderName, txtAutoRespondForwardTo.Value);

					if (bChecked && txtAutoResponderMessage.Value.Length > 0)
						udUser.SetInfoMgr(strFolderName, txtAutoResponderMessage.Value);

					if (ckVacationMessageEnable.Checked && txtVacationMessage.Value.Length > 0)
					{
						// Longer text is cut to 1024 characters, e.g. a 1500-character message
						// keeps its first 1024. When the box is unchecked or empty, only
						// VacationEnabled is cleared.
						int VACATION_MAX_LENGTH = 1024;
						if (txtVacationMessage.Value.Length > VACATION_MAX_LENGTH)
							txtVacationMessage.Value = txtVacationMessage.Value.Substring(0, VACATION_MAX_LENGTH);  

						udUser.VacationEnabled	= true;
						udUser.VacationMessage	= txtVacationMessage.Value;
					}
					else
					{
						udUser.VacationEnabled	= false;
					}

					udUser.Signature			= txtSignature.Value;
					// Session copies of the signature are HTML-decoded; the HTML copy turns CRLF
					// into <br>, e.g. "Bob\r\nSales" becomes "Bob<br>Sales".
					Session["signature_plain"]	= Server.HtmlDecode(txtSignature.Value);
					Session["signature_html"]	= Server.HtmlDecode(txtSignature.Value).Replace("\r\n", "<br>");

					if(txtNewPwd.Text.Trim() != "")
					{
						// Set before SaveUser so the new password is persisted with the account.
						udUser.Password		= txtNewPwd.Text.Trim();                      
					}

					udUser.SaveUser();

					if(txtNewPwd.Text.Trim() != "")
					{
						String strNewPwd;
						strNewPwd			= txtNewPwd.Text.Trim();
						udUser.Password		= strNewPwd;
						// The session copy is the new password with the session's SecToken
						// appended, then Triple-DES encrypted; the token must be in session or
						// ToString throws.
						strNewPwd			+= Session["SecToken"].ToString();
						Session["Word"]		= CryptoUtil.EncryptTripleDES(strNewPwd);

						HttpBrowserCapabilities browser	= Request.Browser;
						if(browser.Cookies==true)
						{
							// The cookie is rewritten only when the browser supports cookies and
							// the request already carries iUserPwd, so an existing cookie is
							// replaced and none is created.
							if(Request.Cookies["iUserPwd"]!=null)
							{
								CryptoUtil cu = new CryptoUtil();
								cu.SetTripleDESEncryptedCookie("iUserPwd", txtNewPwd.Text, DateTime.Now.AddYears(100).ToString());
							}
						}
					}

					// Reached only after a valid save with a user in session.
					ApplyChanges();			
				}
			}
		}

		// For requirement of the XML preferences saving
		// to the IMail ini file
		private void SaveXMLUserOptions(IMailAPI_NET.UserData udUser)
		{
			udUser.ShowPreviewMessage		= ckShowMessagePreview.Checked;
			// Convert.ToInt32 requires numeric item values in both drop-downs.
			udUser.ComposeIn				= System.Convert.ToInt32(drpComposeIn.SelectedItem.Value);
			udUser.ComposeStyle				= System.Convert.ToInt32(drpMessageStyle.SelectedItem.Value);
			udUser.MessageCharSet			= drpMessageCharset.SelectedItem.Value;
			udUser.IncludeAttachments		= ckIncludeAttachments.Checked;
			udUser.IncludeOriginalForward	= ckFwdIncludeOriginal.Checked;
			udUser.OriginalReply			= ckReplyIncludeOriginal.Checked;
			udUser.SaveToSent				= ckSaveCopyToSent.Checked;
			udUser.AddRecipsAsContacts		= chkSaveRecip.Checked;
			udUser.EnableAutoSuggest		= chkEnableAutoSuggest.Checked;
			udUser.EnableUsageBar			= System.Convert.ToBoolean(hdnEnableUsageBar.Value);

			udUser.ConfirmDelete			= ckConfirmBeforeDelete.Checked;

			// Default: Move to Deleted Items Folder
			udUser.DeleteOptions			= 0;

			// Purge Message without storing
			if(rdoPurgeMessage.Checked == true)
				udUser.DeleteOptions = 1;

			// Write XML Options to XML File
			udUser.SaveXMLPreferences();
		}

		// Set the user session variables
		private void SetSessionVariables(IMailAPI_NET.UserData udUser)
		{
			// Reads from the user object rather than the controls, so the session reflects what
			// was just saved.
			Session["show_preview_message"]			= udUser.ShowPreviewMessage;
			Session["compose_in"]					= udUser.ComposeIn;
			Session["compose_style"]				= udUser.ComposeStyle;
			Session["message_charset"]				= udUser.MessageCharSet;
			Session["include_attachments"]			= udUser.IncludeAttachments;
			Session["include_original_forward"]		= udUser.IncludeOriginalForward;
			Session["include_original_reply"]		= udUser.OriginalReply;
			Session["save_to_sent_folder"]			= udUser.SaveToSent;
			Session["add_recipients_as_contacts"]	= udUser.AddRecipsAsContacts;
			Session["enable_autosuggest"]			= udUser.EnableAutoSuggest;
			Session["enable_usagebar"]				= udUser.EnableUsageBar;
			Session["delete_options"]				= udUser.DeleteOptions;
			Session["confirm_before_delete"]		= udUser.ConfirmDelete;
		}
	 
		// Set the values of the form fields with the available user data
		private void SetFormValues(IMailAPI_NET.UserData udUser)
		{
			int i = 0; // Loop Counter - use this on all For loops

			ckShowMessagePreview.Checked			= udUser.ShowPreviewMessage;
			// Lower-cased because bool.ToString() yields "True", while the client script compares
			// with 'true' and 'false'.
			hdnOrigPreviewExists.Value				= ckShowMessagePreview.Checked.ToString().ToLower();

			// Each loop marks every item whose value equals the stored setting as text; with no
			// match the drop-down keeps its default selection.
			for (i = 0; i < drpComposeIn.Items.Count; i++)
			{
				if (drpComposeIn.Items[i].Value == udUser.ComposeIn.ToString())
				{
					drpComposeIn.Items[i].Selected	= true;
				}
			}

			for (i = 0; i < drpMessageStyle.Items.Count; i++)
			{
				if (drpMessageStyle.Items[i].Value == udUser.ComposeStyle.ToString())
				{
					drpMessageStyle.Items[i].Selected = true;
				}
			}

			for (i = 0; i < drpMessageCharset.Items.Count; i++)
			{
				if (String.Compare(drpMessageCharset.Items[i].Value,udUser.MessageCharSet,true) == 0)
				{
					drpMessageCharset.Items[i].Selected = true;
				}
			}

			txtForwardAddress.Text			= udUser.Forward;
			ckFwdIncludeOriginal.Checked	= udUser.IncludeOriginalForward;
			ckIncludeAttachments.Checked	= udUser.IncludeAttachments;
			ckReplyIncludeOriginal.Checked	= udUser.OriginalReply;
			ckSaveCopyToSent.Checked		= udUser.SaveToSent;
			chkSaveRecip.Checked			= udUser.AddRecipsAsContacts;
			chkEnableAutoSuggest.Checked	= udUser.EnableAutoSuggest;
			
			// Not lower-cased; Convert.ToBoolean accepts either case when this value is posted
			// back.
			hdnEnableUsageBar.Value			= udUser.EnableUsageBar.ToString();

			// 0 = Move to Deleted Items, 1 = Purge the Message
			if(udUser.DeleteOptions == 0)
			{
				// Only 0 and 1 are mapped; any other stored value leaves both radios as the markup
				// declares them.
				rdoMoveToDeleted.Checked	= true;
			}
			if(udUser.DeleteOptions == 1)
			{
				rdoPurgeMessage.Checked		= true;
			}

			ckConfirmBeforeDelete.Checked	= udUser.ConfirmDelete;
			
			ckVacationMessageEnable.Checked	= udUser.VacationEnabled;

			// Only enable the vacation message if
			// vacation is turned on and message text exists
			if (udUser.VacationEnabled == true)
			{
				// With vacation on, the text box is disabled only when the stored message is
				// empty; with vacation off it is always disabled.
				txtVacationMessage.Disabled	= (udUser.VacationMessage.Length == 0);
			}
			else
			{
				txtVacationMessage.Disabled	= true;
			}
			if (udUser.VacationMessage.Length > 0)
			{
				txtVacationMessage.Value	= udUser.VacationMessage;
			}

			// Empty stored values leave whatever the boxes already hold.
			if (udUser.FullName.Length > 0)				txtFullName.Text		= udUser.FullName;
			if (udUser.MailAddress.Length > 0)			txtEmailAddr.Text		= udUser.MailAddress;
		}

		/// <summary>
		/// The emitted script calls location.replace on the parent, so the whole frameset reloads
		/// with the new settings and the options page is not left in history.
		/// </summary>
		private void ApplyChanges()
		{
			if(Session["User"] == null)
			{
				Server.Transfer("Login.aspx");
			}
			IMailAPI_NET.UserData udUser = (IMailAPI_NET.UserData)Session["User"];

			// Set the user session variables from the updated user data
			SetSessionVariables(udUser);

			// START JAVASCRIPT FUNCTION TO REFRESH FOLDER LIST AFTER SAVING HAS OCCURRED
			StringBuilder sbRefreshFolderList =new StringBuilder("");
			sbRefreshFolderList.Append("<script language=\"javascript\">");
			sbRefreshFolderList.Append(System.Environment.NewLine);
			sbRefreshFolderList.Append("parent.location.replace('default.aspx');");
			sbRefreshFolderList.Append(System.Environment.NewLine);

			sbRefreshFolderList.Append(System.Environment.NewLine);
			sbRefreshFolderList.Append("</script>");
			litJavascript.Text =  sbRefreshFolderList.ToString();
			// END JAVASCRIPT FUNCTION TO REFRESH FOLDER LIST AFTER SAVING HAS OCCURRED
		}

		// Client-side javascript function that validates the form data before saving
		private string ValidateDataScript()
		{
			StringBuilder sb =new StringBuilder("");
			sb.Append("<script language=\"javascript\">");
			sb.Append(System.Environment.NewLine);
			sb.Append("function ValidateData()");
			sb.Append(System.Environment.NewLine);
			sb.Append("{");
			sb.Append(System.Environment.NewLine);

			// Returns false with an alert when the auto-responder or vacation box is checked but
			// its message is empty, which cancels the save. Otherwise it tells the folder list
			// frame whether the preview pane was switched on or off compared with load time, and
			// returns true.
			sb.Append("\tif (document.Form1.ckAutoRespondEnable.checked &&");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\tdocument.Form1.txtAutoResponderMessage.value == \"\")");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t{");
			sb.Append(System.Environment.NewLine);
			// Alert text is passed through HandleJavascriptReservedChars because it is placed
			// inside a single-quoted script literal.
			sb.AppendFormat("\t\talert('{0}');", Utility.HandleJavascriptReservedChars(ResourceText.GetString("AutoResponderMsgRequired")));
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\tdocument.getElementById('txtAutoResponderMessage').focus();");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\treturn false;");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t}");
			sb.Append(System.Environment.NewLine);
			
			sb.Append("\tif (document.Form1.ckVacationMessageEnable.checked &&");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\tdocument.Form1.txtVacationMessage.value == \"\")");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t{");
			sb.Append(System.Environment.NewLine);
			sb.AppendFormat("\t\talert('{0}');", Utility.HandleJavascriptReservedChars(ResourceText.GetString("VacationMsgRequired")));
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\tdocument.getElementById('txtVacationMessage').focus();");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\treturn false;");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t}");
			sb.Append(System.Environment.NewLine);

			// The script finds controls through document.Form1 by name, so the server controls
			// must render with these ids inside Form1.
			sb.Append("\tif (document.Form1.ckShowMessagePreview.checked && document.Form1.hdnOrigPreviewExists.value == 'false')");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\tparent.frames['folderlist'].updatePreviewPaneExists(true);");
			sb.Append(System.Environment.NewLine);
			sb.Append("\telse if (!(document.Form1.ckShowMessagePreview.checked) && document.Form1.hdnOrigPreviewExists.value == 'true')");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\tparent.parent.frames['folderlist'].updatePreviewPaneExists(false);");
			sb.Append(System.Environment.NewLine);

			sb.Append("\treturn true;");
			sb.Append(System.Environment.NewLine);
			sb.Append("}");
			sb.Append(System.Environment.NewLine);
			sb.Append("</script>");
			return sb.ToString();
		}
		private string ClientSideAutoRespondFolderChanged()
		{
			// The session token is written directly into the script and sent with each
			// folder-change request; it must be in session or ToString throws.
			string sectoken = Session["SecToken"].ToString();
			
			StringBuilder sb =new StringBuilder("");
			sb.Append(System.Environment.NewLine);
			sb.Append("<script>");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t <!--");
			sb.Append(System.Environment.NewLine);
			sb.Append("function ARChanged()");
			sb.Append(System.Environment.NewLine);
			sb.Append("{");
			sb.Append(System.Environment.NewLine);
			// Text fields and folder names are URI-encoded; Checked is sent as the boolean's text,
			// "true" or "false".
			sb.Append("\tvar sParams = 'sectoken=" + sectoken + "&CallBack=1';");
			sb.Append(System.Environment.NewLine);
			sb.Append("\tsParams += '&ForwardTo=' + encodeURIComponent(document.Form1.txtAutoRespondForwardTo.value);");
			sb.Append(System.Environment.NewLine);
			sb.Append("\tsParams += '&Message=' + encodeURIComponent(document.Form1.txtAutoResponderMessage.value);");
			sb.Append(System.Environment.NewLine);
			sb.Append("\tsParams += '&Checked=' + document.Form1.ckAutoRespondEnable.checked;");
			sb.Append(System.Environment.NewLine);
			sb.Append("\tsParams += '&NewFolder=' + encodeURIComponent(document.Form1.drpAutoRespondFolder.value);");
			sb.Append(System.Environment.NewLine);
			sb.Append("\tsParams += '&OldFolder=' + encodeURIComponent(document.Form1.hdnAutoRespondFolder.value);");
			sb.Append(System.Environment.NewLine);
			// The hidden field is updated before the request goes out, so the next change reports
			// this folder as the old one. UpdateAR runs when the request succeeds.
			sb.Append("\tdocument.Form1.hdnAutoRespondFolder.value = document.Form1.drpAutoRespondFolder.value;");
			sb.Append(System.Environment.NewLine);
			sb.Append("\tnew Ajax.Request('UserOptionsAction.aspx', ");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\t\t\t\t\t\t\t\t{method:'post',");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\t\t\t\t\t\t\t\tparameters: sParams,");
			sb.Append(System.Environment.NewLine);
			sb.Append("\t\t\t\t\t\t\t\t\tonSuccess: UpdateAR});");
			sb.Append(System.Environment.NewLine);
			sb.Append("}");
			sb.Append(System.Environment.NewLine);
			sb.Append("// -->");
			sb.Append(System.Environment.NewLine);
			sb.Append("</script>");
			return sb.ToString();
		}

		protected System.Web.Profile.DefaultProfile Profile
		{
			// Casts the request's profile to DefaultProfile.
			get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
		}

		protected ASP.global_asax ApplicationInstance
		{
			// The cast throws InvalidCastException unless the running application instance is the
			// generated global_asax type.
			get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
		}
	}
}
