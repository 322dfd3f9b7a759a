/*
 * Drives a web mail compose form. On the first request it resets the form, reads the reply,
 * forward or draft context from the request and session, and loads the addresses, body, signature
 * and attachments of the original message. On postbacks it adds or removes attachments, saves a
 * draft or sends. The message being built and the pending attachment list live in session through
 * the session-backed properties, so they survive postbacks and are shared by every page instance
 * of one session. Recipient and subject text travel in hidden fields: Page_Load copies the posted
 * text boxes into them and blanks the boxes, and the click handlers read only the hidden fields.
 * Client behaviour comes from JavaScript strings built here, and after a save or send the handlers
 * write script that updates folder counts, disk space and navigation in the folder frame or the
 * opener window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using Priveren.Web.Client;
using Priveren.Web.Common;
using Priveren.Web.Mail;
using Priveren.Web.Resources;

	/// <summary>
	/// Summary description for ComposeMessage.
	/// </summary>
	[LocalizeAttribute(Mode = LocalizeAttribute.LocalizeMode.Localize,
		ResourceBaseName = "Priveren.Web.Resources.Strings")]
    public class ComposeMessageCE : Page
    {
        protected HtmlTable tblFileBrowsers;
        protected LinkButton lbRemoveAllFiles;
        /// <summary>
        /// Sequence number of the source message in hdnFolder, empty for a new message. It picks
        /// the message to quote, to delete after a draft save or send, or to flag as answered.
        /// </summary>
        protected HtmlInputHidden hdnSeqnum;
        protected HtmlInputHidden hdnFolder;
        /// <summary>
        /// Holds "true" when the compose page runs in its own window and "false" when inline. It
        /// decides whether cancel closes the window on the client and whether later scripts address
        /// window.opener or the frame.
        /// </summary>
        protected HtmlInputHidden hdnCloseWindow;
        /// <summary>
        /// Set to 'true' by the client ValidateData function just before a send posts back. On that
        /// request Page_Load skips building the autosuggest contacts array.
        /// </summary>
        protected HtmlInputHidden hdnSendClicked;
        /// <summary>
        /// Non-empty when the page was opened with a prior query value; Cancel then goes to the
        /// home page instead of a message list.
        /// </summary>
        protected HtmlInputHidden hdnHome;
        protected Label lblNewMsg;
        protected ImageLinkButton lnkSend;
        protected ImageLinkButton lnkCancel;
        protected ImageLinkButton lnkSaveDraft;
        protected ImageLinkButton lnkAddAttachment;
        protected CheckBox chkShowCc;
        protected CheckBox chkShowBcc;
        protected CheckBox chkPlainText;
        protected CheckBox chkSaveSent;
        protected Label lblEncodingText;
        protected DropDownList drpMessageCharset;
        protected HtmlInputButton btnOptionsDone;
        protected HtmlInputButton btnHtmlTo;
        protected TextBox txtTo;
        protected HtmlInputButton btnHtmlCc;
        protected TextBox txtCC;
        protected HtmlInputButton btnHtmlBcc;
        protected TextBox txtBCC;
        protected Label lblSubject;
        protected TextBox txtSubject;
        protected CheckBox chkSaveRecip;
        protected DropDownList drpContactFolders;
        protected Label lblFileToAttach;
        protected HtmlInputFile htmlInputFile;
        protected Button lbAddFile;
        protected Label lblError1;
        protected HtmlGenericControl attachControlDiv;
        protected Label lblAttachments;
        /// <summary>
        /// Tracks whether the attachment area is open. The client ShowAttachControlDiv script
        /// toggles it, and the server sets it to 'true' when it copies attachments from the source
        /// message.
        /// </summary>
        protected HtmlInputHidden hdnAttachmentClicked;
        protected LinkButton lbRemoveFile;
        protected CuteEditor.Editor txtMessage;
        protected HtmlGenericControl richText;
        protected TextBox txtPlainText;
        protected HtmlGenericControl plainText;
        /// <summary>
        /// 'true' while the plain-text editor is active; checkEditMode re-syncs it from
        /// chkPlainText after each attachment postback.
        /// </summary>
        protected HtmlInputHidden hdnPlainTextEdit;
        /// <summary>
        /// These hidden copies carry To, Cc, Bcc and subject between requests; the send and draft
        /// handlers read them, not the text boxes.
        /// </summary>
        protected HtmlInputHidden hdnTo;
        protected HtmlInputHidden hdnCc;
        protected HtmlInputHidden hdnBcc;
        protected HtmlInputHidden hdnSubject;
        /// <summary>
        /// HTML that lists the pending attachment names with remove links; populateFileLabel
        /// rebuilds it whenever the list changes.
        /// </summary>
        protected HtmlInputHidden hdnAttachLabel;
        /// <summary>
        /// 'true' when composing a reply or reply-all; after a successful send the source message
        /// then gets the ANSWERED flag.
        /// </summary>
        protected HtmlInputHidden hdnAnswered;
        protected HtmlForm compose;

        /// <summary>
        /// Either the message being built or the source message loaded for reply, forward or draft,
        /// kept in session across requests. The send and draft handlers replace it with a new
        /// message each time.
        /// </summary>
        protected IMessage _message
        {
            get { return (IMessage)Session["ComposeMessage"]; }
            set { Session["ComposeMessage"] = value; }
        }

        protected string _sessionid
        {
            get { return (string)Session["SessionId"]; }
            set { Session["SessionId"] = value; }
        }

        /// <summary>
        /// Upper-cased browser name of the latest request, set in Page_Load.
        /// </summary>
        protected string _browser
        {
            get { return (string)Session["Browser"]; }
            set { Session["Browser"] = value; }
        }

        /// <summary>
        /// Pending attachments as IAttachment objects, kept in session, so every compose page in
        /// the same session works on one list. SetDefaultValues installs an empty list on the first
        /// request; the add, remove, forward and draft paths then change it.
        /// </summary>
        protected ArrayList _fileList
        {
            get { return (ArrayList)Session["fList"]; }
            set { Session["fList"] = value; }
        }

        /// <summary>
        /// Runs after the load and event handlers and hands the editor the UI culture name of the
        /// current thread, so the editor's own interface follows the page language.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            txtMessage.CustomCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            base.OnPreRender(e);
        }

        /// <summary>
        /// Runs before any click handler of the same request. The hidden-field copies made in the
        /// postback branch are therefore in place when the send, draft or attachment handlers read
        /// them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                //// load localized text
                LocalizePageText();

                // Registration runs on every request, postbacks included, because registered
                // scripts are not kept between requests.
                RegisterJavascriptForPage();

                // Only add Autosuggest variables if it is the users choice.
                if (hdnSendClicked.Value != "true")
                {
                    // A missing setting counts as enabled; only a value other than 'true' turns
                    // suggestions off. The call also caches the contact source in session, which
                    // SetupSaveRecipients reads later on the first request.
                    if ((Session["enable_autosuggest"] == null) ||
                        (Session["enable_autosuggest"].ToString().ToLower() == "true"))
                    {
                        AddContactsArrayToPage();
                    }
                }

                // Reset error label each time the page is processed.
                lblError1.Text = string.Empty;
                txtMessage.ShowTagSelector = false;

                // We need this set in order for CuteEditor to recognize certain edits
                // such as font size changes, text color, etc.
                txtMessage.BreakElement = CuteEditor.BreakElement.BR;

                // Default editor configuration; it is swapped below for the two browser names
                // checked.
                string webmailConfigFileLocation =
                    "~/CuteSoft_Client/CuteEditor/Configuration/AutoConfigure/WebMail.config";

                if (Request.Browser.Browser != null)
                {
                    string sBrowser = Request.Browser.Browser;
                    // Upper-casing with a fixed en-US culture keeps the comparison independent of
                    // the user's culture, whose case mapping can differ.
                    _browser = sBrowser.ToUpper(new CultureInfo("en-US", false));

                    if (_browser == "SAFARI" || _browser == "APPLEWEBKIT")
                    {
                        // Set the CuteEditor config file to its Safari version
                        // and set its break element to paragraph.
                        webmailConfigFileLocation =
                            "~/CuteSoft_Client/CuteEditor/Configuration/AutoConfigure/WebMailSafari.config";
                        txtMessage.BreakElement = CuteEditor.BreakElement.P;
                    }
                }

                // Applied on every request, after the browser check may have replaced the path.
                txtMessage.ConfigurationPath = webmailConfigFileLocation;

                // if this is not a post back, 
                if (!this.Page.IsPostBack)
                {
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    Response.AddHeader("Pragma", "no-cache");
                    Response.Expires = -1;	// this page expires immediately
                    // A fresh message goes into session before the defaults are set; reply,
                    // forward and draft in LoadComposePane then replace it with the source
                    // message.
                    _message = new NimMessage();
                    // Order matters. SetDefaultValues must precede LoadComposePane because it
                    // clears the fields, fills hdnFolder and hdnSeqnum and creates the empty
                    // attachment list that forwarding and drafts append to. AddSignatureToMessage
                    // must also come first, so a reply or forward can overwrite the body with
                    // signature plus quote.
                    SetupSaveRecipients();      // Setup the save-as contact option  
                    SetDefaultValues();
                    AddSignatureToMessage();
                    LoadComposePane();

                    // PRIOR is set from the Home page to suppress the tabs
                    // we need this value to be maintained on the compose page
                    // so we pull it off the URL
                    if (Request.QueryString["prior"] != null)
                    {
                        hdnHome.Value = Request.QueryString["prior"];
                    }
                }
                else // postback
                {
                    // carry thru expanded textboxes
                    hdnTo.Value = txtTo.Text;
                    hdnCc.Value = txtCC.Text;
                    hdnBcc.Value = txtBCC.Text;
                    hdnSubject.Value = txtSubject.Text;

                    // We don't want recipients included in any callback
                    // that is not a Send.
                    txtTo.Text = string.Empty;
                    txtCC.Text = string.Empty;
                    txtBCC.Text = string.Empty;
                    txtSubject.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Any failure during load is rethrown as CustomException carrying the full
                // exception text, stack trace included.
                throw new CustomException(ex.ToString());
            }

            // Branding sits outside the try, so it runs only when loading succeeded.
            BrandSettings.BrandPage(this);
        }

        /// <summary>
        /// Resets the form for its first display and takes every default from request values and
        /// per-user session settings. LoadComposePane depends on the empty attachment list and on
        /// hdnFolder and hdnSeqnum set here.
        /// </summary>
        private void SetDefaultValues()
        {
            // ClearAllFields already puts a new list in session; the next line replaces it with
            // another empty one.
            ClearAllFields();

            _fileList = new ArrayList();
            // Request[...] searches the query string, form, cookies and server variables, so these
            // values may come from a link or a post.
            string sFolder = Request["Folder"];
            string sSeqnum = Request["Seqnum"];
            string sCloseWindow = Request["CloseWindow"];

            // The default setting for closing the window is contained in 
            // a session variable.  But the prior version of the program 
            // did not go thru all the branch contexts for all forms of Compose.
            // Now, since we are a branch program of the classic version
            // just leave the session variable as the default setting and
            // test for the separate form elements.

            // First, test for the querystring value
            if (sCloseWindow != null && sCloseWindow.Length > 0)
            {
                // An explicit CloseWindow value takes precedence and is copied as given; for
                // example, CloseWindow=true marks a separate window.
                hdnCloseWindow.Value = sCloseWindow;
            }
            else if (Session["compose_in"] != null &&
                     Session["compose_in"].ToString().ToLower() == "0")
            {
                // A compose_in setting of '0' means composing in a separate window by default.
                hdnCloseWindow.Value = "true";
            }
            else
            {
                hdnCloseWindow.Value = "false";
            }

            // Both values are needed to identify a source message; if either is missing or empty,
            // neither is used.
            if (sFolder != null && sSeqnum != null && sFolder.Length > 0 && sSeqnum.Length > 0)
            {
                hdnFolder.Value = sFolder;
                hdnSeqnum.Value = sSeqnum;
            }
            else
            {
                // A new message keeps the folder to return to, but no message of it: saving or
                // sending must not delete or mark the message selected there.
                if (Session["Folder"] != null)
                    hdnFolder.Value = (Session["Folder"]).ToString();
                hdnSeqnum.Value = string.Empty;
            }
            // The attachment area starts closed.
            hdnAttachmentClicked.Value = "false";

            chkShowCc.Checked = true;

            // Saving to Sent stays on unless the setting is exactly 'false' in any case. Adding
            // recipients as contacts, below, stays off unless its setting is 'true'.
            if (Session["save_to_sent_folder"] != null &&
                Session["save_to_sent_folder"].ToString().ToLower() == "false")
                chkSaveSent.Checked = false;
            else
                chkSaveSent.Checked = true;

            if (Session["add_recipients_as_contacts"] != null &&
                Session["add_recipients_as_contacts"].ToString().ToLower() == "true")
                chkSaveRecip.Checked = true;
            else
                chkSaveRecip.Checked = false;

            // if the global variable (string) message_charset is set to a valid value
            if (Session["message_charset"] != null)
            {
                // Selects the item whose value equals the stored charset, ignoring case, and
                // deselects the rest; a stored 'utf-8' selects 'UTF-8'. With no match nothing is
                // selected, and the list falls back to its first item. LocalizePageText has
                // already filled the list earlier in Page_Load.
                for (int i = 0; i < drpMessageCharset.Items.Count; i++)
                {
                    if (string.Compare(drpMessageCharset.Items[i].Value, Session["message_charset"].ToString(), true) == 0)
                    {
                        drpMessageCharset.Items[i].Selected = true;
                    }
                    else
                    {
                        drpMessageCharset.Items[i].Selected = false;
                    }
                }
            }


            bool bPlainTextDefault = false;

            // If the compose style variable is set to the plain text
            // setting (1)...
            if (Session["compose_style"] != null &&
                Session["compose_style"].ToString() == "1")
            {
                bPlainTextDefault = true;
            }

            // Set the default value for client side hidden variable
            if (bPlainTextDefault)
            {
                // Plain-text mode: the checkbox and the hidden flag tell the client script which
                // editor to show.
                hdnPlainTextEdit.Value = "true";
                chkPlainText.Checked = true;
            }
            else
            {
                // Rich-text mode also sets pane visibility on the server: the HTML editor shown,
                // the plain-text area hidden.
                hdnPlainTextEdit.Value = "false";
                chkPlainText.Checked = false;
                richText.Style["Display"] = "block";
                plainText.Style["Display"] = "none";
            }
        }

        /// <summary>
        /// Puts the user's signature into both editors. On the first call it caches an HTML and a
        /// plain form in session, so later compose pages skip the user record. A stored
        /// 'Line1\r\nLine2' caches 'Line1\r\nLine2' as plain and 'Line1&lt;br&gt;Line2' as HTML,
        /// and the HTML form goes after two breaks in its own paragraph. An empty signature is
        /// cached as an empty string and adds nothing.
        /// </summary>
        private void AddSignatureToMessage()
        {
            if (Session["signature_html"] == null)
            {
                // The user record must be in session; without it the signature read below throws.
                IMailAPI_NET.UserData user = (IMailAPI_NET.UserData)Session["User"];

                string signature = user.Signature;
                // The two replacements run in opposite directions, so each cached form uses its
                // own line-break style whichever style the stored signature used.
                Session["signature_plain"] = signature.Replace("<br>", "\r\n");
                Session["signature_html"] = signature.Replace("\r\n", "<br>");


                // Don't add an empty setting.
                if (Session["signature_html"] != null &&
                    Session["signature_html"].ToString().Length > 0)
                {
                    txtMessage.Text = "<br><br><p>" +
                              Session["signature_html"].ToString() + "</p>";

                    txtPlainText.Text = Session["signature_plain"].ToString();

                }
            }
            else if (Session["signature_html"].ToString().Trim() != "")
            {
                // Cached-signature path: any signature that is not all whitespace is inserted the
                // same way as on the first call.
                txtMessage.Text = "<br><br><p>" +
                              Session["signature_html"].ToString() + "</p>";

                txtPlainText.Text = Session["signature_plain"].ToString();
            }
        }


        /// <summary>
        /// Registers the client helper scripts and wires control click handlers to them. Each
        /// handler returns the script's result, so false cancels the postback. A Send click with
        /// all recipient boxes empty, for example, stops in the browser and never reaches
        /// lnkSend_Click.
        /// </summary>
        private void RegisterJavascriptForPage()
        {
            // Build all of the language integer id arrays for the various
            // javascript functions contained within Utility.js.
            BuildLanguageArray();

            // Register Validator Methods
            string scriptString;

            // Setup up functions for folding/unfolding To/Cc/Bcc divs,
            // and attachment divs.

            scriptString = this.ShowAttachControlDivScript();
            // The generated scripts carry their own script tags, because this
            // RegisterStartupScript overload writes the string exactly as given.
            Page.RegisterStartupScript("ShowAttachControlDivJScript", scriptString);

            scriptString = this.CheckForFileSelectionScript();
            Page.RegisterStartupScript("CheckForFileSelectionJScript", scriptString);

            scriptString = this.ValidateDataScript();
            Page.RegisterStartupScript("ValidateDataJScript", scriptString);

            scriptString = this.ValidateDraftDataScript();
            Page.RegisterStartupScript("ValidateDraftDataJScript", scriptString);


            // Add onclick() attributes to controls where needed 
            lbAddFile.Attributes.Add("onClick", "return CheckForFileSelection()");
            // ShowAttachControlDiv returns false on both paths, so opening or closing the
            // attachment area never posts back.
            lnkAddAttachment.Attributes.Add("onclick", "return ShowAttachControlDiv();");
            lnkSend.Attributes.Add("onclick", "return ValidateData()");
            lnkSaveDraft.Attributes.Add("onclick", "return ValidateDraftData()");
            // refresh folder list (in case any temporary attachment files were removed)
            // after dragging them out of the Web Mail Message edit window and dropping them
            // off the desktop below it.. they disappear silently..   
            lnkSaveDraft.Attributes.Add("onUnload", "return refreshFileTree()");

            // Toggles for divs 
            chkShowCc.Attributes.Add("onclick", "showDiv('divCc');");
            // showDiv toggles the Cc and Bcc rows on the client without a postback.
            chkShowBcc.Attributes.Add("onclick", "showDiv('divBcc');");

            // Set onclick() handler to call javascript function which will change the message pane visibility 
            chkPlainText.Attributes.Add("onclick", "switchEditMode();");

            // If the parent page is controlling this window via openTopWindow(..),
            // then the onclick() cancel event handler method has to be altered 
            // so the window closes properly.  It already has the history.go(-1) so
            // we need to just replace that with window.close().

            // hdnCloseWindow is set later on the first display, so the browser checks its value.
            lnkCancel.Attributes.Add("onclick", "javascript:if (document.getElementById('" + hdnCloseWindow.ClientID + "').value == 'true') window.close();");

        }

        /// <summary>
        /// Appends autosuggest entries to alAllContacts, from one contact folder or, when folder is
        /// null, from the public contacts. Each entry is HTML-encoded, and apostrophes become
        /// &amp;#39;, because AddContactsArrayToPage puts entries inside single-quoted JavaScript
        /// strings. Contacts without a display name add nothing.
        /// </summary>
        private void LoadAddressesInArraylist(
                                        IContactSource cs,
                                        IContactFolder folder,
                                        ArrayList alAllContacts)
        {
            string sAddress = string.Empty;
            string sHiddenDelimitedOtherComponents = string.Empty;
            string sOutputFieldData = string.Empty;
            int iFolderId = 0;
            // Delimiters that wrap the hidden folder and contact ids appended to distribution-list
            // entries.
            const string constHtmlPreCommentInsertChars = "<!--";
            const string constHtmlSlashCommentInsertChars = "-->";

            // A null folder leaves the id at 0. That selects the public contacts below and labels
            // list entries with the public-contacts text.
            if (folder != null)
            {
                iFolderId = folder.Id;
            }

            ArrayList alContacts = new ArrayList();

            // A positive id reads that folder's contacts; 0 reads the public contacts.
            alContacts = (iFolderId > 0) ?
                cs.getContacts(iFolderId) : cs.getPublicContacts();

            if (alContacts.Count > 0)
            {
                for (int j = 0; j < alContacts.Count; j++)
                {
                    IContact contact = (IContact)alContacts[j];
                    if (contact != null)
                    {
                        if ((contact.EmailAddress != "") && (contact.DistributionList == false))
                        {
                            if (contact.DisplayName.Length > 0)
                            {
                                sAddress = string.Format("{0} <{1}>",
                                    contact.DisplayName,
                                    Utility.RefineEmailAddress(contact.EmailAddress));

                                sAddress = HttpUtility.HtmlEncode(sAddress);
                                sAddress = sAddress.Replace("'", "&#39;");
                                alAllContacts.Add(sAddress);

                                sAddress = Utility.RefineEmailAddress(contact.EmailAddress);
                                sAddress = HttpUtility.HtmlEncode(sAddress);
                                alAllContacts.Add(sAddress);
                            }
                        }
                        // fix bug 24837  Still display the distribution list even if it has no email addresses.
                        else
                        {
                            // Distribution lists and contacts without an address get one entry:
                            // the name with its folder in parentheses, then an HTML comment
                            // carrying the folder and contact ids for the client script. Folder 3
                            // and contact 17 append '<!--3|17/-->'. The comment is added after
                            // encoding so its markup stays intact.
                            if (contact.DisplayName.Length > 0)
                            {
                                // Hack for logic that will be constructed during
                                // the onstart() javascript event handler.
                                sHiddenDelimitedOtherComponents =
                                    string.Format("{0}{1}|{2}/{3}",
                                    constHtmlPreCommentInsertChars,
                                    iFolderId.ToString(),
                                    contact.Id.ToString(),
                                    constHtmlSlashCommentInsertChars);

                                // Folder id 0 means public contacts, so the localized
                                // public-contacts label stands in for a folder name.
                                if (iFolderId == 0)
                                {
                                    sAddress = string.Format("{0} ({1})",
                                        contact.DisplayName,
                                        ResourceText.GetString("PublicContactsText"));
                                }
                                else
                                {
                                    sAddress = string.Format("{0} ({1})",
                                       contact.DisplayName,
                                       folder.Name);
                                }

                                sAddress = HttpUtility.HtmlEncode(sAddress) +
                                    sHiddenDelimitedOtherComponents;
                                sAddress = sAddress.Replace("'", "&#39;");
                                alAllContacts.Add(sAddress);

                            }
                        }
                    }
                } // for int j=0
            }
        }


        /// <summary>
        /// Builds the client variable sContacts, a JavaScript array of suggestions from the public
        /// contacts and every contact folder, sorted and with repeated neighbours dropped. The
        /// contact source and folder list are created once and cached in session for later
        /// requests. Any exception is swallowed, and the page then has no suggestion array.
        /// </summary>
        private void AddContactsArrayToPage()
        {
            try
            {
                IMailAPI_NET.UserData userData;
                IContactSource contactSource;

                // Setup the Contact Database
                if (Session["contactSource"] == null)
                {
                    if (Session["User"] == null)
                    {
                        // Without a user record there is nothing to load contacts for, so the user
                        // is sent to log out.
                        Response.Redirect("Logout.aspx");
                    }

                    userData = (IMailAPI_NET.UserData)Session["User"];
                    contactSource = new WgsContactSource(userData);
                    Session["contactSource"] = contactSource;
                }

                IContactSource cs = (IContactSource)Session["contactSource"];

                if (cs == null)
                {
                    Response.Redirect("logout.aspx");
                }

                ArrayList alContactFolders = null;

                if (Session["contactfolders"] != null)
                {
                    alContactFolders = (ArrayList)Session["contactfolders"];
                }
                else
                {
                    // The folder list is read once and cached in session.
                    alContactFolders = cs.getFolders();
                    Session["contactfolders"] = alContactFolders;
                }

                ArrayList alAllContacts = new ArrayList();

                // Public contacts go in first, with a null folder.
                if (cs.publicContactsExist()) // Then the public contacts are present as well and must be included 
                {
                    LoadAddressesInArraylist(cs, null, alAllContacts);
                }

                foreach (IContactFolder folder in alContactFolders)
                {
                    LoadAddressesInArraylist(cs, folder, alAllContacts);
                }

                alAllContacts.TrimToSize();

                // Sorting here to allow removal of duplicate entries below.
                alAllContacts.Sort();

                StringBuilder sb = new StringBuilder();
                sb.Append("var sContacts = [");

                // Strip any duplicate entries...
                string previousEntry = string.Empty;
                string currentEntry;

                for (int i = 0; i < alAllContacts.Count; i++)
                {
                    currentEntry = alAllContacts[i].ToString();

                    if (currentEntry.Length > 0)
                    {
                        if (previousEntry.ToLower() != currentEntry.ToLower())
                        {
                            if (i > 0)
                            {
                                sb.Append(",");
                            }
                            sb.AppendFormat("'{0}'", currentEntry);
                        }

                        // must be set outside of IF above so it gets updated
                        // exactly once per loop iteration.
                        previousEntry = currentEntry;
                    }
                }
                sb.Append("];");
                // Syntax: RegisterClientScript(script_id, javascript_code);
                ClientScript.RegisterClientScriptBlock(GetType(), "AutoSuggestContacts",
                                                        sb.ToString(), true);

            } catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets every visible label, button and tooltip from the resource strings for the current
        /// UI culture. It runs first in Page_Load, so later code sees localized text and a filled
        /// charset list.
        /// </summary>
        private void LocalizePageText()
        {
            lbAddFile.Text = ResourceText.GetString("lbAddFile");

            lblNewMsg.Text = ResourceText.GetString("lblNewMsg");

            btnHtmlTo.Value = ResourceText.GetString("btnHtmlTo");
            btnHtmlCc.Value = ResourceText.GetString("btnHtmlCc");
            btnHtmlBcc.Value = ResourceText.GetString("btnHtmlBcc");
            btnOptionsDone.Value = ResourceText.GetString("btnDone");

            lnkSend.Text = ResourceText.GetString("lnkSend");
            lnkSend.ToolTip = ResourceText.GetString("ttSend");

            lnkCancel.Text = ResourceText.GetString("lnkCancel");
            lnkCancel.ToolTip = ResourceText.GetString("ttCancel");

            lnkSaveDraft.Text = ResourceText.GetString("lnkSaveDraft");
            lnkSaveDraft.ToolTip = ResourceText.GetString("ttSaveDraft");

            lnkAddAttachment.Text = ResourceText.GetString("lnkAddAttachment");
            lnkAddAttachment.ToolTip = ResourceText.GetString("ttAddAttachment");

            chkShowCc.ToolTip = ResourceText.GetString("chkShowCcTT");
            chkShowCc.Text = ResourceText.GetString("chkShowCc");

            chkShowBcc.ToolTip = ResourceText.GetString("chkShowBccTT");
            chkShowBcc.Text = ResourceText.GetString("chkShowBcc");

            chkPlainText.ToolTip = ResourceText.GetString("chkPlainTextTT");
            chkPlainText.Text = ResourceText.GetString("chkPlainText");

            chkSaveSent.ToolTip = ResourceText.GetString("chkSaveSentTT");
            chkSaveSent.Text = ResourceText.GetString("chkSaveSent");

            lblSubject.Text = ResourceText.GetString("lblSubjectLabel");

            lblFileToAttach.Text = ResourceText.GetString("lblFileToAttach");

            lblAttachments.Text = ResourceText.GetString("lblAttachments");
            lblEncodingText.Text = ResourceText.GetString("lblEncodingText");

            // The charset list is filled only when empty. On postbacks, view state restores the
            // items and the selection, so refilling would duplicate them. Item values are charset
            // names, later used as the message CharSet.
            if (drpMessageCharset.Items.Count == 0)
            {
                drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("UTF8Friendly"),
                                                        "UTF-8"));
                drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("EnglishFriendly"),
                                                        "US-ASCII"));
                drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("WestEuropeFriendly"),
                                                        "ISO-8859-15"));
                drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("ChineseTraditionalFriendly"),
                                                        "BIG5"));
                drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("ChineseSimplifiedFriendly"),
                                                        "GB2312"));
                drpMessageCharset.Items.Add(new ListItem(ResourceText.GetString("JapaneseFriendly"),
                                                        "ISO-2022-JP"));
            }

        }




        /// <summary>
        /// Initialize the Add Contact checkbox based on the user's
        /// preference setting in Options and build the text contact text
        /// based upon the available contact sources (folders)
        /// </summary>
        private void SetupSaveRecipients()
        {
            // Reads the contact source that AddContactsArrayToPage cached in session. When
            // suggestions are off and nothing was cached, the options below stay as they are and
            // only the tooltip is set.
            IContactSource contactSource = (IContactSource)Session["contactSource"];
            if (contactSource != null)
            {
                StringBuilder sb = new StringBuilder();
                ArrayList folders = contactSource.getWriteableFolders();
                string folderName = string.Empty;

                // One writeable folder: the dropdown still gets its single item, whose value is
                // read on send, but it is hidden and the checkbox text names the folder.
                if (folders.Count == 1)
                {
                    // Note: this ID is an empty string if it is for Public Contacts
                    IContactFolder folder = (IContactFolder)folders[0];
                    if (folder != null)
                    {
                        StringBuilder listText = new StringBuilder(folder.Name);
                        if (folder.Shared && folder.Owner != null && folder.Owner.Length > 0)
                        {
                            listText.AppendFormat(" ({0})", folder.Owner);
                        }
                        drpContactFolders.Items.Add(new ListItem(listText.ToString(), folder.Id.ToString()));
                    }

                    // we can only save contacts to one folder so no point in showing the drop down
                    // change checkbox text to advertise where the contact will be saved
                    folderName = folder.Name;
                    // A folder named 'contacts' (any case, surrounding spaces ignored) is shown by
                    // its localized name.
                    if (folderName.ToLower().Trim() == "contacts") // the generic default folder
                    {
                        folderName = ResourceText.GetString("Contacts");
                    }
                    sb.AppendFormat("{0} {1}", ResourceText.GetString("chkSaveRecipCompose"), folderName);
                    chkSaveRecip.Text = sb.ToString();
                    drpContactFolders.Visible = false;
                }
                else if (folders.Count > 1)
                {
                    // populate the drop down list;  We can only save contacts to one folder (for now)
                    // use the default value, "Contacts", except for the Public Contacts folder (ID == "")
                    // use "0" as the hidden ID value for the public contacts folder
                    for (int i = 0; i < folders.Count; i++)
                    {
                        // Several writeable folders: each becomes a dropdown item valued by folder
                        // id, with the owner in parentheses for shared folders that have one.
                        IContactFolder folder = (IContactFolder)folders[i];
                        if (folder != null)
                        {
                            folderName = folder.Name;
                            if (folderName.ToLower().Trim() == "contacts") // the generic default folder
                            {
                                folderName = ResourceText.GetString("Contacts");
                            }
                            StringBuilder listText = new StringBuilder(folderName);
                            if (folder.Shared && folder.Owner != null && folder.Owner.Length > 0)
                            {
                                listText.AppendFormat(" ({0})", folder.Owner);
                            }
                            drpContactFolders.Items.Add(new ListItem(listText.ToString(), folder.Id.ToString()));
                        }
                    }
                    // The first folder is preselected.
                    drpContactFolders.SelectedIndex = 0;
                    // advertise checkbox as a generic save as contact
                    chkSaveRecip.Text = ResourceText.GetString("chkSaveRecipCompose");
                }
                else
                {
                    // No writeable folder: the option is hidden entirely.
                    chkSaveRecip.Visible = false;
                    drpContactFolders.Visible = false;
                }
            }
            chkSaveRecip.ToolTip = ResourceText.GetString("chkSaveRecipTT");
            return;
        }



        /// <summary>
        /// Registers an alert under a fixed key. ClientScriptManager ignores a second block with
        /// the same type and key, so only the first alert of a request is shown. Reserved
        /// JavaScript characters are escaped first because the text goes inside single quotes.
        /// </summary>
        private void DisplayJavascriptAlert(string sMessage)
        {
            StringBuilder jsString = new StringBuilder();
            sMessage = Utility.HandleJavascriptReservedChars(sMessage);
            jsString.AppendFormat("alert('{0}')", sMessage);
            jsString.Append(Environment.NewLine);
            ClientScript.RegisterClientScriptBlock(this.GetType(), "DisplayScriptAlert", jsString.ToString(), true);
        }

        /// <summary>
        /// Shows the alert and also defines the client variable bUseUTF8 = true. Both
        /// CharsetException handlers use this when the chosen charset cannot encode the message.
        /// </summary>
        private void DisplayJavascriptUTF8Alert(string sMessage)
        {
            DisplayJavascriptAlert(sMessage);
            StringBuilder useUTF8 = new StringBuilder();
            useUTF8.AppendFormat("var bUseUTF8 = true;");
            useUTF8.Append(Environment.NewLine);
            ClientScript.RegisterClientScriptBlock(this.GetType(), "DisplayScriptUTF8Alert", useUTF8.ToString(), true);
        }


        /// <summary>
        /// Generates the client function that toggles the attachment area. Opening shows the
        /// controls and sets hdnAttachmentClicked to 'true'. Closing is refused with an alert while
        /// the file-path label still lists files; otherwise it hides the area and sets the flag to
        /// 'false'.
        /// </summary>
        private string ShowAttachControlDivScript()
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append("<script language=\"javascript\">");
            sb.Append(Environment.NewLine);
            sb.Append("function ShowAttachControlDiv()");
            sb.Append(Environment.NewLine);
            sb.Append("{");
            sb.Append(Environment.NewLine);
            // The script finds elements by literal ids, so these must match the rendered client
            // ids of the controls.
            sb.Append("\tif (document.getElementById('attachControlDiv').style.display == \"none\")");
            sb.Append(Environment.NewLine);
            sb.Append("\t{");
            sb.Append(Environment.NewLine);
            sb.Append("\t\tdocument.getElementById('attachControlDiv').style.display = \"block\";");
            sb.Append(Environment.NewLine);
            sb.Append("\t\tdocument.getElementById('lblFilePathDiv').style.display = \"none\";");
            sb.Append(Environment.NewLine);
            sb.Append("\t\tdocument.getElementById('hdnAttachmentClicked').value = \"true\";");
            sb.Append(Environment.NewLine);
            sb.Append("\t\treturn false;");
            sb.Append(Environment.NewLine);
            sb.Append("\t}");
            sb.Append(Environment.NewLine);
            sb.Append("\telse");
            sb.Append(Environment.NewLine);
            sb.Append("\t{");
            sb.Append(Environment.NewLine);

            // if user changed their mind about adding attachments, and they are already added (user selected
            // some from the file dialog), don't let them hide the attachment controls without at least
            // making them take action to make sure the user doesn't miss the fact that the attached
            // files will NOT be attached to the message.

            sb.Append("\t\tif (document.getElementById('lblFilePath').innerHTML != '')");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t{");
            sb.Append(Environment.NewLine);
            sb.AppendFormat("\t\t\talert('{0}');", Utility.HandleJavascriptReservedChars(ResourceText.GetString("FilesAttachedActionMsg")));
            sb.Append(Environment.NewLine);
            sb.Append("\t\t\treturn false;");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t}");
            sb.Append(Environment.NewLine);
            sb.Append("\t\tdocument.getElementById('attachControlDiv').style.display = \"none\";");
            sb.Append(Environment.NewLine);
            sb.Append("\t\tdocument.getElementById('lblFilePathDiv').style.display = \"none\";");
            sb.Append(Environment.NewLine);
            sb.Append("\t\tdocument.getElementById('hdnAttachmentClicked').value = \"false\";");
            sb.Append(Environment.NewLine);
            sb.Append("\t\treturn false;");
            sb.Append(Environment.NewLine);
            sb.Append("\t}");
            sb.Append(Environment.NewLine);
            sb.Append("}");
            sb.Append(Environment.NewLine);
            sb.Append("</script>");

            return sb.ToString();
        }

        /// <summary>
        /// Generates CheckForFileSelection. It alerts and returns false when the file input is
        /// empty; otherwise it returns true and lets the Add button post back.
        /// </summary>
        private string CheckForFileSelectionScript()
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append("<script language=\"javascript\">");
            sb.Append(Environment.NewLine);
            sb.Append("function CheckForFileSelection()");
            sb.Append(Environment.NewLine);
            sb.Append("{");
            sb.Append(Environment.NewLine);
            sb.Append("\tif(document.getElementById('htmlInputFile').value == \"\")");
            sb.Append(Environment.NewLine);
            sb.Append("\t{");
            sb.Append(Environment.NewLine);
            sb.AppendFormat("\t\talert('{0}');", Utility.HandleJavascriptReservedChars(ResourceText.GetString("FilesToAttachMsg")));
            sb.Append(Environment.NewLine);
            sb.Append("\u00A0\t\t\treturn false;");
            sb.Append(Environment.NewLine);
            sb.Append("\t}");
            sb.Append(Environment.NewLine);
            sb.Append("\telse");
            sb.Append(Environment.NewLine);
            sb.Append("\t{");
            sb.Append(Environment.NewLine);
            sb.Append("\t\treturn true;");
            sb.Append(Environment.NewLine);
            sb.Append("\t}");
            sb.Append(Environment.NewLine);
            sb.Append("}");
            sb.Append(Environment.NewLine);
            sb.Append("</script>");

            return sb.ToString();
        }

        /// <summary>
        /// Generates ValidateData for the Send link. When all three address boxes exist and are
        /// empty, it alerts, focuses To and returns false. Then the shared EnsureFileAttached check
        /// runs, and only after both pass does it set hdnSendClicked, call PrepareSend and return
        /// true to allow the postback.
        /// </summary>
        private string ValidateDataScript()
        {
            StringBuilder sb = new StringBuilder("");
            // Begin JavaScript code
            sb.Append("<script language=\"javascript\">");
            sb.Append(Environment.NewLine);
            sb.Append("function ValidateData()");
            sb.Append(Environment.NewLine);
            sb.Append("{");
            sb.Append(Environment.NewLine);
            // To, CC, BCC fields are visible (regardless of whether user completed them or not)
            sb.Append("\tif ((document.getElementById(\"txtTo\") !=null) &&");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t(document.getElementById(\"txtTo\")!= \"undefined\") &&");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t(document.getElementById(\"txtCC\") !=null) &&");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t(document.getElementById(\"txtCC\")!= \"undefined\") &&");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t(document.getElementById(\"txtBCC\") !=null) &&");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t(document.getElementById(\"txtBCC\")!= \"undefined\"))");
            sb.Append(Environment.NewLine);
            sb.Append("\t{");
            sb.Append(Environment.NewLine);
            // To, CC, BCC fields are blank
            sb.Append("\t\tif ((document.getElementById(\"txtTo\").value == \"\") &&");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t\t(document.getElementById(\"txtCC\").value == \"\") &&");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t\t(document.getElementById(\"txtBCC\").value == \"\"))");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t{");
            sb.Append(Environment.NewLine);
            sb.AppendFormat("\t\t\talert('{0}');", Utility.HandleJavascriptReservedChars(ResourceText.GetString("AtLeastOneRecipientMsg")));
            sb.Append(Environment.NewLine);
            sb.Append("\t\t\tdocument.getElementById('txtTo').focus();");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t\treturn false;");
            sb.Append(Environment.NewLine);
            sb.Append("\t\t}");
            sb.Append(Environment.NewLine);
            sb.Append("\t}");
            sb.Append(Environment.NewLine);

            // Inserted inside the function body, so its return false ends ValidateData before
            // hdnSendClicked is set.
            sb.Append(EnsureFileAttached());

            sb.Append("\tdocument.getElementById('hdnSendClicked').value = 'true';");
            sb.Append(Environment.NewLine);

            // the nextline removes the need to go to a cycle
            // to the server when sending the message in to create a new
            // total list of addresses from within the hidden fields which is 
            // still too cumbersome given that the server will also expect 
            // an updated FROM fld and subject lines.  This is a farily 
            // clean way to do the task.
            sb.Append("\tPrepareSend();"); // Javascript must include "()" elements.
            sb.Append(Environment.NewLine);
            sb.Append("\treturn true;");
            sb.Append(Environment.NewLine);
            sb.Append("\t}");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            // End JavaScript code 
            sb.Append("</script>");

            return sb.ToString();
        }


        /// <summary>
        /// Returns a fragment, not a whole function, shared by ValidateData and ValidateDraftData.
        /// If the file input still holds a path the user has not added, it alerts and returns
        /// false, because a chosen file is attached only when the Add button posts it.
        /// </summary>
        private string EnsureFileAttached()
        {
            StringBuilder sb = new StringBuilder("");
            sb.Append("\tif(document.getElementById('htmlInputFile').value != \"\")");
            sb.Append(Environment.NewLine);
            sb.Append("\t{");
            sb.Append(Environment.NewLine);
            sb.AppendFormat("\talert('{0}');", Utility.HandleJavascriptReservedChars(ResourceText.GetString("InOrderToAttachMsg")));
            sb.Append(Environment.NewLine);
            sb.Append("\t\t\t\t\t\treturn false;");
            sb.Append(Environment.NewLine);
            sb.Append("\t}");
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }


        /// <summary>
        /// Generates ValidateDraftData, which runs only the unadded-file check, so a draft can be
        /// saved without any recipient.
        /// </summary>
        private string ValidateDraftDataScript()
        {
            StringBuilder sb = new StringBuilder("");
            // Begin JavaScript code
            sb.Append("<script language=\"javascript\">");
            sb.Append(Environment.NewLine);
            sb.Append("function ValidateDraftData()");
            sb.Append(Environment.NewLine);
            sb.Append("{");
            sb.Append(Environment.NewLine);

            sb.Append(EnsureFileAttached());
            sb.Append("\treturn true;");
            sb.Append(Environment.NewLine);
            sb.Append("}");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            // End JavaScript code
            sb.Append("</script>");

            return sb.ToString();
        }



        /// <summary>
        /// Emits aLocalStrings, an array of [key, text] pairs for the client-side text lookup. It
        /// holds one pair: the options header text under 'divOptionsText'.
        /// </summary>
        private void BuildLanguageArray()
        {
            // Build JavaScript resource array string to send to the
            // client side ResourceText.GetString() function defined
            // in ../script/utility.js
            StringBuilder sb = new StringBuilder();
            sb.Append("var aLocalStrings = [");
                sb.AppendFormat("['divOptionsText', '{0}']",
                    Utility.HandleJavascriptReservedChars(ResourceText.GetString("OptionsHeaderText")));

            sb.Append("];");
            sb.Append(Environment.NewLine);
            ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientSideResourceArray", sb.ToString(), true);
        }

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
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }


        #endregion

        /// <summary>
        /// Writes a script that focuses the control on window load, addressing it as
        /// document.&lt;form id&gt;['&lt;unique id&gt;']. The walk up the parent chain requires the
        /// control to sit inside an HtmlForm; outside one, the walk reaches null and throws.
        /// </summary>
        private void SetFocus(Control control)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<script language='javascript'>" + Environment.NewLine);
            sb.Append("<!--" + Environment.NewLine);
            sb.Append("function SetFocus() {" + Environment.NewLine);
            sb.Append("\tdocument.");

            Control current = control.Parent;
            while (!(current is HtmlForm))
                current = current.Parent;

            sb.Append(current.ClientID);
            sb.Append("['");
            sb.Append(control.UniqueID);
            sb.Append("'].focus();" + Environment.NewLine);
            sb.Append("}" + Environment.NewLine);
            sb.Append("window.onload = SetFocus;" + Environment.NewLine);

            sb.Append("// -->" + Environment.NewLine);
            sb.Append("</script>");

            // Registered under the fixed key 'SetFocus', so only one control per request can get
            // the focus script.
            control.Page.RegisterClientScriptBlock("SetFocus", sb.ToString());
        }

        /// <summary>
        /// Picks the compose mode from the Action request value after lower-casing and trimming;
        /// 'ReplyAll ' runs ReplyAll. Each mode loads the source message named by hdnFolder and
        /// hdnSeqnum. No action leaves the blank new message.
        /// </summary>
        public void LoadComposePane()
        {
            string sAction = string.Empty;
            if (Request["Action"] != null)
                sAction = Request["Action"];

            if (sAction != null && sAction != string.Empty)
            {
                sAction = sAction.ToLower().Trim();

                switch (sAction)
                {
                    case "reply":
                        Reply();
                        SetFocusOnBodyField();
                        break;
                    case "replyall":
                        ReplyAll();
                        SetFocusOnBodyField();
                        break;
                    case "forward":
                        Forward();
                        SetFocusOnToField();
                        break;
                    case "draft":
                        Draft();
                        SetFocusOnBodyField();
                        break;
                    default:
                        // leave focus on To field on initial display
                        SetFocusOnToField();
                        break;
                }
            }
        }

        private void SetFocusOnToField()
        {
        }

        private void SetFocusOnBodyField()
        {
        }

        /// <summary>
        /// Empties the recipient, subject and body controls and their hidden copies, and replaces
        /// the session attachment list with a new empty one. The try around Clear absorbs the
        /// exception raised when no list is in session yet, as on a session's first compose page.
        /// </summary>
        private void ClearAllFields()
        {
            txtTo.Text = string.Empty;
            txtCC.Text = string.Empty;
            txtBCC.Text = string.Empty;
            txtSubject.Text = string.Empty;
            txtMessage.Text = string.Empty;

            hdnTo.Value = string.Empty;
            hdnCc.Value = string.Empty;
            hdnBcc.Value = string.Empty;
            hdnSubject.Value = string.Empty;

            if (txtPlainText.Text.Length > 0)
            {
                txtPlainText.Text = string.Empty;
            }

            try
            {
                _fileList.Clear();
            }
            catch
            {
            }
            // Setting the property to null and then writing a new list to the same session key
            // leaves an empty list in session.
            _fileList = null;
            Session["fList"] = new ArrayList();
        }

        /// <summary>
        /// Discards the compose state and returns the user. With hdnHome set it goes to the home
        /// page; otherwise it goes to the message list for hdnFolder, with or without preview per
        /// show_preview_message. In a separate window no redirect is issued, since the client
        /// onclick has already closed the window.
        /// </summary>
        protected void lnkCancel_Click(object sender, EventArgs e)
        {
            ClearAllFields();
            if (hdnHome.Value != "")
            {
                Response.Redirect("Home.aspx");
            }
            else if (hdnCloseWindow.Value != "true")
            {
                if (Session["show_preview_message"] != null &&
                    Session["show_preview_message"].ToString().ToLower() == "false")
                {
                    // The folder name is URL-encoded; 'My Folder' becomes 'My+Folder'.
                    Response.Redirect("MsgList.aspx?Folder=" + EncodeQueryValue(hdnFolder.Value));
                }
                else
                {
                    Response.Redirect("MsgListWPreview.aspx?Folder=" + EncodeQueryValue(hdnFolder.Value));
                }
            }

        }

        /// <summary>
        /// Builds a new message from the hidden fields, the editor and the pending attachments, and
        /// appends it to Drafts, creating that folder if needed. Unlike sending, addresses are
        /// parsed without the list and address checks, so incomplete drafts can be saved. A draft
        /// opened from Drafts has its old copy deleted after the new one is stored. The response
        /// then carries scripts that update the folder list and move on.
        /// </summary>
        protected void lnkSaveDraft_Click(object sender, EventArgs e)
        {
            try
            {
                // A new message replaces the session one, so nothing from an earlier load carries
                // into the draft.
                _message = new NimMessage();

                // The user record and mail source come from session; the mail source may be
                // absent, and the folder work below then does not run.
                IMailAPI_NET.UserData userData = (IMailAPI_NET.UserData)Session["User"];
                IMailSource mailSource = (IMailSource)Session["mailSource"];



                // The call to GetFolder() will update the QuotaUsed attribute
                string drafts = userData.Name + "/Drafts";
                // Drops the cached Drafts entry, keyed by user name, so the next lookup reads
                // current data.
                if (System.Web.HttpContext.Current.Cache[drafts] != null)
                {
                    Cache.Remove(drafts);
                }

                // Mail client must send the date and time that the local machine has.
                // Note that it is intentional for date to be converted after the
                // message has been saved.
                DateTime dToday = DateTime.Now;
                TimeZone curTimeZone = TimeZone.CurrentTimeZone;
                // The server clock is converted to UTC using the server's time zone.
                _message.Date = curTimeZone.ToUniversalTime(dToday);

                // The charset to use for encoded text in To, From, CC, BCC, and Subject fields and Attachment filenames
                 _message.CharSet = drpMessageCharset.SelectedValue;


                // Initialize the email address.  Nothing really needed yet.. but this allows saving the
                // current selected charset and applying it using the custom API inherited from IAddress.
                _message.From=NimAddress.BuildFromAddress(userData, _message.CharSet);
                

                // Each non-empty hidden field is parsed with the chosen charset, and every parsed
                // address is added as given.
                if (hdnTo.Value.Length > 0)
                {
                    ArrayList toRecipients = NimAddress.ParseAddressList(hdnTo.Value, _message.CharSet);
                    for (int i = 0; i < toRecipients.Count; i++)
                    {
                        NimAddress address = (NimAddress)toRecipients[i];
                        _message.AddToAddress(address);
                    }
                }

                if (hdnCc.Value.Length > 0)
                {
                    ArrayList ccRecipients = NimAddress.ParseAddressList(hdnCc.Value, _message.CharSet);
                    for (int i = 0; i < ccRecipients.Count; i++)
                    {
                        NimAddress address = (NimAddress)ccRecipients[i];
                        _message.AddCcAddress(address);
                    }
                }

                if (hdnBcc.Value.Length > 0)
                {
                    ArrayList bccRecipients = NimAddress.ParseAddressList(hdnBcc.Value, _message.CharSet);
                    for (int i = 0; i < bccRecipients.Count; i++)
                    {
                        NimAddress address = (NimAddress)bccRecipients[i];
                        _message.AddBccAddress(address);
                    }
                }

                _message.Subject = hdnSubject.Value;

                // The HTML editor text is the default body; plain-text mode swaps in the plain
                // text box.
                string bodyString = txtMessage.Text;

                // Determine which type of message is being saved.
                _message.IsPlainText = chkPlainText.Checked;
                if (_message.IsPlainText)
                {
                    bodyString = txtPlainText.Text;
                }

                _message.Body = bodyString;

                // Add Each File to the Attachment List
                for (int i = 0; i < _fileList.Count; i++)
                {
                    // Null entries in the session list are skipped.
                    IAttachment attachment = (IAttachment)_fileList[i];
                    if (attachment != null)
                    {
                        _message.AddAttachment(attachment);
                    }
                }

                string folderName = "Drafts";

                if (mailSource != null)
                {
                    IMailFolder folder = mailSource.GetFolder(folderName);
                    // When Drafts is missing it is created and looked up again. A script then
                    // reloads the folder list: in the frame when inline, or in the opener, which
                    // then closes, in a separate window.
                    if (folder == null)
                    {
                        mailSource.CreateFolder(folderName);
                        folder = mailSource.GetFolder(folderName);
                        if (hdnCloseWindow.Value == "false")
                        {
                            Response.Write("<script language=\"javascript\">top.frames['folderlist'].location.replace(\"FolderList.aspx\");</script>");
                        }
                        else
                        {
                            Response.Write("<script language=\"javascript\">window.opener.top.frames['folderlist'].location.replace(\"FolderList.aspx\");window.close();</script>");
                        }
                    }

                    // folder should have been created if not found..
                    if (folder != null)
                    {
                        // Stored with the seen and draft flags, so it does not count as unread
                        // mail.
                        folder.AppendMessage("SEEN,DRAFT", null, _message.Content);

                        // A new draft raises the Drafts count by one. A draft saved from Drafts
                        // leaves the count alone, since the old copy is deleted below.
                        if (hdnFolder.Value.ToLower() != "drafts")
                        {
                            // This produces updateFolderCount('Drafts', 1, 1), because Drafts
                            // takes its total as the unread count.
                            Response.Write(UpdateFolderCounts(false, "Drafts", "0", "1"));
                            Response.Write(UpdateDiskSpaceInfo(true, _message.Content.Length, hdnCloseWindow.Value));
                        }
                    }
                }

                // Deleting after the append means a failed save leaves the old draft in place.
                if (hdnFolder.Value.ToLower() == "drafts")
                {
                    // When saving a draft we delete the existing draft once the new one is stored,
                    // so that the file modified date will reflect the updated time of the draft.
                    IMailFolder folder = mailSource.GetFolder(hdnFolder.Value);
                    folder.DeleteMessage(hdnSeqnum.Value);
                }

                ClearAllFields();

                // Inline mode navigates within the frame; a separate window reloads its opener and
                // closes itself.
                if (hdnCloseWindow.Value == "false")
                {
                    StringBuilder jScript = new StringBuilder();
                    if (Session["show_preview_message"] != null &&
                        Session["show_preview_message"].ToString().ToLower() == "false")
                    {
                        jScript.Append("<script language=\"javascript\" type=\"text/javascript\">");
                        jScript.Append(Environment.NewLine);
                        jScript.Append("parent.frames['folderlist'].SelectMailFolderByName('INBOX');");
                        jScript.Append(Environment.NewLine);
                        jScript.Append("location.replace('MsgList.aspx?Folder=");
                        jScript.Append(EncodeQueryValue(hdnFolder.Value));  // was PARENTFOLDER passed from IFRAME
                        jScript.Append("');");
                        jScript.Append(Environment.NewLine);
                        jScript.Append("</script>");
                        Response.Write(jScript.ToString());
                    }
                    else
                    {
                        // A PRIOR query value sends the user back to the home page.
                        if (Request.QueryString["PRIOR"] != null)
                        {
                            Response.Write("<script language=\"javascript\">location.replace('Home.aspx');</script>");
                        }
                        // else show a message that we saved so user may forgo having to go back to Draft to read their last item.
                        else
                        {
                            jScript.Append("<script language=\"javascript\" type=\"text/javascript\">");
                            jScript.Append(Environment.NewLine);
                            jScript.Append("location.replace('MsgListWPreview.aspx?Folder=");
                            jScript.Append(EncodeQueryValue(hdnFolder.Value));  // was PARENTFOLDER passed from IFRAME
                            jScript.Append("');");
                            jScript.Append(Environment.NewLine);
                            if (Request.QueryString["PRIOR"] != null)
                            {
                                jScript.Append("parent.frames['folderlist'].SelectMailFolderByName('INBOX');");
                                jScript.Append(Environment.NewLine);
                            }
                            jScript.Append("</script>");
                            jScript.Append(Environment.NewLine);
                            Response.Write(jScript.ToString());
                        }
                    }

                }
                else
                {
                    Response.Write("<script language=\"javascript\">window.opener.location.reload();window.close();</script>");
                }
            }
            catch (CharsetException)
            {
                // The selected charset cannot encode the draft, so the user is alerted and the
                // client UTF-8 flag is set.
                DisplayJavascriptUTF8Alert(ResourceText.GetString("emailInvalidCharsetDraft"));
            }
            catch (Exception ex)
            {
                throw new CustomException(ResourceText.GetString("SaveDraftError") + "\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns script that refreshes one folder's counts in the folder list, wrapped in script
        /// tags unless bExistsWithinScript says the caller is already inside a script. An empty
        /// folder name means the root, shown as '(Root)'. For Drafts the unread count is forced to
        /// the total, so ('Drafts', '0', '-1') emits updateFolderCount('Drafts', -1, -1). The
        /// counts are inserted as raw text and must be valid JavaScript numbers.
        /// </summary>
        private string UpdateFolderCounts(bool bExistsWithinScript,
                                          string sFolder,
                                          string sUnread,
                                          string sTotal)
        {
            StringBuilder sScript = new StringBuilder("");
            if (!bExistsWithinScript)
            {
                sScript.Append("<script language=\"javascript\">");
                sScript.Append(Environment.NewLine);
            }
            if (sFolder.Length == 0)
            {
                sFolder = "(Root)";
            }
            // special case where everything goes to Unread...
            if (sFolder.ToLower() == "drafts")
            {
                sUnread = sTotal;
            }

            // With compose_in '0', the opener's folder list is reloaded for the folder instead of
            // having its counts patched in place.
            if (Session["compose_in"] != null &&
                Session["compose_in"].ToString().ToLower() == "0")
            {
                // should we display the new message in the folder list
                // for pop3 seems we should because then the message would
                // display when the folder was updated before reloading it from 
                // the server clean
                sScript.Append("window.opener.top.frames['folderlist'].location.replace('FolderList.aspx?Folder=" + sFolder + "');");
            }
            else
            {
                sScript.Append("parent.frames['folderlist'].updateFolderCount('" + sFolder + "', " + sUnread + ", " + sTotal + ");");
            }
            sScript.Append(Environment.NewLine);
            if (!bExistsWithinScript)
            {
                sScript.Append("</script>");
                sScript.Append(Environment.NewLine);
            }
            return sScript.ToString();
        }

        /// <summary>
        /// Returns a script that calls updateDiskSpace in the folder-list frame with the addition
        /// flag and the size in bytes, reaching the frame through window.opener in a separate
        /// window. The flag is a .NET bool's text, so true arrives as 'True'.
        /// </summary>
        private string UpdateDiskSpaceInfo(bool bAddition,
                                           long msgSize,
                                           string sCloseWindow)
        {
            StringBuilder sb = new StringBuilder("");
            sb.Append("<script language=\"javascript\">");
            sb.Append(Environment.NewLine);
            string frameName = string.Empty;

            if (sCloseWindow == "false")
            {
                frameName = "top.frames['folderlist']";
            }
            else
            {
                frameName = "window.opener.top.frames['folderlist']";
            }

            if (Session["show_preview_message"] != null &&
                Session["show_preview_message"].ToString().ToLower() == "false")
            {
                sb.Append(frameName + ".updateDiskSpace('" + bAddition + "', " + msgSize + ");");
            }
            else
            {
                sb.Append(frameName + ".updateDiskSpace('" + bAddition + "', " + msgSize + ");");
            }
            sb.Append(Environment.NewLine);
            sb.Append("</script>");
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// URL-encodes a value for a query string used inside single-quoted script or a redirect.
        /// UrlEncode leaves the apostrophe alone, so it is mapped to %27 here; "Team's Mail"
        /// becomes 'Team%27s+Mail'. Null becomes an empty string.
        /// </summary>
        private static string EncodeQueryValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return HttpUtility.UrlEncode(value).Replace("'", "%27");
        }

        private string CleanUpAddressField(string sValue)
        {
            while (Utility.StringFindEx(sValue, "\r\n"))
            {
                sValue = Utility.StringReplaceEx(sValue, "\r\n", ", ");
            }
            while (Utility.StringFindEx(sValue, "  "))
            {
                sValue = Utility.StringReplaceEx(sValue, "  ", " ");
            }
            if (Utility.StringFindEx(sValue, ";"))
            {
                sValue = Utility.StringReplaceEx(sValue, ";", ",");
            }
            while (Utility.StringFindEx(sValue, " ,"))
            {
                sValue = Utility.StringReplaceEx(sValue, " ,", ",");
            }
            while (Utility.StringFindEx(sValue, ", "))
            {
                sValue = Utility.StringReplaceEx(sValue, ", ", ",");
            }
            while (Utility.StringFindEx(sValue, ",,"))
            {
                sValue = Utility.StringReplaceEx(sValue, ",,", ",");
            }
            return sValue;
        }

        private bool checkList(string list)
        {
            int numSpace = 0;
            int numComma = 0;
            int quoteCount = 0;
            char prev = '\x00';

            foreach (char istr in list)
            {
                // Quotes toggle between inside and outside, so the count is only ever 0 or 1.
                if ((istr == '"') && (quoteCount == 0))
                {
                    quoteCount++;
                }
                else if ((istr == '"') && (quoteCount > 0))
                {
                    quoteCount--;
                }

                if ((istr == ' ') && (prev != '"') && (quoteCount == 0))
                {
                    numSpace++;
                }
                if ((istr == ',') || (istr == ';'))
                {
                    numComma++;
                }
                prev = istr;
            }

            if ((numSpace == 0) && (numComma == 0)) //just one address
            {
                return true;
            }
            else if ((numSpace > 0) && (numComma == 0))
            {
                return false;
            }
            else if ((numSpace > 0) && (numComma > 0))
            {
                if (numSpace > numComma)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            // Reached when there are separators but no counted spaces, which passes.
            return true;
        }


        /// <summary>
        /// Validates the message, sends it and files it. An unadded file path, a bad recipient list
        /// or a bad address stops the send with a message, and no mail leaves. Contact saving
        /// happens per address, so addresses before an invalid one may already be saved. After a
        /// successful send it can store a copy in Sent, removes a source draft, flags a replied-to
        /// message as answered and redirects to the success page.
        /// </summary>
        protected void lnkSend_Click(object sender, EventArgs e)
        {
            // We look to see if a file has been referenced in the File Attachment control, 
            // but not actually added to the file list.
            if (htmlInputFile.Value != "") // user specified a file and did not like Add to list ??
            {
                // Server-side repeat of the client EnsureFileAttached check.
                lblError1.Text = ResourceText.GetString("FileNotAttachedMsg");
                return;
            }

            // The message is built from scratch, dropping the source message loaded for a reply;
            // the answered flag therefore relies on hdnFolder and hdnSeqnum.
            _message = new NimMessage();

            IMailAPI_NET.UserData userData = (IMailAPI_NET.UserData)Session["User"];
            IMailSource mailSource = (IMailSource)Session["mailSource"];


            // Mail client must send the date and time that the local machine has.
            // Note: it is intenal for the date to be converted after the message is saved..
            DateTime dToday = DateTime.Now;
            TimeZone curTimeZone = TimeZone.CurrentTimeZone;
            _message.Date = curTimeZone.ToUniversalTime(dToday);

            // The charset to use for encoded text in To, From, CC, BCC, and Subject fields and Attachment filenames
            _message.CharSet = drpMessageCharset.SelectedValue;

            // Initialize the email address.  Nothing really needed yet.. but this allows saving the
            // current selected charset and applying it using the custom API inherited from IAddress.
            _message.From = NimAddress.BuildFromAddress(userData, _message.CharSet);
            
            
            if (hdnTo.Value.Length > 0)
            {
                // Cleanup runs before checkList so its space and comma counts see the normalized
                // list.
                string finalList = CleanUpAddressField(hdnTo.Value);
                if (checkList(finalList))
                {
                    ArrayList toRecipients = NimAddress.ParseAddressList(finalList, _message.CharSet);
                    for (int i = 0; i < toRecipients.Count; i++)
                    {
                        NimAddress address = (NimAddress)toRecipients[i];
                        // Each parsed address must pass the address-spec check. The first failure
                        // alerts with that address in place of <token> and returns.
                        if (NimAddress.ValidateAddressSpec(address.EmailAddress))
                        {
                            _message.AddToAddress(address);
                            if (chkSaveRecip.Checked) // save recipient as an email contact
                            {
                                IContactSource contactSource = (IContactSource)Session["contactSource"];
                                // The target contact folder is the dropdown value, read as an
                                // integer folder id.
                                NimHelper.AddRecipientToContact(ref contactSource, address, Convert.ToInt32(drpContactFolders.SelectedValue));
                            }
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(ResourceText.GetString("invalidAddressSpec"));
                            DisplayJavascriptAlert(sb.ToString().Replace("<token>", address.EmailAddress));

                            return;
                        }
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ResourceText.GetString("invalidRecipientList"));
                    // A list that fails checkList alerts with the localized field name, here To,
                    // in place of <token>.
                    DisplayJavascriptAlert(sb.ToString().Replace("<token>", ResourceText.GetString("BodyHeaderTo")));
                    return;
                }
            }

            if (hdnCc.Value.Length > 0)
            {

                string finalList = CleanUpAddressField(hdnCc.Value);
                if (checkList(finalList))
                {
                    ArrayList ccRecipients = NimAddress.ParseAddressList(finalList, _message.CharSet);
                    for (int i = 0; i < ccRecipients.Count; i++)
                    {
                        NimAddress address = (NimAddress)ccRecipients[i];
                        if (NimAddress.ValidateAddressSpec(address.EmailAddress))
                        {
                            _message.AddCcAddress(address);
                            if (chkSaveRecip.Checked) // save recipient as an email contact
                            {
                                IContactSource contactSource = (IContactSource)Session["contactSource"];
                                NimHelper.AddRecipientToContact(ref contactSource, address, Convert.ToInt32(drpContactFolders.SelectedValue));
                            }
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(ResourceText.GetString("invalidAddressSpec"));
                            DisplayJavascriptAlert(sb.ToString().Replace("<token>", address.EmailAddress));
                            return;
                        }
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ResourceText.GetString("invalidRecipientList"));
                    DisplayJavascriptAlert(sb.ToString().Replace("<token>", ResourceText.GetString("BodyHeaderCc")));
                    return;
                }
            }

            if (hdnBcc.Value.Length > 0)
            {

                string finalList = CleanUpAddressField(hdnBcc.Value);
                if (checkList(finalList))
                {
                    ArrayList bccRecipients = NimAddress.ParseAddressList(finalList, _message.CharSet);
                    for (int i = 0; i < bccRecipients.Count; i++)
                    {
                        NimAddress address = (NimAddress)bccRecipients[i];
                        if (NimAddress.ValidateAddressSpec(address.EmailAddress))
                        {
                            _message.AddBccAddress(address);
                            if (chkSaveRecip.Checked) // save recipient as an email contact
                            {
                                IContactSource contactSource = (IContactSource)Session["contactSource"];
                                NimHelper.AddRecipientToContact(ref contactSource, address, Convert.ToInt32(drpContactFolders.SelectedValue));
                            }
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(ResourceText.GetString("invalidAddressSpec"));
                            DisplayJavascriptAlert(sb.ToString().Replace("<token>", address.EmailAddress));
                            return;
                        }
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ResourceText.GetString("invalidRecipientList"));
                    DisplayJavascriptAlert(sb.ToString().Replace("<token>", ResourceText.GetString("BodyHeaderBcc")));
                    return;
                }
            }

            _message.Subject = hdnSubject.Value;

            // Initialize the message text string with the correct message content.
            string bodyString = txtMessage.Text;

            // Determine which type of message is being sent.
            _message.IsPlainText = chkPlainText.Checked;
            if (_message.IsPlainText)
            {
                // In plain-text mode, HTML-encoded tags are removed: an '&lt;'...'&gt;' span whose
                // inner characters are letters, digits, whitespace or the listed punctuation is
                // deleted. '&lt;b&gt;Hi&lt;/b&gt;' becomes 'Hi'. The result becomes both Body and
                // PlainText.
                bodyString = txtPlainText.Text;

                //*** Strip HTML tags from Plain-Text content
                bodyString = System.Text.RegularExpressions.Regex.Replace(bodyString, @"(&lt;[a-zA-Z0-9\s/=\-"";:\(\)\}\{\.,@!'\*]*&gt;)",
                    string.Empty,
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                _message.Body = bodyString;
                _message.PlainText = bodyString;
            }
            else
            {
                // Fix targeted for non-Win IE, Gecko-based browsers.  These browsers
                // were rendering &nbsp; HTML character code (160) as entity code (194).
                // This caused the ``?'' character to appear in place of indented spaces
                // seen in the user's email client.  Since IMail Server appears to be
                // sending them using the proper message charset setting, this puts the
                // burden on the CuteEditor client to render these correctly.
                if (string.Compare(_message.CharSet, "us-ascii", true) == 0)
                {
                    StringBuilder sb = new StringBuilder();
                    int iChar = 0;
                    for (iChar = 0; iChar < bodyString.Length; iChar++)
                    {
                        if (bodyString[iChar] == (char)160)
                        {
                            sb.Append("&nbsp;");
                        }
                        else
                        {
                            sb.Append(bodyString[iChar]);
                        }
                    }
                    _message.Body = sb.ToString();

                    //*** The same conversion may need to happen for the plain-text version
                    //*** of the message as well.
                    StringBuilder sb2 = new StringBuilder();
                    string sUnformattedString = txtMessage.PlainText;
                    for (int iChar2 = 0; iChar2 < sUnformattedString.Length; iChar2++)
                    {
                        if (sUnformattedString[iChar2] == (char)160)
                        {
                            sb2.Append(' ');
                        }
                        else
                        {
                            sb2.Append(sUnformattedString[iChar2]);
                        }
                    }

                    _message.PlainText = sb2.ToString();
                }
                else
                {
                    // Other charsets keep the editor's HTML and its own plain-text rendering
                    // unchanged.
                    _message.Body = bodyString;
                    _message.PlainText = txtMessage.PlainText;
                }
            }


            for (int i = 0; i < _fileList.Count; i++)
            {
                IAttachment attachment = (IAttachment)_fileList[i];
                if (attachment != null)
                {
                    _message.AddAttachment(attachment);
                }
            }

            try
            {
                // Send returns the raw message bytes, which serve both the Sent copy and the
                // disk-space update.
                byte[] msg = _message.Send(userData);

                // When editing a draft, it is removed only after a successful send.
                if (hdnFolder.Value.ToLower() == "drafts")
                {
                    // If we were in the Drafts folder we need to delete it after a successful send.
                    IMailFolder folder = mailSource.GetFolder(hdnFolder.Value);
                    folder.DeleteMessage(hdnSeqnum.Value);
                }

                // the call to GetFolder() will update the QuotaUsed attribute						
                if (chkSaveSent.Checked && mailSource != null)
                {
                    string folderName = "Sent";
                    IMailFolder folder = mailSource.GetFolder(folderName);
                    if (folder == null)
                    {
                        mailSource.CreateFolder(folderName);
                        folder = mailSource.GetFolder(folderName);

                        // A newly created Sent folder is added to the folder list, in the frame or
                        // in the opener.
                        if (hdnCloseWindow.Value == "false")
                        {
                            Response.Write("<script language=\"javascript\">top.frames['folderlist'].AddSentFolder();</script>");
                        }
                        else
                        {
                            Response.Write("<script language=\"javascript\">window.opener.top.frames['folderlist'].AddSentFolder();</script>");
                        }
                    }

                    // folder should have been created if not found..
                    if (folder != null)
                    {
                        folder.AppendMessage("SEEN", null, msg);
                    }

                    // Disk usage is updated only when Sent saving is on.
                    Response.Write(UpdateDiskSpaceInfo(true, msg.Length, hdnCloseWindow.Value));
                }

                // if the sent message is a draft message, then update the parents folder message count
                // since we do not retransmit draft messages.
                if (hdnFolder.Value.ToLower() == "drafts")
                {
                    // The Drafts count drops by one, giving updateFolderCount('Drafts', -1, -1).
                    Response.Write(UpdateFolderCounts(false, "Drafts", "0", "-1"));
                }

                if (hdnAnswered.Value.ToLower() == "true")
                {
                    IMailFolder folder = mailSource.GetFolder(hdnFolder.Value);
                    // hdnSeqnum must hold a number here; it came with the reply request.
                    folder.UpdateMessage(uint.Parse(hdnSeqnum.Value), null, "ANSWERED");
                }

                ClearAllFields();
                // The success page receives the window mode so it can close a separate window.
                Response.Write("<script language=\"javascript\">location.replace('SuccessMsg.aspx?closewindow=" + EncodeQueryValue(hdnCloseWindow.Value) + "');</script>");

            }
            catch (CharsetException)
            {
                DisplayJavascriptUTF8Alert(ResourceText.GetString("emailInvalidCharsetSend"));
            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(ResourceText.GetString("emailSendError"));
                sb.Append(ex.Message);
                // Other send failures show the localized prefix plus the exception message and
                // leave the form filled for another try.
                DisplayJavascriptAlert(sb.ToString());
            }
        }


        /// <summary>
        /// Builds the new subject in hdnSubject. One leading forward or reply prefix is removed,
        /// checked case-insensitively with forward first, and then SubjectPrefix and a space go in
        /// front. Only a single prefix is stripped, so nested ones stay in the remaining text.
        /// </summary>
        private void FormatSubject(string SubjectPrefix)
        {
            string replySubject = ResourceText.GetString("SubjectPrefixReply");
            string forwardSubject = ResourceText.GetString("SubjectPrefixForward");
            string newSubject;

            if (String.Compare(_message.Subject, 0, forwardSubject, 0, forwardSubject.Length, true) == 0)
            {
                // subject starts with Fw:.  remove it.
                newSubject = _message.Subject.Remove(0, forwardSubject.Length);
            }
            else if (String.Compare(_message.Subject, 0, replySubject, 0, replySubject.Length, true) == 0)
            {
                // subject starts with Re:.  remove it.
                newSubject = _message.Subject.Remove(0, replySubject.Length);
            }
            else
            {
                newSubject = _message.Subject;
            }
            hdnSubject.Value = SubjectPrefix + " " + newSubject;
        }

        /// <summary>
        /// Replaces the HTML body with the signature, if any, and can append the quoted original.
        /// The plain-text body is regenerated from the HTML through StripHTML only when the
        /// original is included; otherwise it keeps what AddSignatureToMessage set.
        /// </summary>
        private void FormatMessageTextWithSignature(bool bIncludeOrigMsg, string sMessageType)
        {
            txtMessage.Text = string.Empty;
            if (Session["signature_html"] != null &&
                Session["signature_html"].ToString().Trim() != "")
            {
                txtMessage.Text = "<br><br><p>" +
                    Session["signature_html"].ToString() + "</p>";
            }

            if (bIncludeOrigMsg)
            {
                txtMessage.Text += CreateMessageBody(sMessageType).ToString();
                txtPlainText.Text = StripHTML(txtMessage.Text);
            }
        }

        /// <summary>
        /// Decides per mode whether the original is quoted. Replies follow include_original_reply
        /// and forwards include_original_forward, each on only when its value is 'true' in any
        /// case. Drafts always take the stored body alone, with no signature or header.
        /// </summary>
        private void FormatMessageText(string sMessageType)
        {
            bool bIncludeMessage = false;
            switch (sMessageType)
            {
                case "reply":
                    {
                        string tmpString = "include_original_reply";
                        bIncludeMessage = Session[tmpString] != null &&
                                          Session[tmpString].ToString().ToLower() == "true";
                        FormatMessageTextWithSignature(bIncludeMessage, sMessageType);
                        break;
                    }
                case "replyall":
                    {
                        string tmpString = "include_original_reply";
                        bIncludeMessage = Session[tmpString] != null &&
                                          Session[tmpString].ToString().ToLower() == "true";
                        FormatMessageTextWithSignature(bIncludeMessage, sMessageType);
                        break;
                    }
                case "forward":
                    {
                        string tmpString = "include_original_forward";
                        bIncludeMessage = Session[tmpString] != null &&
                                          Session[tmpString].ToString().ToLower() == "true";
                        FormatMessageTextWithSignature(bIncludeMessage, sMessageType);
                        break;
                    }
                case "draft":
                    {
                        // Always include draft messages
                        txtMessage.Text = CreateMessageBody(sMessageType).ToString();
                        txtPlainText.Text = StripHTML(txtMessage.Text);

                        break;
                    }
            }
        }


        /// <summary>
        /// Builds the quoted body. For every mode except draft it first writes an original-message
        /// header from the session message: From, sent date in the culture's general format, To, Cc
        /// only when present, and Subject, with address and subject text HTML-encoded. The body is
        /// re-read from the folder via hdnFolder and hdnSeqnum and falls back to the session
        /// message's body when that lookup finds nothing. hdnSeqnum must be numeric, or
        /// Convert.ToUInt32 throws.
        /// </summary>
        private StringBuilder CreateMessageBody(string sMessageType)
        {
            StringBuilder sb = new StringBuilder();
            string sSentDate;

            if (sMessageType != "draft")
            {
                // <br> is added before the resource text tag.  The text was added
                // to the HTML browser preview window, but the rendering appeared
                // to be dropped prior to posting into the edit client.
                sb.Append("<br><br>" 
                        + ResourceText.GetString("BodyHeaderOriginalMessage")
                        + "<br>");

					sb.Append(ResourceText.GetString("BodyHeaderFrom") + " " + HttpUtility.HtmlEncode( _message.From.ToString() )); 
					sb.Append("<br>");
					sSentDate = _message.Date.ToString( "G" ); 
					sb.Append(ResourceText.GetString("BodyHeaderSent") + " " + sSentDate ); 
					sb.Append("<br>");
					sb.Append(ResourceText.GetString("BodyHeaderTo") + " " + HttpUtility.HtmlEncode ( _BuildRecipientString(_message.To) )); 
					sb.Append("<br>");
					
					if (_message.Cc.Count > 0) 
					{ 
						sb.Append(ResourceText.GetString("BodyHeaderCc") + " " + HttpUtility.HtmlEncode( _BuildRecipientString(_message.Cc) )); 
						sb.Append("<br>");
					}

					sb.Append(ResourceText.GetString("BodyHeaderSubject") + " " + HttpUtility.HtmlEncode(_message.Subject)); 
					sb.Append("<br><br>");
            }

            IMailSource mailSource = (IMailSource)Session["mailSource"];
            IMailFolder folder = null;
            IMessage message = null;

            if (mailSource != null)
            {
                folder = mailSource.GetFolder(hdnFolder.Value);
                if (folder != null)
                {
                    message = folder.GetMessage(Convert.ToUInt32(hdnSeqnum.Value));
                }
            }

            string sMessageBody = _message.Body;

            if (message != null)
            {
                sMessageBody = message.Body;
            }
            sb.Append(sMessageBody);
            return sb;
        }

        /// <summary>
        /// Fills a reply: prefixed subject, To set to the source's Reply-To address when present
        /// and otherwise to the sender, then the body.
        /// </summary>
        private void DisplayReplyMessage()
        {
            string replyString = ResourceText.GetString("SubjectPrefixReply");
            FormatSubject(replyString);

            // If the message has a Reply-To header
            // then use that one for the To: header
            if (_message.ReplyTo != null)
                hdnTo.Value = _message.ReplyTo.ToString();
            else // if not, use the From Header
                hdnTo.Value = _message.From.ToString();

            FormatMessageText("reply");

        }


        private void DisplayReplyAllMessage()
        {
            string replyString = ResourceText.GetString("SubjectPrefixReply");
            FormatSubject(replyString);

            // If the message has a Reply-To header
            // then use that one for the To: header
            if (_message.ReplyTo != null)
                hdnTo.Value = _message.ReplyTo.ToString();
            else // if not, use the From Header
                hdnTo.Value = _message.From.ToString();

            // Dedupe List and remove ourselves from the list.

            hdnTo.Value = hdnTo.Value.ToLower() + "," + buildReplyAllList(_message.To);
            hdnCc.Value = buildReplyAllList(_message.Cc);

            FormatMessageText("replyall");

        }

        /// <summary>
        /// Joins the addresses in list with commas, using the bare address when the display name is
        /// empty and the address's ToString otherwise. An address is skipped when its text already
        /// appears in the list built so far (a case-sensitive substring test), when it equals the
        /// user's name@domain ignoring case, or when its rendered form equals the lower-cased
        /// 'name&lt;name&gt;' form.
        /// </summary>
        private string buildReplyAllList(ArrayList list)
        {
            IMailAPI_NET.UserData userData = (IMailAPI_NET.UserData)Session["User"];

            // This will not always be us.. We sent just check what we have handy.
            string fullEmailAddress = (userData.Name + "@" + userData.Domain).ToLower();
            string shortEmailAddress = (userData.Name + "<" + userData.Name + ">").ToLower();

            string newList = string.Empty;

            for (int i = 0; i < list.Count; i++)
            {
                string newAddress = string.Empty;
                IAddress ar = (IAddress)list[i];
                if (ar.DisplayName.Length == 0)
                {
                    newAddress = ar.EmailAddress;
                }
                else
                {
                    newAddress = ar.ToString();
                }

                if ((newList.IndexOf(ar.EmailAddress) == -1) &&
                       ar.EmailAddress.ToLower() != fullEmailAddress &&
                       newAddress != shortEmailAddress)

                {
                    if (newList.Length > 0)
                        newList += ",";

                    newList += newAddress;
                }
            }

            return (newList);
        }


        /// <summary>
        /// Copies each attachment of the source message into the pending list. The listed
        /// attachments serve only as part references, so each full attachment is fetched by
        /// reference before it is added. Every added file rebuilds the label and marks the area
        /// open. SetDefaultValues must have created the session list first.
        /// </summary>
        private void GetMessageAttachments()
        {
            IMailSource mailSource = (IMailSource)Session["mailSource"];
            IMailFolder folder = null;
            IMessage message = null;

            if (mailSource != null)
            {
                folder = mailSource.GetFolder(hdnFolder.Value);
                if (folder != null)
                {
                    message = folder.GetMessage(Convert.ToUInt32(hdnSeqnum.Value));
                }
            }
            // We cannot just steal the message attachments.. we must get them
            // fill up a list and then let them get sent with the message.
            if (message != null)
            {
                ArrayList attachments = message.Attachments;
                string partRef;

                for (int i = 0; i < attachments.Count; i++)
                {
                    partRef = ((IAttachment)attachments[i]).PartReference;
                    if (partRef != null && partRef.Length > 0)
                    {
                        IAttachment IAttach = message.GetAttachment(partRef);
                        if (IAttach != null)
                        {
                            _fileList.Add(IAttach);
							populateFileLabel();
							hdnAttachmentClicked.Value = "true";
                        }
                    }
                }
            }
        }
       

		/// <summary>
		/// Fills a forward: prefixed subject, body per the forward setting, and the original
		/// attachments when includeAttachments is set.
		/// </summary>
		private void DisplayForwardMessage(bool includeAttachments)
        {
            string sForwardString = ResourceText.GetString("SubjectPrefixForward");
            FormatSubject(sForwardString);

            FormatMessageText("forward");

            if (includeAttachments)
            {
                GetMessageAttachments();
            }
        }

		/// <summary>
		/// Joins addresses with ', ', using the bare address when the display name is empty and the
		/// address's ToString otherwise. Used for the quoted header and for reloading a draft.
		/// </summary>
		private string _BuildRecipientString( ArrayList list )
		{
			StringBuilder sb = new StringBuilder();
			for ( int i = 0; i < list.Count; i++ )
			{
				if ( sb.Length > 0 )
					sb.Append( ", " );

				IAddress ar = (IAddress)list[i];
				if ( ar.DisplayName.Length == 0 )
					sb.AppendFormat( "{0}", ar.EmailAddress ); 
				else
                    sb.AppendFormat("{0}", ar.ToString());
			}

			return sb.ToString();
		}

        /// <summary>
        /// Reloads a saved draft into the visible boxes and their hidden copies, then its body and
        /// all its attachments. Session['MessageList'] is cleared, so any code that reads it finds
        /// it empty.
        /// </summary>
        private void DisplayDraftMessage()
        {
            Session["MessageList"] = null;

            // Filling the hidden fields as well means a later postback's cleared text boxes do not
            // lose the draft's recipients.
            hdnTo.Value = txtTo.Text = _BuildRecipientString( _message.To );
            hdnCc.Value = txtCC.Text = _BuildRecipientString( _message.Cc );
            hdnBcc.Value = txtBCC.Text = _BuildRecipientString( _message.Bcc );

            hdnSubject.Value = txtSubject.Text = _message.Subject;

            FormatMessageText("draft");
            GetMessageAttachments();
        }


        // Gets a message from the mail server and returns the body of the message text.
        private void GetMessage(bool WithAttachments)
        {
            // An empty sequence number gives id 0. The fetched message replaces the session
            // message, and the reply, forward and draft display code reads from it; the mail
            // source must be in session.
            uint uniqueId = 0;
            if (hdnSeqnum.Value.Length > 0)
            {
                uniqueId = Convert.ToUInt32(hdnSeqnum.Value);
            }

            IMailSource mailSource = (IMailSource)Session["mailSource"];
            IMailFolder mailFolder = mailSource.GetFolder(hdnFolder.Value);

            _message = mailFolder.GetMessage(uniqueId);
        }


        /// <summary>
        /// Turns HTML into plain text for the plain-text editor. It first keeps line breaks inside
        /// pre blocks by turning them into &lt;br&gt;, then drops raw breaks and tabs and collapses
        /// spaces. Next it removes head, script and style blocks, maps block tags to tabs or
        /// carriage returns, deletes the remaining tags, decodes a few entities, deletes other
        /// short entities and tidies whitespace. Any exception returns the source unchanged.
        /// </summary>
        private string StripHTML(string source)
        {
            try
            {
                string result = source;

                // Each pass handles the first remaining <pre>. Inserting '~' after its '<' turns
                // it into '<~pre>', which no longer matches, so the loop ends once every block is
                // done; the altered tag is removed later with all other tags.
                while (result.IndexOf("<pre>") >= 0)
                {
                    int iStartPre = result.IndexOf("<pre>");
                    int iEndPre = result.IndexOf("</pre>");

                    // This is a little hack to allow us to easily
                    // find the beginning and end of the region where
                    // we need to substitute \r\n for <br>
                    result = result.Insert(iStartPre + 1, "~");


                    // Inside the block, each '\r' and '\n' gets a 'ɕ' marker in front, and i skips
                    // past the inserted character. The scan stops at the first '</pre>'. If none
                    // follows, Substring eventually runs past the end and throws, and the catch
                    // returns the source.
                    for (int i = iStartPre; i < result.Length; i++)
                    {
                        if (result.Substring(i, 6) == "</pre>")
                        {
                            break;
                        }
                        else
                        {
                            if (result[i] == '\r')
                            {
                                result = result.Insert(i++, "ɕ");
                            }
                            if (result[i] == '\n')
                            {
                                result = result.Insert(i++, "ɕ");
                            }
                        }
                    }

                    // Marked pairs become one <br>: 'ɕ\rɕ\n' turns into '<br>'.
                    // '<pre>a\r\nb</pre>' thus ends as 'a\rb' after the tag steps below.
                    result = result.Replace("ɕ\r", "<br>");
                    result = result.Replace("ɕ\n", string.Empty);
                }

                // Weed out the HTML Line-Return characters.
                // They are not formatting marks.. they can be left
                // out with no Message loss.  Due to bug in CuteEditor
                // that is not used in this solution.
                result = result.Replace("\r", "");
                result = result.Replace("\n", "");
                result = result.Replace("\t", string.Empty);

                // Replace all the multiple space characters with single spaces
                result = System.Text.RegularExpressions.Regex.Replace(result, @"( )+", " ");

                // Removes Header
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*head([^>])*>", "<head>",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(<( )*(/)( )*head( )*>)", "</head>",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Head, script and style tags are first normalized so one pattern can match them.
                // The .* is greedy, so everything from the first opening tag to the last closing
                // tag of that kind is removed.
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(<head>).*(</head>)", string.Empty,
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*script([^>])*>", "<script>",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(<( )*(/)( )*script( )*>)", "</script>",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(<script>).*(</script>)", string.Empty,
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*style([^>])*>", "<style>",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(<( )*(/)( )*style( )*>)", "</style>",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(<style>).*(</style>)", string.Empty,
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                // Table cells become tabs; br and li become one carriage return; div, tr and p
                // tags become two.
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*td([^>])*>", "\t",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                // Due to bug in CuteEditor, forcing <br> to \r.
                result = System.Text.RegularExpressions.Regex.Replace(result,
                        @"<( )*br( \/)*>", "\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*li( )*>", "\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*div([^>])*>", "\r\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*tr([^>])*>", "\r\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<( )*p([^>])*>", "\r\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Everything still in angle brackets is deleted, closing tags and the '<~pre>'
                // markers included.
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"<[^>]*>", string.Empty,
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // A few named entities are spelled out. &lt; and &gt; are decoded after tag
                // removal, so encoded tags come through as visible text.
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&nbsp;", " ",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&bull;", " * ",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&lsaquo;", "<",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&rsaquo;", ">",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&trade;", "(tm)",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&frasl;", "/",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&lt;", "<",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&gt;", ">",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&copy;", "(c)",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&reg;", "(r)",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                // Any other entity with two to six characters between '&' and ';' is dropped, such
                // as '&amp;' or '&#169;'.
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"&(.{2,6});", string.Empty,
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // This unexpected char is getting in as part of the <pre> tag
                // process above...
                result = result.Replace("\n", "\r");

                // delete white spaces introduced between markup tags and replace
                // spaces introduced to separate fields with tabs
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(\r)( )+(\r)", "\r\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Whitespace tidy-up: spaces between line and cell breaks are removed, and tabs
                // right after a line break collapse to one, or vanish when the line is otherwise
                // empty.
                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(\t)( )+(\t)", "\t\t",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(\t)( )+(\r)", "\t\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(\r)( )+(\t)", "\r\t",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(\r)(\t)+(\r)", "\r\r",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                result = System.Text.RegularExpressions.Regex.Replace(result,
                         @"(\r)(\t)+", "\r\t",
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                return result;

            }
            catch
            {
                return source;
            }
        }


        /// <summary>
        /// Each entry point loads the source message into session and fills the form for its mode.
        /// Reply and ReplyAll also set hdnAnswered, so a successful send flags the original.
        /// </summary>
        public void Reply()
        {
            bool withAttachments = false;
            hdnAnswered.Value = "true";
            GetMessage(withAttachments);
            DisplayReplyMessage();
        }

        public void ReplyAll()
        {
            bool withAttachments = false;
            hdnAnswered.Value = "true";
            GetMessage(withAttachments);
            DisplayReplyAllMessage();
        }

        public void Forward()
        {
            // Attachments are included unless include_attachments is exactly 'False'; any other
            // spelling keeps them.
            bool withAttachments = true;
            if (Session["include_attachments"] != null &&
                Session["include_attachments"].ToString() == "False")
            {
                withAttachments = false;
            }
            GetMessage(withAttachments);
            DisplayForwardMessage(withAttachments);
        }

        public void Draft()
        {
            bool withAttachments = true;
            GetMessage(withAttachments);
            DisplayDraftMessage();
        }


        /// <summary>
        /// Adds the posted file to the pending list. A zero-length upload gets an alert: one text
        /// when no file name came with it, another naming the empty file. Otherwise the bytes are
        /// read into a new attachment with the file name and content type, the list is written back
        /// to session and the label is rebuilt. The plain-text flag is re-synced at the end.
        /// </summary>
        protected void lbAddFile_Click(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {
                ArrayList fileList = _fileList;
                HttpPostedFile file = htmlInputFile.PostedFile;

                if (file.ContentLength == 0)
                {
                    if (String.Compare(file.FileName, "", true) == 0)
                    {
                        ClientScript.RegisterClientScriptBlock(GetType(), "ClientSideEmptyFile",
                                                                "alert('" +
                                                                Utility.HandleJavascriptReservedChars(
                                                                ResourceText.GetString("ErrEmptyAttachmentNoFile") +
                                                                " " + Path.GetFileName(file.FileName)) + "');", true);
                        return;
                    }
                    else
                    {
                        ClientScript.RegisterClientScriptBlock(GetType(), "ClientSideEmptyFile",
                                                                "alert('" +
                                                                Utility.HandleJavascriptReservedChars(
                                                                ResourceText.GetString("ErrEmptyAttachment") + " " +
                                                                Path.GetFileName(file.FileName)) + "');", true);
                        return;
                    }
                }
                // Checks Content-Length regardless of current file name.
                // Therefore, allows them to add files without clicking on Add button every time, create new one
                // with the same file name...
                else if (file.FileName.Length > 0)
                {
                    string filename = Path.GetFileName(file.FileName);
                    string ContentType = file.ContentType;

                    // workaround for bug in IE:  see following KB for details:
                    // http://support.microsoft.com/default.aspx?scid=kb;en-us;Q195913
                    if (String.Compare(ContentType, "image/pjpeg", true) == 0)
                    {
                        // The progressive-JPEG type that some browsers report is stored as
                        // image/jpeg.
                        ContentType = "image/jpeg";
                    }

                    // The buffer is sized from ContentLength and filled by one Read call.
                    byte[] att = new byte[file.ContentLength];
                    file.InputStream.Read(att, 0, file.ContentLength);
                    IAttachment IAttach = new NimAttachment(filename, ContentType, "", "");
                    IAttach.Content = att;

                    // add the attachment to the list
                    fileList.Add(IAttach);
                    // Writing the list back keeps the session entry pointing at the updated list.
                    _fileList = fileList;

                    // Display file names that are attached
                    populateFileLabel();
                }
                checkEditMode();
            }
        }


        /// <summary>
        /// Rebuilds hdnAttachLabel from the pending list. Each entry shows the HTML-encoded file
        /// name, decoded first when it contains the encoded-word marker '=?', then a delete icon
        /// whose link posts back to lbRemoveFile with the entry's index. Indices shift after a
        /// removal, so the label is rebuilt whenever the list changes.
        /// </summary>
        private void populateFileLabel()
        {
            string lbls = "";
            for (int i = 0; i < _fileList.Count; i++)
            {
                IAttachment IAttach = (IAttachment)_fileList[i];

                // grab the filename..let's make it look all decoded and pretty..
                // if it has any special chars..  Don't substitute it into the 
                // hdnAttachLabel.Value... it will sent to the server and decoded
                // again which yields an error because it will not find the filename
                // that matches the encoded name it will attempt to decode.
                string fn = IAttach.FileName;
                if (fn.IndexOf("=?") >= 0)
                {
                    fn = Utility.DecodeText(fn);
                }

                string imagePath = "images/icn_delete_small.gif";

                if (lbls.Length > 0)
                    lbls += " ";
                // display file name
                lbls += "<span class=\"attachmentText\">&nbsp;&nbsp;" +
                        HttpUtility.HtmlEncode(fn) + "</span>" +
                    "<a href=\"javascript:void(0)\" onClick = \"__doPostBack('lbRemoveFile','" + i + "'); return false;\"><img align=\"absmiddle\" src=" + imagePath + " border=\"0\" alt=\"" + ResourceText.GetString("RemoveFromMessage") + "\"></a>&nbsp;&nbsp;";
            }

            hdnAttachLabel.Value = lbls;
        }

        /// <summary>
        /// Copies the plain-text checkbox into the hidden flag, so after an attachment postback the
        /// client shows the same editor.
        /// </summary>
        private void checkEditMode()
        {
            if (chkPlainText.Checked)
            {
                hdnPlainTextEdit.Value = "true";
            }
            else
            {
                hdnPlainTextEdit.Value = "false";
            }
        }


        protected void lbRemoveFile_Click(object sender, EventArgs e)
        {
            // catching postback event here.. this is the same event handler for a new button
            // because we cannot attach a server side event handler to something on the fly (runtime)
            // we have to use __doPostBack which calls the form and button name and then we can finally consume
            // the event handler here.

            // get the object from the id
            e.ToString();

            // this will be whatever the hidden event source id is or the id string of the object
            // on a normal query (not from a doPostBack)
            string sourceName = Request.Form.Get(postEventSourceID);
            // postEventSourceID and postEventArgumentID name the __EVENTTARGET and __EVENTARGUMENT
            // fields that __doPostBack fills; from the label link these hold 'lbRemoveFile' and
            // the file's index.
            if (sourceName != null)
            {
                // name is not null..  so it is postback event
                if (sourceName.Equals("lbRemoveFile"))
                {
                    string param = Request.Form.Get(postEventArgumentID);
                    if (param != null)
                    {
                        try
                        {
                            // The argument is a list index. A non-number or out-of-range index
                            // throws and is rethrown as CustomException. Removing index 0 from
                            // three files leaves two, now at indices 0 and 1.
                            int index = int.Parse(param);
                            _fileList.RemoveAt(index);
                            populateFileLabel(); // update the list view
                        }
                        catch (Exception ex)
                        {
                            throw new CustomException(ex.ToString());
                        }
                    }
                }
            }
            checkEditMode();
        }
    }
