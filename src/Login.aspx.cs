/*
 * Serves the mail client's sign-in form. On a first (non-postback) request it disposes and drops
 * everything left in the session, signs out of forms authentication, picks a display language and
 * fills the form, including values remembered in cookies. On postback, btnLogin_Click adds the
 * request host to a bare user name and rewrites the remember-me and language cookies. It then
 * checks a failed-attempt counter held in the application cache and, on success, issues a forms
 * ticket, fills the session with the user's options and redirects. The thread culture must be set
 * before labels and messages are read, so SetCurrentLanguage always precedes GetLocalizedText or
 * any status text.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using IMailAPI_NET;
using Priveren.Web.Common;
using Priveren.Web.Mail;
using Priveren.Web.Resources;

namespace Priveren.Web.Client
{
	/// <summary>
	/// Login page of the web mail client.
	/// </summary>
    [Localize(Mode = LocalizeAttribute.LocalizeMode.None, ResourceBaseName = "Priveren.Web.Resources.Strings")]
	public partial class Login : System.Web.UI.Page
	{
        #region UI controls 

        #region HTML controls
        /// <summary>
        /// Plain HTML password input: read through Value in btnLogin_Click and emptied by
        /// BadLoginAttempt.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputPassword txtPassword;
        /// <summary>
        /// Compared case-insensitively with "yes"; any other value makes btnLogin_Click ignore the
        /// typed password and use the one stored in the iUserPwd cookie instead.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnPwdChanged;
        #endregion
        #region Web controls
        protected System.Web.UI.WebControls.Label lblUsername;
        protected System.Web.UI.WebControls.TextBox txtUsername;
        protected System.Web.UI.WebControls.Label lblPassword;
        protected System.Web.UI.WebControls.Label lblLanguage;
        protected System.Web.UI.WebControls.DropDownList ddlLanguage;
        /// <summary>
        /// Both remember checkboxes are hidden on first load when the browser type does not report
        /// cookie support.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox chkRememberUsername;
        protected System.Web.UI.WebControls.CheckBox chkRememberPassword;
        protected System.Web.UI.WebControls.Label lblStatus;
        protected System.Web.UI.WebControls.Button btnLogin;
        /// <summary>
        /// Receives an HTML comment, so the version text reaches the page source without being
        /// displayed.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblVersion;
        protected System.Web.UI.WebControls.Panel pnlLogin;
        /// <summary>
        /// Hidden on each first load and shown only when a failure brings the user's cached attempt
        /// count up to the configured maximum.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblMaxAttemptsReached;
        #endregion

        #endregion
        #region Page Events
        /// <summary>
        /// Branding is prepared in the init stage, ahead of the BrandPage call that ends every
        /// Page_Load.
        /// </summary>
        protected void Page_Init ( object sender, System.EventArgs e )
        {
			BrandSettings.InitBrandingTable();
		}

        protected void Page_Load(object sender, System.EventArgs e)
        {
            //set cache parameters to the HTTP Response to force the browser not to cache
            Response.Cache.SetCacheability( HttpCacheability.NoCache );
            Response.AddHeader( "Pragma", "no-cache" );
            Response.Expires = -1;

            // Reaching this page by a fresh request acts as a logout. Every disposable session
            // value is disposed, every slot is emptied, the session is abandoned and the forms
            // authentication cookie is removed.
            if (!Page.IsPostBack)
            {
                //Kill the session
                lblMaxAttemptsReached.Visible = false;
                //dust off the huddled masses
                for (int i = 0; i < Session.Count; i++)
                {
                    // A failing Dispose is swallowed so that one bad item does not stop the
                    // cleanup of the remaining slots.
                    try
                    {
                        object o = Session[i];
                        if (o is IDisposable)
                        {
                            IDisposable d = (IDisposable)o;
                            d.Dispose();
                        }
                    }
                    catch (System.Exception)
                    {
                        //junk it anyway, but don't kill the server as
                        //this only cleanup code 
                    }
                    // Each slot is nulled by index whether or not its disposal succeeded.
                    Session[i] = null;
                }
                //clean the house
                Session.RemoveAll();
                // Abandon only takes effect when the request ends, so Session can still be read
                // and written later in this request.
                Session.Abandon();
                FormsAuthentication.SignOut();
            }

            // Labels are filled here in the thread's current culture. On first load,
            // SetCurrentLanguage below fills them again once the chosen culture is applied.
            GetLocalizedText();
            SetVersionInfo();

            //get localized error message if account is locked out as email
            //protocols are not active at this time.
            if (!Page.IsPostBack)
            {
                // Order of choice: the CulturePref cookie, then a non-empty CulturePref session
                // value, then the browser's first preferred language matched against the supported
                // list, then the DefaultLanguage setting, and "en-US" if reading that setting
                // throws.
                string sLang = string.Empty;
                ResourcePage resPage = new ResourcePage();
                if (Request.Cookies["CulturePref"] != null)
                    sLang = Request.Cookies["CulturePref"].Value;
                else if (Session["CulturePref"] != null)
                {
                    if (Session["CulturePref"].ToString().Length > 0)
                    {
                        sLang = Session["CulturePref"].ToString();
                    }
                }
                else
                {
                    // Only the first entry of Request.UserLanguages is considered.
                    NameValueCollection supLanguages = resPage.GetSupportedLanguages();
                    //language selection
                    string [] sUserLang = Request.UserLanguages;
                    bool bDefaultLang = true;
                    if (sUserLang != null && sUserLang.Length > 0)
                    {
                        for (int i = 0; i < supLanguages.Count; i++)
                        {
                            // A case-insensitive exact match wins at once. For example, with the
                            // supported list "en-GB","en-US" and a browser sending "en-US", the
                            // earlier prefix match on en-GB is replaced by en-US.
                            if (String.Compare(supLanguages[i], sUserLang[0], true) == 0)
                            {
                                sLang = supLanguages[i];
                                bDefaultLang = false;
                                break;
                            }
                            else if (String.Compare(supLanguages[i], 0, sUserLang[0], 0, 2, true) == 0)
                            {
                                // A bare "zh" maps to zh-CN on its first two-letter match,
                                // whichever supported entry triggered it.
                                if (String.Compare(sUserLang[0], "zh", true) == 0)
                                {
                                    sLang = "zh-CN";
                                    bDefaultLang = false;
                                    break;
                                }
                                else if (bDefaultLang == false)
                                {
                                    bDefaultLang = true;
                                    break;
                                }
                                else
                                {
                                    sLang = supLanguages[i];
                                    bDefaultLang = false;
                                }
                            }
                        }
                    }

                    // Reached when nothing matched, when the match was ambiguous, or when the
                    // browser sent no languages.
                    if (bDefaultLang == true)
                    {
                        try
                        {
                            sLang = AppSettings.GetSetting("DefaultLanguage");
                        }
                        catch
                        {
                            sLang = "en-US";
                        }
                    }
                }

                //add js to provide AJAX like behavior w/out actual AJAX
                chkRememberUsername.Attributes.Add("onclick", "ClearPwdChkbox()");
                chkRememberPassword.Attributes.Add("onclick", "CheckUnameChkbox()");
                // The dropdown is filled and preselected first, then the culture is applied and
                // the labels are re-read.
                LoadLanguageDropdown(sLang, resPage);
                SetCurrentLanguage(sLang, resPage);
                // Must follow SetCurrentLanguage because the width depends on the localized button
                // text.
                MakeLoginButtonBigger();

                HttpBrowserCapabilities browser = Request.Browser;
                // Browser.Cookies reports whether the browser type supports cookies, not whether
                // the user has them switched on.
                if (browser.Cookies) //is client enable or not
                {
                    //load uname and pwd
                    PopulateUsernameAndPassword();
                    // Runs the same client function that the username checkbox's onclick uses,
                    // once at page load, after the checkboxes have been set from the cookies.
                    this.Page.RegisterStartupScript("CheckboxInitializer", "<script language=javascript>ClearPwdChkbox();</script>");
                }
                else
                {
                    chkRememberUsername.Visible = false;
                    chkRememberPassword.Visible = false;
                }
            }

            // Runs on every request, first load or postback, after the controls have been filled.
            BrandSettings.BrandPage(this);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Called from Page_Load and again from SetCurrentLanguage, so the labels follow whichever
        /// culture was set last.
        /// </summary>
        private void GetLocalizedText ()
        {
            lblUsername.Text    = ResourceText.GetString("lblUsername");
            lblPassword.Text    = ResourceText.GetString("lblPassword");
            lblLanguage.Text    = ResourceText.GetString("lblLanguage");
            btnLogin.Text       = ResourceText.GetString("btnLogin");
            chkRememberUsername.Text = ResourceText.GetString("chkRememberUsername");
            chkRememberPassword.Text = ResourceText.GetString("chkRememberPassword");
            // The lockout message is a literal and is not read from the resources.
            lblMaxAttemptsReached.Text = "You have exceeded the maximum number of login attempts.  You're account is now locked out.";

        }

        /// <summary>
        /// The username cookie value is shown as is. The stored password never reaches the page:
        /// only a run of asterisks of the same length goes to the client script, so a 7-character
        /// password becomes "*******". btnLogin_Click later substitutes the cookie password unless
        /// hdnPwdChanged says "yes".
        /// </summary>
        private void PopulateUsernameAndPassword ()
        {
            //populate saved username
            if (Request.Cookies["iUserData"] != null)
            {
		        // Having a username cookie is enough to tick the remember-username box.
		        txtUsername.Text = Request.Cookies["iUserData"].Value;	
		        chkRememberUsername.Checked = true;
            }

            //populate saved password
            CryptoUtil objCrypto = new CryptoUtil();
            string sPassword = objCrypto.GetTripleDESEncryptedCookieValue("iUserPwd");
            // Only a non-empty stored value produces the placeholder and ticks the
            // remember-password box.
            if (sPassword.Length != 0)
            {
                StringBuilder sb = new StringBuilder("");
                for (int i = 0; i < sPassword.Length; i++)
                    sb.Append("*");

                this.Page.RegisterStartupScript("PasswordInserter", "<script language=javascript>PopulatePassword('" + sb.ToString() + "');</script>");
                chkRememberPassword.Checked = true;
            }
        }

        /// <summary>
        /// Rebuilds the language list and selects the entry whose value matches sCulturePref
        /// case-insensitively. If no supported languages are found, it adds a single English/en-US
        /// item and returns without applying the preference.
        /// </summary>
        private void LoadLanguageDropdown(string sCulturePref, ResourcePage resPage)
        {
            // Clearing first keeps Items[i] below pointing at the item added in the same
            // iteration.
            ddlLanguage.Items.Clear();

            //get list of resource files in app dir
            NameValueCollection supLanguages = resPage.GetSupportedLanguages();
            if (supLanguages.Count == 0) {
                // This is a hack to ensure the default language
                ddlLanguage.Items.Add(new System.Web.UI.WebControls.ListItem("English", "en-US"));
                return;
            }
                

            //load language drop down
            for (int i = 0; i < supLanguages.Count; i++)
            {
                // The culture name serves both as the resource key and as the charset/culture
                // argument, so each language appears under its own display text.
                string sLanguage = ResourceText.GetStringUsingCharSet(supLanguages[i], supLanguages[i]);
                ddlLanguage.Items.Add( new ListItem(sLanguage, supLanguages[i]) );
                //set selected language
                if (String.Compare(ddlLanguage.Items[i].Value, sCulturePref, true) == 0)
                {
                    //set if language is in dropdown
                    ddlLanguage.Items[i].Selected = true;
                }
                else
                {
                    ddlLanguage.Items[i].Selected = false;
                }
            }  //end of FOR loop
        }

        private void SetVersionInfo()
        {
            //fetch version and date of publish
            Assembly assembly = Assembly.GetExecutingAssembly();
            string sVersion = assembly.GetName().Name + " Version: " + assembly.GetName().Version.ToString() + " ";
            sVersion += "Created at: " + File.GetCreationTime(assembly.Location);
            lblVersion.Text = "<!-- " + sVersion + " /-->";
        }

        #endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit raises the Init event, so Page_Init sees any
		/// designer wiring in place.
		/// </summary>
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

        #region Events
        /// <summary>
        /// Copies the user's preferences into session keys read by later pages; SuccessMsg, for
        /// instance, reads compose_in, save_to_sent_folder and show_preview_message. A blank
        /// MessageCharSet falls back to the charset derived from the selected dropdown language, so
        /// ja-JP gives ISO-2022-JP. It also creates a fresh SecToken GUID, which btnLogin_Click
        /// reads right afterwards, so this call must come first.
        /// </summary>
        private void SetSessionVariables(UserData udUser)
        {
            ICalendarService icSvc = new ICalendarService();

            //message default charset
            if (udUser.MessageCharSet.Length > 0)
                Session["message_charset"] = udUser.MessageCharSet;
            else
                Session["message_charset"] = TranslateLanguageToCharset(ddlLanguage.SelectedItem.Value);

            // True only when the calendar service reports it is running and the user has web
            // calendaring enabled.
            Session["webCalLink"] = (icSvc.IsRunning && udUser.EnableWebCalendaring);

                //compose options
            Session["show_preview_message"] = udUser.ShowPreviewMessage;
            Session["compose_in"] = udUser.ComposeIn;
            Session["compose_style"] = udUser.ComposeStyle;
            Session["include_attachments"] = udUser.IncludeAttachments;
            Session["include_original_forward"] = udUser.IncludeOriginalForward;
            Session["include_original_reply"] = udUser.OriginalReply;
            Session["save_to_sent_folder"] = udUser.SaveToSent;
            Session["add_recipients_as_contacts"] = udUser.AddRecipsAsContacts;
            Session["enable_autosuggest"] = udUser.EnableAutoSuggest;
            Session["enable_usagebar"]    = udUser.EnableUsageBar;
            Session["delete_options"]     = udUser.DeleteOptions;
            Session["confirm_before_delete"] = udUser.ConfirmDelete;
            // Falls back to "config_CommonAddrBook.cgi" when the CommonAddressBook setting is
            // absent.
            Session["addressbook"] = AppSettings.GetSetting("CommonAddressBook", "config_CommonAddrBook.cgi");
            //CSRF token
            Session["SecToken"] = Guid.NewGuid();
        }

        /// <summary>
        /// Changes the culture for this request only. Nothing is saved here; cookie and session are
        /// written in btnLogin_Click. Passing null lets SetCurrentLanguage create its own
        /// ResourcePage.
        /// </summary>
        protected void ddlLanguage_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            //call setlang to get new UStrings.
            SetCurrentLanguage(ddlLanguage.SelectedItem.Value, null);
            MakeLoginButtonBigger();
        }

        /// <summary>
        /// Text longer than 8 characters gets 7 pixels per character (a 12-character caption gives
        /// 84 pixels); otherwise the width is fixed at 80 pixels.
        /// </summary>
        private void MakeLoginButtonBigger()
        {
            if (btnLogin.Text.Length > 8)
            {
                int iButtonWidth = btnLogin.Text.Length * 7; //cheating; will produce wider btns than necessary
                btnLogin.Width = new Unit(iButtonWidth, UnitType.Pixel);
            }
            else
            {
                btnLogin.Width = new Unit(80, UnitType.Pixel);
            }
        }

        private void SetCurrentLanguage(string sCulturePref, ResourcePage resPage)
        {
            if (resPage == null)
            {
                resPage = new ResourcePage();
            }
            // CreateSpecificCulture turns a neutral name such as "de" into a specific culture and
            // throws for names it does not know. Both culture and UI culture are set for the rest
            // of this request's thread.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(sCulturePref);
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

            GetLocalizedText();
        }

        /// <summary>
        /// Completes the user name and refreshes the cookies. It then refuses locked-out names,
        /// checks the credentials against the domain and, on success, builds the forms ticket and
        /// session before redirecting. Every failure path reports through BadLoginAttempt.
        /// </summary>
        protected void btnLogin_Click ( object sender, System.EventArgs e )
        {
            // SERVER_NAME selects the domain data, while HTTP_HOST below completes the user name.
            string sServername = Request.ServerVariables["SERVER_NAME"];
            string sUsername = txtUsername.Text.Trim();
            string sPassword = txtPassword.Value.Trim();
            
            if (sUsername.IndexOf("@") == -1)
            {
                //append @yourdomain.com if @ not detected
                string sDomainName = Request.ServerVariables["HTTP_HOST"];

                if (sDomainName.IndexOf(":") != -1)
                {
                    //strip port
                    sDomainName = sDomainName.Substring(0,sDomainName.IndexOf(":"));
                }
                if (sDomainName.Length > 0 && sDomainName.ToLower() != "localhost" && sDomainName.ToLower() != "127.0.0.1")
                { //only if it is a full hostname format
                    if (sDomainName.ToLower().IndexOf("www.") == 0)
                    {
                        sDomainName = sDomainName.Substring(4,sDomainName.Length-4);
                    }
                    sUsername = sUsername + "@" + sDomainName;
                }
            }

            //UPDATE COOKIE CHECKBOXES
            HttpBrowserCapabilities browser = Request.Browser;
            // The username cookie is always written. When its box is unchecked, it is given an
            // expiry 10 days in the past so the browser discards it.
            if (browser.Cookies) //is client enable or not
            {
                //username
                HttpCookie userData = new HttpCookie("iUserData", sUsername);
                if (chkRememberUsername.Checked)
                {
                    userData.Expires = System.DateTime.Now.AddYears(100);
                }
                else
                {
                    userData.Expires = System.DateTime.Now.AddDays(-10);
                }
                Response.Cookies.Add(userData);
                //password
                CryptoUtil objCrypto = new CryptoUtil();
                // Unless the client marks the password as changed, the typed value is replaced by
                // the stored cookie password, which the page showed only as asterisks.
                if (hdnPwdChanged.Value.ToLower() != "yes")	//retrieve encrypted password from cookie only if pwd not changed yet
                    sPassword = objCrypto.GetTripleDESEncryptedCookieValue("iUserPwd");
                if (chkRememberPassword.Checked)
                {
                    // A checked box keeps the password for 100 years; otherwise the cookie is
                    // rewritten empty with an expiry in the past.
                    objCrypto.SetTripleDESEncryptedCookie("iUserPwd", sPassword, DateTime.Now.AddYears(100).ToString());
                }
                else
                {
                    objCrypto.SetTripleDESEncryptedCookie("iUserPwd", "", DateTime.Now.AddDays(-10).ToString());
                }
                //culturepref
                HttpCookie culturePref = new HttpCookie("CulturePref", ddlLanguage.SelectedValue.ToLower());
                // Written lowercase for every login; Page_Load reads this cookie before anything
                // else on the next visit.
                culturePref.Expires = System.DateTime.Now.AddYears(100);
                Response.Cookies.Add(  culturePref );

            } //client browser setting
            
            //store language preference in session
            string sLanguage = ddlLanguage.SelectedValue.ToLower();
            // Kept in the session as well, for use when the browser does not report cookie
            // support.
            Session["CulturePref"] = sLanguage;
            // Applied before any status text below is read, so messages appear in the chosen
            // language.
            SetCurrentLanguage(sLanguage, null);

            //proceed with normal login
            try
            {
                // failed attempts are counted per user name for the whole site, not per session
                string sAttemptsKey = "attempts" + sUsername.ToLower();
                // The setting defaults to "3". A value that is not a number throws and ends in the
                // catch below with the generic message.
                int iMaxAttempts = Convert.ToInt16(AppSettings.GetSetting("NumberOfLoginAttempts", "3"));
                Utility.WriteToLog("Login Attempt: [" + sUsername + "]");
                DomainData domain = new DomainData(sServername);

                if (domain != null)
                {
                    // Once the cached count reaches the maximum, IsAuthorizedUser is not called at
                    // all, and the attempt is handled as invalid. That path raises the count again
                    // and restarts its expiry. With a maximum of 3, a fourth attempt is refused
                    // even with the right password.
                    bool bLockedOut = Cache[sAttemptsKey] != null && (int)Cache[sAttemptsKey] >= iMaxAttempts;
                    if ( !bLockedOut && domain.IsAuthorizedUser( sUsername, sPassword ) )
                    {
                        UserData userData = new UserData ( domain.HostName, sUsername );

                        // Check webaccess
                        if ( userData.WebAccess ) 
                        {

                                // If username is an email, and the domain is missing form the data, populate it.
                            int domainStart = userData.Name.IndexOf('@');
                            if (domainStart >= 0)
                            {
                                String existingDomain = userData.Name.Substring(domainStart + 1);
                                if (String.Compare(existingDomain, userData.Domain, true) != 0)
                                    userData.Name = userData.Name.Substring(0, domainStart) + '@' + userData.Domain;
                            }

                            //create encrypted cookie
                            String udata;
                            udata = "ValidUser";
                            FormsAuthenticationTicket tkt;
                            string cookiestr;
                            HttpCookie ck;
                            // Version 1, issued now, expiring after 60 minutes, not persistent,
                            // with "ValidUser" as user data.
                            tkt = new FormsAuthenticationTicket(1, sUsername, DateTime.Now,
                                DateTime.Now.AddMinutes(60), false, udata);

                            cookiestr = FormsAuthentication.Encrypt(tkt);
                            // The cookie is given no Expires, so it lives only for the browser
                            // session.
                            ck = new HttpCookie(FormsAuthentication.FormsCookieName, cookiestr);
                            Response.Cookies.Add(ck);

                            //start new session
                            Session["User"]=userData;
                            Session["lite"] = "false";
                            // Must run before the password is combined with Session["SecToken"],
                            // which this call creates.
                            SetSessionVariables(userData);

                            // Save the user for the page to page communication for all the aspx pages
                            //encrypt the password using the SecToken
                            sPassword = sPassword + Session["SecToken"].ToString();
                            // What is stored is the TripleDES encryption of the password followed
                            // by the token's text, not the bare password.
                            Session["Word"] = CryptoUtil.EncryptTripleDES(sPassword);
                            // Holds the completed name, including any appended domain.
                            Session["LoginName"] = sUsername;
                            
                          
                            Utility.WriteToLog("Login Successful: [" + sUsername + "] Language Used: " + ddlLanguage.SelectedValue);

                            userData.SetLastLogInTime();
                            // A successful login clears the failure count for this user name.
                            Cache.Remove(sAttemptsKey);

                            // Passing false avoids the thread abort that ending the response would
                            // raise inside this try block. The target is the return URL from the
                            // request or the configured default.
                            Response.Redirect(FormsAuthentication.GetRedirectUrl(sUsername, false), false);
                        }
                        else
                        {
                            //check if the user is allow to login
                            lblStatus.Text = ResourceText.GetString("CannotLoginMsg");
                            // Refused web access is reported but does not add to the failure
                            // count.
                            BadLoginAttempt("Login Failed:", sUsername, "User webaccess value is false.");
                        }
                    }
                    else
                    {
                        lblStatus.Text = ResourceText.GetString("InvalidLoginData");
                        BadLoginAttempt("Invalid Credentials:", sUsername, lblStatus.Text);
                        // The count starts at 1 and adds any cached value: two earlier failures
                        // make this one the third.
                        int iAttempts = 1;
                        if (Cache[sAttemptsKey] != null)
                        {
                            iAttempts += (int)Cache[sAttemptsKey];
                        }
                        // the account stays locked until no attempt has been made for a session timeout
                        Cache.Insert(sAttemptsKey, iAttempts, null, DateTime.Now.AddMinutes(Session.Timeout), System.Web.Caching.Cache.NoSlidingExpiration);
                        // With the default maximum of 3, the third failure shows the lockout
                        // label.
                        if (iAttempts >= iMaxAttempts)
                        {
                            lblMaxAttemptsReached.Visible = true;
                            return;
                        }
                    }
                }
                else
                {
                    lblStatus.Text = ResourceText.GetString("CannotLoginMsg");
                    BadLoginAttempt("Login Failed:", sUsername, lblStatus.Text);
                }
            }
            catch (System.Exception errLogin)
            {
                // The exception message is appended to the localized text shown to the user and is
                // written to the log.
                string strErr = errLogin.Message;
                lblStatus.Text = ResourceText.GetString("CannotLoginMsg") + strErr;
                BadLoginAttempt("Login Failed:", sUsername, strErr);
            }
        }

        /// <summary>
        /// Shows the status label, logs "&lt;info&gt; [&lt;user&gt;] &lt;message&gt;", and empties
        /// both input fields, so the completed user name is not shown back.
        /// </summary>
        private void BadLoginAttempt (string sInfo, string sUsername, string sMessage)
        {
            lblStatus.Visible = true;
            Utility.WriteToLog(sInfo + " [" + sUsername + "] " + sMessage);
            txtUsername.Text = string.Empty;
            txtPassword.Value = string.Empty;
	    }

        /// <summary>
        /// Matching is case-insensitive, and any culture not listed gets UTF-8. For example,
        /// "zh-TW" gives BIG5 and "ko-KR" gives UTF-8.
        /// </summary>
        private string TranslateLanguageToCharset(String sLang)
        {
            switch (sLang.ToLower())
            {
                case "en-us":
                    return "UTF-8";
                case "fr-fr":
                case "it-it":
                case "de-de":
                case "es-es":
                    return "UTF-8";
                case "ja-jp":
                    return "ISO-2022-JP";
                case "zh-cn":
                    return "GB2312";
                case "zh-tw":
                    return "BIG5";
            }
            return "UTF-8";
        }

        #endregion

    }
}
