/*
 * Builds the XML for a client-side tree control: the signed-in user's mail folders, contact
 * folders, and fixed calendar, rules and options nodes, written as the page response. Page_Load
 * sets the response headers and passes the session's UserData to GenerateFoldersXML. That method
 * reuses or creates the mail source kept in session under "mailSource". It stores a fresh contact
 * source under "contactSource" and joins the item strings returned by the helper methods inside
 * one root element. Mail and contact subfolders are built recursively. Any failure outside the
 * contacts step is replaced by a one-item error tree.
 */
namespace Priveren.Web.Client
{
	using System;
    using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.Text;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using System.Web.Security;
    using IMailAPI_NET;
	using Priveren.Web.Common;
	using Priveren.Web.Mail;
	using Priveren.Web.Resources;

	/// <summary>
	/// Creates XML directory structure for TreeView.
	/// </summary>
	public partial class FoldersXML : System.Web.UI.Page
	{
		/// <summary>
		/// The headers are set before anything is written. The body is produced only when a User
		/// object is in session.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The tree reflects session state and live folder counts, so the response is marked
			// not cacheable and every load rebuilds it.
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Response.ContentType = "text/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;

		    // Without a User in session nothing is written, so the client gets an empty text/xml
		    // body instead of a tree.
		    if (Session["User"] != null)
            {
                UserData udUser = (UserData)Session["User"];
                GenerateFoldersXML(udUser);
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

		private void GenerateFoldersXML(IMailAPI_NET.UserData udUser)
		{
			try
			{
                // The mail source is created once per session through MailSourceHelper and reused
                // afterwards. If the helper returns null, null is stored, and the next request
                // tries again.
                IMailSource mfRoot = (IMailSource)Session["mailSource"];
				if (mfRoot == null)
				{
					mfRoot = MailSourceHelper.GetMailSource(udUser);
					Session["mailSource"] = mfRoot;
				}

				//generate the source tree xml
				StringBuilder sbMe = new StringBuilder();

				sbMe.Append("<tree id=\"0\">");

				// With no mail source the email node is left out, but the contacts, rules and
				// options nodes are still produced.
				if (mfRoot != null)
				{

					string strImage0 = "mail.gif";
					string strImage1 = "mail.gif";
					string strImage2 = "mail.gif";
					
					// The email root is sent open, so it shows expanded. It cannot be edited or
					// deleted but accepts additions. Its child folders from GenerateMailFoldersXML
					// go inside it, before the closing tag.
					sbMe.Append("<item ");
					sbMe.AppendFormat("id=\"{0}\" ", "email");
					sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("Email")));
					sbMe.Append("open=\"true\" ");
					sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
					sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
					sbMe.AppendFormat("im2=\"{0}\">", strImage2);
					sbMe.Append("<userdata name=\"editable\">false</userdata>");
					sbMe.Append("<userdata name=\"deletable\">false</userdata>");
					sbMe.Append("<userdata name=\"addable\">true</userdata>");
					sbMe.Append("<userdata name=\"actiontype\">mailrootnode</userdata>");
					sbMe.Append(GenerateMailFoldersXML(mfRoot.Folders));
					sbMe.Append("</item>");

				}

				// A new contact source is built on every request and overwrites the one in
				// session, even if getFolders then fails. The contacts string is appended only
				// after GenerateContactFoldersXML returns it complete, so a failure leaves no
				// half-built contacts markup in sbMe.
				try
				{
				    IContactSource contactSource = new WgsContactSource(udUser);
                    Session["contactSource"] = contactSource;
					sbMe.Append(GenerateContactFoldersXML(contactSource.getFolders(), contactSource.publicContactsExist()));

				}
				catch{
					// This fallback keeps the normal "contacts" id and label but uses the error
					// icon. It has no child items and no editable, deletable or addable flags.
					sbMe.Append("<item ");
					sbMe.AppendFormat("id=\"{0}\" ", "contacts");
					sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("MainContactsNode")));
					sbMe.AppendFormat("im0=\"{0}\" ", "icn_error_16.gif");
					sbMe.AppendFormat("im1=\"{0}\" ", "icn_error_16.gif");
					sbMe.AppendFormat("im2=\"{0}\">", "icn_error_16.gif");
					sbMe.Append("<userdata name=\"actiontype\">contacts</userdata>");
					sbMe.Append("</item>");
				}

