/*
 * Handles folder commands posted from the folder list page and answers each with a small XML
 * document whose result element holds "success" or an error text. Page_Load acts only when a user
 * is in session, the referrer contains folderlist.aspx and the posted sectoken equals
 * Session["SecToken"]. It then turns encoded ampersands in the folder name back into '&' and
 * dispatches on the action field. The handlers share a mail source cached in
 * Session["mailSource"]. The folder handlers strip the account node, XML-decode the path and
 * reject dot-only segments before calling the store.
 */
namespace Priveren.Web.Client
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.Profile;
    using System.Web.SessionState;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Priveren.Web.Client;
    using IMailAPI_NET;
    using Priveren.Web.Common;
    using Priveren.Web.Resources;
	using System.Web.SessionState;


    /// <summary>
    /// Summary description for FolderAction.
    /// </summary>
    public class FolderAction : System.Web.UI.Page,IRequiresSessionState
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Every branch writes XML, so the content type is set up front; a request that fails
            // the checks below gets an empty body.
            Response.ContentType = "text/xml";
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            UserData udUser = (UserData)Session["User"];

            string sReferer = string.Empty;
            try
            {
                // A missing Referer is treated as folderlist.aspx, so such a request passes the
                // location check below.
                if ( Request.ServerVariables["HTTP_REFERER"] != null  )
                    sReferer = Request.ServerVariables["HTTP_REFERER"].ToLower();
                else
                    sReferer = "folderlist.aspx";
             }
            catch(Exception x)
            {
                // If reading the header throws, an error document is written, but processing
                // continues with an empty referrer, which then fails the location check.
                Response.Write("<xml><result>" + Utility.XMLEncode(x.Message) + "</result></xml>");
            }

            int iLocation = sReferer.ToLower().IndexOf("folderlist.aspx");
            
            // All three conditions must hold, otherwise nothing is written; the referrer test is a
            // substring match on the lower-cased URL.
            if( udUser != null && iLocation != -1 && Request.Form["sectoken"] == Session["SecToken"].ToString())
            {
                string sAction = Request.Form["action"];
                string sFolder = Request.Form["folder"];

                if(sFolder != null)
                {
                    // Both the named and the numeric entity form of '&' become a literal
                    // ampersand, e.g. "R&amp;D" becomes "R&D".
                    if(sFolder.IndexOf("&amp;") != -1)
                    {
                      sFolder = sFolder.Replace("&amp;","&");   
                    }
                    if(sFolder.IndexOf("&#38;") != -1)
                    {
                        sFolder = sFolder.Replace("&#38;","&");   
                    }

                }
                
                // Action names match case-insensitively; "rename" and "addnew" both read the new
                // name from the newname field.
                switch(sAction.ToLower())
                {
                    case "delete":
                        DeleteFolder(udUser, sFolder);
                        break;
                    case "rename":
                        string sNewFolderName = Request.Form["newname"];
                        RenameFolder(udUser, sFolder, sNewFolderName);
                        break;
                    case "addnew":
                        string sName = Request.Form["newname"];
                        AddNewFolder(udUser,sFolder, sName);
                        break;
                    case "checknewmail":
                        CheckForNewMail(udUser, sFolder);
                        break;
                    case "updatediskspaceindicator":
                        UpdateDiskSpaceIndicator(udUser);
                        break;
					case "setwidthcookie":
						SetWidthCookie(udUser);
						break;
                    default:
                        Response.Write("<xml><result>Error: Invalid Action</result></xml>");
                        break;
                }
            }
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    

        }
        #endregion

        #region Private Methods

        private void UpdateDiskSpaceIndicator(UserData udUser)
        {
            // Same lazy pattern in every handler: the first one that finds no cached source builds
            // it from the user and stores it in the session for later requests.
            IMailSource mailSource = (IMailSource)Session["mailSource"];
            if (mailSource == null)
            {
                mailSource = Priveren.Web.Mail.MailSourceHelper.GetMailSource(udUser);
                Session["mailSource"] = mailSource;
            }

            try
            {
                // TotalSize is returned as a raw number in the size element; any exception from
                // the store becomes its message in result.
                long sizeOfFolder = mailSource.TotalSize();
                StringBuilder sbResult = new StringBuilder();
                sbResult.Append("<xml><result>success</result>");
                sbResult.AppendFormat("<size>{0}</size></xml>",Utility.XMLEncode(sizeOfFolder.ToString()));
                Response.Write(sbResult.ToString());
            }
            catch(Exception x)
            {
                Response.Write("<xml><result>" + Utility.XMLEncode(x.Message) + "</result></xml>");
            }
        }

        private void AddNewFolder(UserData udUser, string sFolder, string sNewFolderName)
        {
            IMailSource mailSource = (IMailSource)Session["mailSource"];
            if (mailSource == null)
            {
                mailSource = Priveren.Web.Mail.MailSourceHelper.GetMailSource(udUser);
                Session["mailSource"] = mailSource;
            }
            try
            {
                // ASCII names are used as they are, others are converted with ModBase64Encode; the
                // store and the newid element receive this encoded form.
                string encodedName = Utility.IsAscii(sNewFolderName) ? sNewFolderName : Utility.ModBase64Encode(sNewFolderName);

                // remove the top-level folder the indicates an account
                sFolder = Utility.RemoveEmailNode(sFolder, "email/");
                sFolder = Utility.XMLDecode(sFolder);
                // Both the parent path and the encoded new name are checked, so neither may
                // contain a segment made only of dots, such as "..".
                if (!IsMailboxRelativePath(sFolder) || !IsMailboxRelativePath(encodedName))
                {
                    Response.Write("<xml><result>Error: Invalid Folder</result></xml>");
                    return;
                }
                // An empty parent means a top-level folder: parent "Work" with name "Q1" gives
                // "Work/Q1", an empty parent gives just "Q1".
                if (sFolder.Length != 0) sFolder += "/";

                // The collision check uses the same combined path that CreateFolder later
                // receives.
                if (mailSource.DoesFolderExist(sFolder + encodedName))
                {
                    string sFolderCollisionError = ResourceText.GetString("DuplicateFolderName");
                    Response.Write("<xml><result>" + Utility.XMLEncode(sFolderCollisionError) + "</result></xml>");
                }
                else
                {
                    string relativeNewFolderPath = sFolder + encodedName;
                    string fullNewFolderPath = udUser.TopDirectory + "/" + relativeNewFolderPath;

                    StringBuilder sbResult = new StringBuilder();
                    // The limit covers the path including the user's top directory: a
                    // 200-character TopDirectory, the slash and a 60-character relative path make
                    // 261, which is refused without creating anything.
                    if (fullNewFolderPath.Length > 259)
                    {
                        sbResult.AppendFormat("<xml><result>{0}</result></xml>", Utility.XMLEncode(ResourceText.GetString("FolderPathTooLongError")));
                    }
                    else
                    {
                        mailSource.CreateFolder(relativeNewFolderPath);
                        sbResult.Append("<xml><result>success</result>");

                        // newname echoes the text the user typed, and newid the encoded name, so
                        // the client can display one and address the folder with the other.
                        sbResult.AppendFormat("<newname>{0}</newname>", Utility.XMLEncode(sNewFolderName));
                        sbResult.AppendFormat("<newid>{0}</newid></xml>", Utility.XMLEncode(encodedName));
                    }
                    Response.Write(sbResult.ToString());
               }
            }
            catch(Exception x)
            {
                Response.Write("<xml><result>" + Utility.XMLEncode(x.Message) + "</result></xml>");
            }
         
        }

        private void RenameFolder(UserData udUser, string sFolder, string sNewFolderName)
        {
            string sMsg = string.Empty;
            IMailSource mailSource = (IMailSource)Session["mailSource"];
            if (mailSource == null)
            {
                mailSource = Priveren.Web.Mail.MailSourceHelper.GetMailSource(udUser);
                Session["mailSource"] = mailSource;
            }
            
            sFolder = Utility.RemoveEmailNode(sFolder, "email/");

            try
            {
                string encodedName = Utility.IsAscii(sNewFolderName) ? sNewFolderName : Utility.ModBase64Encode(sNewFolderName);

                string sNewDest = string.Empty;
                sFolder = Utility.XMLDecode(sFolder);
                if (!IsMailboxRelativePath(sFolder) || !IsMailboxRelativePath(encodedName))
                {
                    Response.Write("<xml><result>Error: Invalid Folder</result></xml>");
                    return;
                }
                // An empty source folder falls through with no response written.
                if (sFolder.Length > 0)
                {
                
                    // The renamed folder stays under the same parent: "Work/Old" renamed to "New"
                    // gives "Work/New", while a top-level "Old" gives just "New".
                    if (sFolder.IndexOf("/") != -1)
                    {
                        int i = sFolder.LastIndexOf("/");
                        string path = sFolder.Substring(0, i);
                        sNewDest = path + "/" + encodedName;
                    }
                    else
                    {
                        sNewDest = encodedName;
                    }
                    
                    //here is where we check if the folder already exists
                    if (mailSource.DoesFolderExist(sNewDest))
                    {
                        sMsg = ResourceText.GetString("DuplicateFolderName");
                        Response.Write("<xml><result>" + Utility.XMLEncode(sMsg) + "</result></xml>");
                    }
                    else
                    {
                        string relativeNewFolderPath = sNewDest;
                        string fullNewFolderPath = udUser.TopDirectory + "/" + relativeNewFolderPath;

                        StringBuilder sbResult = new StringBuilder();
                        // Same 259-character check as AddNewFolder, applied to the destination
                        // path joined to TopDirectory.
                        if (fullNewFolderPath.Length > 259)
                        {
                            sbResult.AppendFormat("<xml><result>{0}</result></xml>", Utility.XMLEncode(ResourceText.GetString("FolderPathTooLongError")));
                        }
                        else
                        {
                            mailSource.RenameFolder(sFolder, sNewDest);
                            sbResult.Append("<xml><result>success</result>");
                            sbResult.AppendFormat("<newname>{0}</newname>", Utility.XMLEncode(sNewFolderName));
                            sbResult.AppendFormat("<newid>{0}</newid></xml>", Utility.XMLEncode(encodedName));
                        }
                        Response.Write(sbResult.ToString());
                    }
                }
            }
            catch (Exception x)
            {
                Response.Write("<xml><result>" + Utility.XMLEncode(x.Message) + "</result></xml>");
            }
            
        }

        private void CheckForNewMail(UserData udUser, String sFolder)
        {
            IMailSource mailSource = (IMailSource)Session["mailSource"];
            if (mailSource == null)
            {
                mailSource = Priveren.Web.Mail.MailSourceHelper.GetMailSource(udUser);
                Session["mailSource"] = mailSource;
            }

            try
            {
                //remove the indicator of where the email sources begin.
                sFolder = Utility.RemoveEmailNode(sFolder, "email/");
                sFolder = Utility.XMLDecode(sFolder);
                if (!IsMailboxRelativePath(sFolder))
                {
                    Response.Write("<xml><result>Error: Invalid Folder</result></xml>");
                    return;
                }
                // Any exception from GetFolder or from reading UnreadCount is reported through the
                // catch below.
                IMailFolder mbx = mailSource.GetFolder(sFolder);
                int iUnreadMsgs = mbx.UnreadCount;
                // The count is wrapped in a styled HTML fragment, e.g. 3 unread gives "(3)" inside
                // a folderUnreadMsgCount font tag. It is XML-encoded into counttext, so the client
                // gets both this markup and the bare number in count.
                string sCountText = "<font class=\"folderUnreadMsgCount\">" + "(" + iUnreadMsgs + ")" + "</font>";
                
                StringBuilder sbResult = new StringBuilder();
                sbResult.Append("<xml><result>success</result>");

                sbResult.AppendFormat("<counttext>{0}</counttext>",Utility.XMLEncode(sCountText));
                sbResult.AppendFormat("<count>{0}</count></xml>",iUnreadMsgs.ToString());

                Response.Write(sbResult.ToString());
            }
            catch( Exception x )
            {
                Response.Write("<xml><result>" + Utility.XMLEncode(x.Message) + "</result></xml>");
            }
                      
        }

        private void DeleteFolder( UserData udUser, string sFolder)
        {
            IMailSource mailSource = (IMailSource)Session["mailSource"];
            if (mailSource == null)
            {
                mailSource = Priveren.Web.Mail.MailSourceHelper.GetMailSource(udUser);
                Session["mailSource"] = mailSource;
            }

            try
            {
                //remove the indicator of where the email sources begin.
                sFolder = Utility.RemoveEmailNode(sFolder, "email/");
                sFolder = Utility.XMLDecode(sFolder);
                if (!IsMailboxRelativePath(sFolder))
                {
                    Response.Write("<xml><result>Error: Invalid Folder</result></xml>");
                    return;
                }

                // Deletion is delegated to the mail source; success is reported only if the call
                // returns without throwing.
                mailSource.DeleteFolder(sFolder);

                Response.Write("<xml><result>success</result></xml>");
                
            }
            catch(Exception x)
            {
                Response.Write("<xml><result>" + Utility.XMLEncode(x.Message) + "</result></xml>");
            }
        }

        /// <summary>
        /// Returns false when any segment, split on either slash and trimmed, is two or more
        /// characters made only of dots: "a/../b" fails, while "a/./b" passes because a single dot
        /// is allowed. Null counts as valid.
        /// </summary>
        private static bool IsMailboxRelativePath(string path)
        {
            if (path == null) return true;
            foreach (string segment in path.Split('/', '\\'))
            {
                string s = segment.Trim();
                if (s.Length >= 2 && s.Trim('.').Length == 0) return false;
            }
            return true;
        }

		private void SetWidthCookie(UserData udUser)
		{
			string sizeWidth = Request["SizeWidth"]; 
			if (sizeWidth != null)
			{
				try
				{
					// Convert.ToInt16 throws on non-numeric text and on values outside
					// -32768..32767, and the empty catch swallows that. Only a positive width is
					// stored, and the cookie keeps the original string, e.g. "250" is saved while
					// "0" and "40000" are ignored.
					short width = Convert.ToInt16(sizeWidth);
					if (width > 0 && udUser != null )
						Utility.SetCookieValue(udUser.Name, "iFolderListSize",sizeWidth);		
				}
				catch(Exception)
				{}

			}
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