				// The session value is unboxed straight to bool. If "webCalLink" is absent, this
				// throws and the outer catch replaces the whole tree with the error tree.
				if((bool)Session["webCalLink"])
				{
					sbMe.Append(GenerateCalendarFolderXML());
				}

                // Rules and options are always the last two top-level items, in this order.
                sbMe.Append(GenerateRulesFolderXML());

				sbMe.Append(GenerateOptionsFolderXML());

				sbMe.Append("</tree>");	
				
				// The document is written in one call only after every part is built. A failure
				// before this point has written nothing, so the catch can send a complete
				// replacement tree.
				Response.Write(sbMe.ToString());
			}
			catch (Exception ex)
			{
			    // The client always receives a well-formed tree. On failure it holds a single
			    // "error" item with a localized message, the exception text as an XML-encoded
			    // tooltip, and actiontype "error".
			    StringBuilder errxml = new StringBuilder();
				errxml.Append("<tree id=\"0\">");
				errxml.Append("<item ");
                                errxml.AppendFormat("id=\"{0}\" ", "error");
                                errxml.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("ErrLoadingFolderTreeXML")));
                                errxml.AppendFormat("tooltip=\"{0}\" ", Utility.XMLEncode(ex.Message));
                                errxml.AppendFormat("im0=\"{0}\" ", "icn_error_16.gif");
                                errxml.AppendFormat("im1=\"{0}\" ", "icn_error_16.gif");
                                errxml.AppendFormat("im2=\"{0}\">", "icn_error_16.gif");
                                errxml.Append("<userdata name=\"actiontype\">error</userdata>");                                errxml.Append("</item>");
				errxml.Append("</tree>");	
				
				Response.Write(errxml.ToString());
            }
                          
		}

		/// <summary>
		/// Builds the rules leaf. Its id and its text are both the localized "Rules" string, so the
		/// id depends on the current language. All three flags are false.
		/// </summary>
		private string GenerateRulesFolderXML()
		{
			StringBuilder sbMe = new StringBuilder();
			string strImage0 = "rules.gif";
			string strImage1 = "rules.gif";
			string strImage2 = "rules.gif";
			
			sbMe.Append("<item ");
			sbMe.AppendFormat("id=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("Rules")));
			sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("Rules")));
			sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
			sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
			sbMe.AppendFormat("im2=\"{0}\">", strImage2);
			sbMe.Append("<userdata name=\"editable\">false</userdata>");
			sbMe.Append("<userdata name=\"deletable\">false</userdata>");
			sbMe.Append("<userdata name=\"addable\">false</userdata>");
			sbMe.Append("<userdata name=\"actiontype\">rules</userdata>");
			sbMe.Append("</item>");

			return sbMe.ToString();
		}

		/// <summary>
		/// Builds the calendar leaf. Like the rules node, its id is the localized "lnkWebCal" text,
		/// and it takes no edits, deletions or additions.
		/// </summary>
		private string GenerateCalendarFolderXML()
		{
			StringBuilder sbMe = new StringBuilder();
			string strImage0 = "calendar.gif";
			string strImage1 = "calendar.gif";
			string strImage2 = "calendar.gif";
			
			sbMe.Append("<item ");
			sbMe.AppendFormat("id=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("lnkWebCal")));
			sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("lnkWebCal")));
			sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
			sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
			sbMe.AppendFormat("im2=\"{0}\">", strImage2);
			sbMe.Append("<userdata name=\"editable\">false</userdata>");
			sbMe.Append("<userdata name=\"deletable\">false</userdata>");
			sbMe.Append("<userdata name=\"addable\">false</userdata>");
			sbMe.Append("<userdata name=\"actiontype\">calendar</userdata>");
			sbMe.Append("</item>");

			return sbMe.ToString();
		}

		/// <summary>
		/// Builds the options leaf with the localized "lnkOptions" text as both id and label, and
		/// all flags false.
		/// </summary>
		private string GenerateOptionsFolderXML()
		{
			StringBuilder sbMe = new StringBuilder();
			string strImage0 = "options.gif";
			string strImage1 = "options.gif";
			string strImage2 = "options.gif";
			
			sbMe.Append("<item ");
			sbMe.AppendFormat("id=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("lnkOptions")));
			sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("lnkOptions")));
			sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
			sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
			sbMe.AppendFormat("im2=\"{0}\">", strImage2);
			sbMe.Append("<userdata name=\"editable\">false</userdata>");
			sbMe.Append("<userdata name=\"deletable\">false</userdata>");
			sbMe.Append("<userdata name=\"addable\">false</userdata>");
			sbMe.Append("<userdata name=\"actiontype\">options</userdata>");
			sbMe.Append("</item>");

			return sbMe.ToString();
		}

		/// <summary>
		/// Builds the public contacts item with the fixed id "contacts/-1" instead of a folder Id.
		/// The client can tell it apart by its actiontype "publiccontacts".
		/// </summary>
		private string GeneratePublicContactFoldersXML()
		{
			StringBuilder sbMe = new StringBuilder();
			string strImage0 = "icn_public_contacts.gif";
			string strImage1 = "icn_public_contacts.gif";
			string strImage2 = "icn_public_contacts.gif";
			
			sbMe.Append("<item ");
			sbMe.AppendFormat("id=\"contacts/{0}\" ", Utility.XMLEncode("-1"));
			sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(ResourceText.GetString("PublicContactsText")));
			sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
			sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
			sbMe.AppendFormat("im2=\"{0}\">", strImage2);
			sbMe.Append("<userdata name=\"editable\">false</userdata>");
			sbMe.Append("<userdata name=\"deletable\">false</userdata>");
			sbMe.Append("<userdata name=\"addable\">false</userdata>");
			sbMe.Append("<userdata name=\"actiontype\">publiccontacts</userdata>");
			sbMe.Append("</item>");

			return sbMe.ToString();
		}

		/// <summary>
		/// Opens the contacts root, adds the public contacts item first when requested, then adds
		/// one item per top-level folder (Parent == 0) with its descendants nested inside, and
		/// closes the root. A folder whose Parent id matches no folder in the list is never
		/// emitted.
		/// </summary>
		private string GenerateContactFoldersXML(ArrayList folders, bool bHasPublicContacts)
		{
			string strImage0 = "addressbook.gif";
			string strImage1 = "addressbook.gif";
			string strImage2 = "addressbook.gif";

			StringBuilder sbMe = new StringBuilder();
			PropertyCollection  xmlAttributes = new PropertyCollection();

			string strLabel;

			strLabel = Utility.XMLEncode(ResourceText.GetString("MainContactsNode"));
            
			sbMe.Append("<item ");
			sbMe.AppendFormat("id=\"{0}\" ", "contacts");
			sbMe.AppendFormat("text=\"{0}\" ", strLabel);
			sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
			sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
			sbMe.AppendFormat("im2=\"{0}\">", strImage2);
			sbMe.Append("<userdata name=\"editable\">false</userdata>");
			sbMe.Append("<userdata name=\"deletable\">false</userdata>");
			sbMe.Append("<userdata name=\"addable\">false</userdata>");
			sbMe.Append("<userdata name=\"actiontype\">contactsrootnode</userdata>");

			// Add public contacts entry
			if(bHasPublicContacts)
			{
				sbMe.Append(GeneratePublicContactFoldersXML());
			}

			string strName = String.Empty;
			for (int i = 0; i < folders.Count; i++)
			{
				// The icons are reset on every pass because a shared folder overrides them.
				// Without the reset, the shared icon would carry over to the following folders.
				strImage0 = "bookclosed.gif";
				strImage1 = "bookopen.gif";
				strImage2 = "bookclosed.gif";

				IContactFolder cFolder = (IContactFolder) folders[i];
				
				if(cFolder.Shared)
				{
					strImage0 = "ipswcontacts.gif";
					strImage1 = "ipswcontacts.gif";
					strImage2 = "ipswcontacts.gif";
				}


				// Only top-level folders are handled here. All others are reached through
				// GenerateContactSubFoldersXML.
				if (cFolder.Parent == 0)
				{
					strName = cFolder.Name;
                    // A top-level folder named "contacts", ignoring case and surrounding spaces,
                    // is shown under the localized "Contacts" string instead.
                    if (strName.ToLower().Trim() == "contacts")
                    {
                        strName = ResourceText.GetString("Contacts");
                    }

					StringBuilder name = new StringBuilder(strName);
					// Shared folders with a non-empty Owner get the owner in brackets. For
					// example, Name "Sales" with Owner "admin" is shown as "Sales (admin)".
					if (cFolder.Shared)
					{
						if ((cFolder.Owner != null) && (cFolder.Owner.Length > 0))
						{
							name.Append(" (");
							name.Append(cFolder.Owner);
							name.Append(')');
						}
					}

					sbMe.Append("<item ");
					sbMe.AppendFormat("id=\"contacts/{0}\" ", Utility.XMLEncode(cFolder.Id.ToString()));
					sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(name.ToString()));
					sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
					sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
					sbMe.AppendFormat("im2=\"{0}\">", strImage2);
					// The nested subfolder items are placed inside this item, ahead of its
					// userdata elements.
					sbMe.Append(GenerateContactSubFoldersXML(folders, cFolder.Id));

					sbMe.Append("<userdata name=\"editable\">false</userdata>");
					sbMe.Append("<userdata name=\"deletable\">false</userdata>");
					sbMe.Append("<userdata name=\"addable\">false</userdata>");
					sbMe.Append("<userdata name=\"actiontype\">contacts</userdata>");

					sbMe.Append("</item>");

				}
			}

			sbMe.Append("</item>");

			return sbMe.ToString();
		}

		/// <summary>
		/// Returns the items for every folder whose Parent equals iFolderID, each with its own
		/// descendants nested through recursion. The Parent links must form a tree, because the
		/// recursion stops only when no folder names the given id as its parent. The Parent != 0
		/// check keeps top-level folders out even if this is called with 0.
		/// </summary>
		private string GenerateContactSubFoldersXML(ArrayList folders, int iFolderID)
		{
			// Subfolders always use the book icons and their raw Name. Unlike top-level folders,
			// they get no shared icon, owner suffix or "Contacts" renaming.
			string strImage0 = "bookclosed.gif";
			string strImage1 = "bookopen.gif";
			string strImage2 = "bookclosed.gif";

			StringBuilder sbMe = new StringBuilder();

			for (int i = 0; i < folders.Count; i++)
			{
				IContactFolder cFolder = (IContactFolder) folders[i];
				if ((iFolderID == cFolder.Parent) && (cFolder.Parent != 0))
				{
					sbMe.Append("<item ");
					sbMe.AppendFormat("id=\"contacts/{0}\" ", Utility.XMLEncode(cFolder.Id.ToString()));
					sbMe.AppendFormat("text=\"{0}\" ", Utility.XMLEncode(cFolder.Name.ToString()));
					sbMe.AppendFormat("im0=\"{0}\" ", strImage0);
					sbMe.AppendFormat("im1=\"{0}\" ", strImage1);
					sbMe.AppendFormat("im2=\"{0}\">", strImage2);
					sbMe.Append(GenerateContactSubFoldersXML(folders, cFolder.Id));

					sbMe.Append("<userdata name=\"editable\">false</userdata>");
					sbMe.Append("<userdata name=\"deletable\">false</userdata>");
					sbMe.Append("<userdata name=\"addable\">false</userdata>");
					sbMe.Append("<userdata name=\"actiontype\">contacts</userdata>");

					sbMe.Append("</item>");

				}
			}

			return sbMe.ToString();
		}

		/// <summary>
		/// Builds one item per folder and buffers Inbox, Sent, Deleted and Drafts separately from
		/// the rest. They are emitted in the order Inbox, Drafts, Sent, Deleted, then the others in
		/// input order. The method calls itself for subfolders, so the same rules apply at every
		/// level.
		/// </summary>
		private string GenerateMailFoldersXML(ArrayList folders)
		{
			StringBuilder sbOtherFolders = new StringBuilder();
			StringBuilder sbInbox = new StringBuilder();
			StringBuilder sbSent = new StringBuilder();
			StringBuilder sbDeleted = new StringBuilder();
			StringBuilder sbDrafts = new StringBuilder();

			for (int i = 0; i < folders.Count; i++)
			{
				IMailFolder mf = (IMailFolder) folders[i];
				string strName = mf.DisplayName;

				// Only the text after the last delimiter is kept. For example, "Work/Projects"
				// with '/' becomes "Projects". A name with no delimiter, or one only at position
				// 0, is kept whole.
				int nLastIndexDelimiter = strName.LastIndexOf(mf.Delimiter);
				if (nLastIndexDelimiter > 0)
				{
					strName = strName.Substring(nLastIndexDelimiter+1);
				}
				
				int msgCount = mf.UnreadCount;
				int iTotal = mf.Count;

				string strImage0 = string.Empty;
				string strImage1 = string.Empty;
				string strImage2 = string.Empty;

				string strLabel;
				string strAltText = string.Empty;
				// With unread messages, the label adds a styled count, for example "(3)" for 3
				// unread. The tooltip text (strAltText) never includes the count.
				if (msgCount > 0)
				{
					strLabel = ResourceText.GetSpecialFolderName(strName) + " <font class=\"folderUnreadMsgCount\">(" + msgCount + ")</font>";
					strAltText = ResourceText.GetSpecialFolderName(strName);
				}
				else
				{
					strLabel = ResourceText.GetSpecialFolderName(strName);
					strAltText = strLabel;
				}

				// For drafts, the count shown is the total message count rather than the unread
				// count, so 5 drafts with 0 unread still show "(5)". This test uses the trimmed
				// display name, while the switch below uses mf.Name.
				if ((iTotal > 0) && (strName.ToLower() == "drafts"))
				{
					strLabel = ResourceText.GetSpecialFolderName(strName) + " <font class=\"folderUnreadMsgCount\">(" + iTotal + ")</font>";
				}
				
				// set defaults values for custom folder
				strImage0 = "folderclosed.gif";
				strImage1 = "folderopen.gif";
				strImage2 = "folderclosed.gif";

				decimal dFolderSize = 0;
				string strFolderSizeUnits = "";
				string strFolderSizeAmt = "";

				string strOutput = string.Empty;

				// check for system folder images
				switch(mf.Name.ToLower())
				{
					case "inbox":
						sbInbox.Append("<item ");
						sbInbox.AppendFormat("id=\"email/{0}\" ", Utility.XMLEncode(mf.Name));
						// Ampersands in the label are replaced first, then Utility.XMLEncode runs
						// over the whole label, including the count markup.
						strOutput = strLabel.Replace("&", "&amp;");
						strOutput = Utility.XMLEncode(strOutput);
						sbInbox.AppendFormat("text=\"{0}\" ", strOutput);
						// The tooltip is the HTML-encoded alt text, then the size amount rounded
						// to 2 places, then the localized unit name that GetCorrectDisplayUnits
						// picked for the same size.
						dFolderSize = mf.Size;
						strFolderSizeUnits = Utility.GetCorrectDisplayUnits(dFolderSize);
						strFolderSizeAmt = Utility.GetCorrectDisplayAmt(dFolderSize, 2);
						sbInbox.AppendFormat("tooltip=\"{0} {1} {2}\" ", Server.HtmlEncode(strAltText), strFolderSizeAmt, ResourceText.GetString(strFolderSizeUnits));
						sbInbox.AppendFormat("im0=\"{0}\" ", "ipswinbox.gif");
						sbInbox.AppendFormat("im1=\"{0}\" ", "ipswinbox.gif");
						sbInbox.AppendFormat("im2=\"{0}\">", "ipswinbox.gif");

                        // Inbox cannot be renamed or deleted but accepts new subfolders.
                        sbInbox.Append("<userdata name=\"editable\">false</userdata>");
                        sbInbox.Append("<userdata name=\"deletable\">false</userdata>");
                        sbInbox.Append("<userdata name=\"addable\">true</userdata>");
						sbInbox.Append("<userdata name=\"actiontype\">mail</userdata>");
						// Subfolders are built by the same method, so their special names and
						// ordering are handled the same way at that level.
						if (mf.SubFolders.Count > 0)
						{
							sbInbox.Append(GenerateMailFoldersXML(mf.SubFolders));
						}

						sbInbox.Append("</item>");
								
						break;
					case "sent":
						sbSent.Append("<item ");
						sbSent.AppendFormat("id=\"email/{0}\" ", Utility.XMLEncode(mf.Name));
						strOutput = strLabel.Replace("&", "&amp;");
						strOutput = Utility.XMLEncode(strOutput);
						sbSent.AppendFormat("text=\"{0}\" ", strOutput);
						dFolderSize = mf.Size;
						strFolderSizeUnits = Utility.GetCorrectDisplayUnits(dFolderSize);
						strFolderSizeAmt = Utility.GetCorrectDisplayAmt(dFolderSize, 2);
						sbSent.AppendFormat("tooltip=\"{0} {1} {2}\" ", Server.HtmlEncode(strAltText), strFolderSizeAmt, ResourceText.GetString(strFolderSizeUnits));
						sbSent.AppendFormat("im0=\"{0}\" ", "ipswsent.gif");
						sbSent.AppendFormat("im1=\"{0}\" ", "ipswsent.gif");
						sbSent.AppendFormat("im2=\"{0}\">", "ipswsent.gif");
                        sbSent.Append("<userdata name=\"editable\">false</userdata>");
                        // Sent, Deleted and Drafts differ from Inbox only in icon and in being
                        // deletable.
                        sbSent.Append("<userdata name=\"deletable\">true</userdata>");
                        sbSent.Append("<userdata name=\"addable\">true</userdata>");
						sbSent.Append("<userdata name=\"actiontype\">mail</userdata>");
						if (mf.SubFolders.Count > 0)
						{
							sbSent.Append(GenerateMailFoldersXML(mf.SubFolders));
						}
						sbSent.Append("</item>");
						break;
					case "deleted":
						sbDeleted.Append("<item ");
						sbDeleted.AppendFormat("id=\"email/{0}\" ", Utility.XMLEncode(mf.Name));
						strOutput = strLabel.Replace("&", "&amp;");
						strOutput = Utility.XMLEncode(strOutput);
						sbDeleted.AppendFormat("text=\"{0}\" ", strOutput);
						dFolderSize = mf.Size;
						strFolderSizeUnits = Utility.GetCorrectDisplayUnits(dFolderSize);
						strFolderSizeAmt = Utility.GetCorrectDisplayAmt(dFolderSize, 2);
						sbDeleted.AppendFormat("tooltip=\"{0} {1} {2}\" ", Server.HtmlEncode(strAltText), strFolderSizeAmt, ResourceText.GetString(strFolderSizeUnits));
						sbDeleted.AppendFormat("im0=\"{0}\" ", "ipswdeleted.gif");
						sbDeleted.AppendFormat("im1=\"{0}\" ", "ipswdeleted.gif");
						sbDeleted.AppendFormat("im2=\"{0}\">", "ipswdeleted.gif");
                        sbDeleted.Append("<userdata name=\"editable\">false</userdata>");
                        sbDeleted.Append("<userdata name=\"deletable\">true</userdata>");
                        sbDeleted.Append("<userdata name=\"addable\">true</userdata>");
						sbDeleted.Append("<userdata name=\"actiontype\">mail</userdata>");
						if (mf.SubFolders.Count > 0)
						{
							sbDeleted.Append(GenerateMailFoldersXML(mf.SubFolders));
						}
						sbDeleted.Append("</item>");
						break;
					case "drafts":
						sbDrafts.Append("<item ");
						sbDrafts.AppendFormat("id=\"email/{0}\" ", Utility.XMLEncode(mf.Name));
						strOutput = strLabel.Replace("&", "&amp;");
						strOutput = Utility.XMLEncode(strOutput);
						sbDrafts.AppendFormat("text=\"{0}\" ", strOutput);
						dFolderSize = mf.Size;
						strFolderSizeUnits = Utility.GetCorrectDisplayUnits(dFolderSize);
						strFolderSizeAmt = Utility.GetCorrectDisplayAmt(dFolderSize, 2);
						sbDrafts.AppendFormat("tooltip=\"{0} {1} {2}\" ", Server.HtmlEncode(strAltText), strFolderSizeAmt, ResourceText.GetString(strFolderSizeUnits));
						sbDrafts.AppendFormat("im0=\"{0}\" ", "ipswdrafts.gif");
						sbDrafts.AppendFormat("im1=\"{0}\" ", "ipswdrafts.gif");
						sbDrafts.AppendFormat("im2=\"{0}\">", "ipswdrafts.gif");
                        sbDrafts.Append("<userdata name=\"editable\">false</userdata>");
                        sbDrafts.Append("<userdata name=\"deletable\">true</userdata>");
                        sbDrafts.Append("<userdata name=\"addable\">true</userdata>");
						sbDrafts.Append("<userdata name=\"actiontype\">mail</userdata>");
						if (mf.SubFolders.Count > 0)
						{
							sbDrafts.Append(GenerateMailFoldersXML(mf.SubFolders));
						}
						sbDrafts.Append("</item>");
						break;
					default:
						sbOtherFolders.Append("<item ");
						sbOtherFolders.AppendFormat("id=\"email/{0}\" ", Utility.XMLEncode(mf.Name));
						strOutput = strLabel.Replace("&", "&amp;");
						strOutput = Utility.XMLEncode(strOutput);
						sbOtherFolders.AppendFormat("text=\"{0}\" ", strOutput);
						dFolderSize = mf.Size;
						strFolderSizeUnits = Utility.GetCorrectDisplayUnits(dFolderSize);
						strFolderSizeAmt = Utility.GetCorrectDisplayAmt(dFolderSize, 2);
						sbOtherFolders.AppendFormat("tooltip=\"{0} {1} {2}\" ", Server.HtmlEncode(strAltText), strFolderSizeAmt, ResourceText.GetString(strFolderSizeUnits));
						sbOtherFolders.AppendFormat("im0=\"{0}\" ", strImage0);
						sbOtherFolders.AppendFormat("im1=\"{0}\" ", strImage1);
						sbOtherFolders.AppendFormat("im2=\"{0}\">", strImage2);
						// Only folders outside the four special names are marked editable.
						sbOtherFolders.Append("<userdata name=\"editable\">true</userdata>");
                        sbOtherFolders.Append("<userdata name=\"deletable\">true</userdata>");
                        sbOtherFolders.Append("<userdata name=\"addable\">true</userdata>");
						sbOtherFolders.Append("<userdata name=\"actiontype\">mail</userdata>");
						if (mf.SubFolders.Count > 0)
						{
							sbOtherFolders.Append(GenerateMailFoldersXML(mf.SubFolders));
						}
						sbOtherFolders.Append("</item>");
						break;
				}

			}

			// The buffers are joined in a fixed order whatever the input order. For example,
			// [Sent, Work, Inbox, Drafts] comes out as Inbox, Drafts, Sent, Work. Two folders with
			// the same special name land in one buffer in input order.
			sbInbox.Append(sbDrafts).Append(sbSent).Append(sbDeleted).Append(sbOtherFolders);
			return sbInbox.ToString();
		}
	}
}
