using System;
using System.Web.Profile;
using System.Data;
using System.IO;
using System.Text;
using System.Web;

using IMailAPI_NET;
using Priveren.Web.Common;
using Priveren.Web.Mail;

namespace Priveren.Web.Client
{
	/// <summary>
	/// This file is responsible for performing message actions in the message list page.
	/// </summary>
	public class MsgListAction : System.Web.UI.Page
	{
        #region Event Handling
        /// <summary>
        /// Event occurs as page is being initialized, page writes back error in XML format if it could not load, or success in XML format if it loaded correctly
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Arguments for event</param>
        protected void Page_Load(object sender, System.EventArgs e)
		{
            // This is set before any write, so every reply, error replies included, goes out as
            // UTF-8 XML with a result element.
            Response.ContentType = "text/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;
			// Check user name
			UserData udUser = (UserData) Session["User"];

			// Check referrer is msglist.aspx
			string sReferrer = string.Empty;
			// A request with no Referer header is treated as coming from msglist.aspx and passes
			// the referrer check.
			try
			{
				if(Request.ServerVariables["HTTP_REFERER"] != null )
				{
					sReferrer = Request.ServerVariables["HTTP_REFERER"].ToLower();
				}
				else
				{
					sReferrer = "msglist.aspx";
				}
			}
			catch(Exception ex)
			{
				// sReferrer stays empty after this, so the check below fails and no action runs.
				Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
			}
			// The referrer only has to contain the page name somewhere in the URL.
			int iIndexOfMsglist = sReferrer.ToLower().IndexOf("msglist.aspx");
			// may be called from folderlist.aspx if a new search is being done
			if (iIndexOfMsglist == -1)
			{
				iIndexOfMsglist = sReferrer.ToLower().IndexOf("folderlist.aspx");
			}

			// && short-circuits, so SecToken is read only once a user and a matching referrer are
			// present; it must then be in the session or ToString throws. If any condition fails,
			// the response stays empty.
			if ( udUser != null && iIndexOfMsglist != -1 && Request.Form["sectoken"] == Session["SecToken"].ToString() ) 
			{ 
				// The action must be posted. It is matched ignoring case.
				string sAction = Request.Form["action"];
				string sFolder = Request.Form["folder"];
				string sNewFolder = Request.Form["destfolder"];
				string sSequenceString = Request.Form["ID"];
				// Only the exact value "1" turns the search flag on.
				bool bSearch = (string.Compare(Request.Form["Search"], "1") == 0);

				// Check the string for the right action to occur
				switch (sAction.ToLower()) 
				{	
					// Delete message
					case "deleteselected":
						DeleteSelectedMessages(udUser, sSequenceString, sFolder, bSearch);
						break;
							
					// Delete all messages
					case "deleteall":
						DeleteAllMessages(udUser, sFolder);
						break;

					// Move messages
					case "moveselected":
						MoveMessages(udUser, sSequenceString, sFolder, sNewFolder, bSearch);
						break;

					// Copy messages
					case "copyselected":
						CopyMessages(udUser, sSequenceString, sFolder, sNewFolder);
						break;

					// Get message counts
					case "getmessagecounts":
						GetMessageCounts(udUser, sFolder);
						break;

					// Test for new messages
					case "newmessagesavailable":
						NewMessagesSinceLastRefresh(udUser);
						break;

					case "clearmessages":
						ClearStoredMessages(udUser);
						break;
					case "setserversidevalues":
						SetServersideValues();
						break;
					case "markunread":
						// This takes a single sequence number, not a comma list. It writes no
						// reply, and a non-numeric ID throws before the catch in
						// RemoveReadFlagInDS.
						MarkUnread(sSequenceString, sFolder);
						break;
					default:
						Response.Write("<xml><result>Error: Invalid Action</result></xml>");	
						break;	
				}
			}
		}

		#endregion

		#region "Web server logic"

        private void ClearStoredMessages(UserData udUser)
		{
			try
			{
				// The session's mail source is reused, and one is created and stored when the
				// session has none. The other actions follow the same pattern.
				IMailSource ims = (IMailSource) Session["mailSource"];
				if(null == ims)
				{
					ims = MailSourceHelper.GetMailSource(udUser);
					Session["mailSource"] = ims;
				}
				ClearMessageCache(udUser, ims.Folders);
				Response.Write("<xml><result>success</result></xml>");
			}
			catch(Exception ex)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
			}
		}

	
		/// <summary>
		/// Cache keys are the user name, "/", then the folder's last path segment, so "Inbox/Work"
		/// with delimiter "/" clears "name/Work". Subfolders are cleared recursively, and folders
		/// that share a leaf name share one key.
		/// </summary>
		private void ClearMessageCache(UserData udUser, System.Collections.ArrayList folders)
		{
			for(int idx = 0; idx < folders.Count; idx++)
			{
				IMailFolder folder = (IMailFolder) folders[idx];
				
				string name = folder.Name;
				int lastDelim = name.LastIndexOf(folder.Delimiter);
				// A delimiter at index 0 is not treated as a separator, so the name is kept whole.
				if(lastDelim > 0)
				{
					name = name.Substring(lastDelim + 1);
				}

				Cache.Remove(udUser.Name + "/" + name);
				if(folder.SubFolders.Count > 0)
				{
					ClearMessageCache(udUser, folder.SubFolders);
				}
			
			}
		}

        private void GetMessageCounts(UserData udUser, string sFolder)
		{
			try
			{
				// The client sends "email/"-prefixed paths. The prefix is removed for the lookup
				// and added back in the reply.
				sFolder = Utility.RemoveEmailNode(sFolder, "email/");
	
				IMailSource ims = (IMailSource) Session["mailSource"];
				if(null == ims)
				{
					ims = MailSourceHelper.GetMailSource(udUser);
					Session["mailSource"] = ims;
				}

				IMailFolder folder = null;
				folder = ims.GetFolder(sFolder);
				int messageCount = folder.Count;
				string count = Convert.ToString(messageCount);
				string sSearchCount = String.Empty;
				// The search count is left empty when no search result is stored.
				if(Session["SearchCount"] != null )
				{
					sSearchCount = Session["SearchCount"].ToString();
				}

				// get num messages per page, need to pass it back so we can update the statusbar
				string sPageSize = "10";
				if(Session["num_messages_per_page"] != null ) 
				{
					sPageSize = Session["num_messages_per_page"].ToString();
				}

				string newMessageCount = Convert.ToString(folder.UnreadCount);
				// For Drafts, unread reports the total count. The folder name match ignores case.
				if(String.Compare(sFolder, "Drafts", true) == 0)
				{
					newMessageCount = count;
				}
                StringBuilder xml = new StringBuilder();
                xml.Append("<xml>");
                xml.Append("<result>success</result>");
                xml.AppendFormat("<folder>email/{0}</folder>", Utility.XMLEncode(sFolder));
                xml.AppendFormat("<unread>{0}</unread>", newMessageCount);
                xml.AppendFormat("<total>{0}</total>", count);
                xml.AppendFormat("<search>{0}</search>", sSearchCount);
                xml.AppendFormat("<itemsperpage>{0}</itemsperpage>", sPageSize);
                xml.Append("</xml>");
				Response.Write(xml.ToString());
			}
			catch(Exception e)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(e.Message) + "</result></xml>");
			}
		}
	
        private void CopyMessages(UserData udUser, string sSeqNums, string sCurrentFolder, string sNewFolder)
		{
			try
			{
				IMailSource ims = (IMailSource) Session["mailSource"];
				if(null == ims)
				{
					ims = MailSourceHelper.GetMailSource(udUser);
					Session["mailSource"] = ims;
				}

				IMailFolder folder = ims.GetFolder(sCurrentFolder);

				sSeqNums = RemoveLastComma(sSeqNums);

				folder.CopyMessage(sNewFolder, sSeqNums);
				Response.Write("<xml><result>success</result></xml>");
			}
			catch(Exception ex)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
			}
		}

		/// <summary>
		/// Removes the last comma from the passed in string.
		/// </summary>
		/// <param name="sSeqNums"></param>
		/// <returns></returns>
		private string RemoveLastComma(string sSeqNums)
		{
		
			// Only one trailing comma is removed: "3,7," becomes "3,7" and "3,," becomes "3,".
			// Null input throws.
			if(sSeqNums.EndsWith(","))
			{
				sSeqNums = sSeqNums.Substring(0, sSeqNums.Length - 1);
			}
			return sSeqNums;
		}

        /// <summary>
        /// After the server move, the moved rows are dropped from the session message list so the
        /// list and the search count stay in step.
        /// </summary>
        private void MoveMessages(UserData udUser, string sSeqNums, string sCurrentFolder, string sNewFolder, bool bSearch)
		{
			try
			{
				IMailSource ims = (IMailSource) Session["mailSource"];
				if(null == ims)
				{
					ims = MailSourceHelper.GetMailSource(udUser);
					Session["mailSource"] = ims;
				}
				IMailFolder folder = ims.GetFolder(sCurrentFolder);

				sSeqNums = RemoveLastComma(sSeqNums);
				// MOVE the messages
				folder.MoveMessage(sNewFolder, sSeqNums);
				Response.Write("<xml><result>success</result></xml>");

				// delete from the ds if it's not all, other cases call delete or delete all message which will remove the items
				DeleteMessagesFromDS(sSeqNums, udUser, sCurrentFolder);
			}
			catch(Exception ex)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
			}
		}

        /// <summary>
        /// With delete_options "1" the messages are purged. Otherwise they go to Deleted, except
        /// messages already in Deleted, which are purged. Deleted is created if missing. Purges
        /// reply with purged true; moves reply through MoveMessages.
        /// </summary>
        private void DeleteSelectedMessages(UserData udUser, string sSequenceString, string sFolder, bool bSearch)
		{
			try
			{
				IMailSource ims = (IMailSource) Session["mailSource"];

				if(Session["delete_options"] != null && 
					string.Compare(Session["delete_options"].ToString(), "1", true) == 0) //PURGE messages
				{
					// Get virtual folder for user, obtained when user was authenticated and imail source created
					IMailFolder folder = ims.GetFolder(sFolder);

					sSequenceString = RemoveLastComma(sSequenceString);

					// delete sequenceNumbers messages from the folder
					folder.DeleteMessage(sSequenceString);

					Response.Write("<xml><result>success</result><purged>true</purged></xml>");

					DeleteMessagesFromDS(sSequenceString, udUser, sFolder);
				}
				else //just move to the Deleted folder
				{
					string destFolder = "Deleted";

					if(String.Compare(sFolder, "Deleted", true) == 0)
					{
						IMailFolder folder = ims.GetFolder(sFolder);

						sSequenceString = RemoveLastComma(sSequenceString);

						// delete sequenceNumbers messages from the folder
						folder.DeleteMessage(sSequenceString);

						Response.Write("<xml><result>success</result><purged>true</purged></xml>");

						DeleteMessagesFromDS(sSequenceString, udUser, sFolder);
					}
					else if(ims.DoesFolderExist(destFolder))
					{
						MoveMessages(udUser, sSequenceString, sFolder, destFolder, bSearch);
					}
					else
					{
						try
						{
							ims.CreateFolder(destFolder);
							MoveMessages(udUser, sSequenceString, sFolder, destFolder, bSearch);
						}
						catch(System.Exception exc)
						{
							// The outer catch encodes this message into the reply.
							throw new CustomException("An error occurred while creating the deleted folder.\n" + exc.ToString());
						}
					}
				}


			}
			catch(Exception ex)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
			}
		}

		private void MarkUnread(string sSeqNum, string sFolder)
		{
			RemoveReadFlagInDS(Convert.ToUInt32(sSeqNum), sFolder);
		}



		/// <summary>
		/// This sets the server flag when a mail source and folder exist, then appends the unread
		/// icon to column 1 of the cached row. The cached row changes only when exactly one row
		/// matches. All errors, including a missing message list, are ignored.
		/// </summary>
		private void RemoveReadFlagInDS(uint iSeqNbr, string sFolder)
		{
			try
			{
				IMailSource ims = (IMailSource) Session["mailSource"];
				IMailFolder folder = null;
				if(null != ims)
				{
					folder = ims.GetFolder(sFolder);
					if(null != folder)
					{
						folder.UpdateMessage(iSeqNbr,"","UNREAD");
					}
				}
				DataSet ds = (DataSet) HttpContext.Current.Session["MessageList"];
				DataView dv = new DataView(ds.Tables[0]);
				dv.AllowEdit = true;
				StringBuilder sb = new StringBuilder("");
				sb.Append("SeqNo = ");
				sb.Append(iSeqNbr.ToString());
				// iSeqNbr is a uint, so the filter is a plain number such as "SeqNo = 42".
				dv.RowFilter = sb.ToString();
				if(dv.Count == 1)
				{
					dv[0].BeginEdit();
					string sSubject = dv[0][1].ToString();
					dv[0][1] = sSubject + "<img src='images/msglistflagicons/unread.gif' border=0>";
					dv[0].EndEdit();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// This writes no reply. pageSize must be an integer string because it is stored as int.
		/// The width percentages go to cookies keyed by user name.
		/// </summary>
		private void SetServersideValues()
		{
			if(Session["User"] != null)
			{
				UserData user = (UserData) Session["User"];
				String userName = user.Name;
				if(Request["pageSize"] != null)
				{
					Session["num_messages_per_page"] = Convert.ToInt32(Request["pageSize"]);
				}
				if(Request["frameHeight"] != null)
				{
					//save this setting if preview pane is visible, otherwise show it hidden
					if(Session["show_preview_message"] == null || Session["show_preview_message"].ToString().ToLower() != "false")
					{
						// Any stored preview setting other than "false", ignoring case, counts as
						// visible.
						Utility.SetCookieValue(userName,"iMsgListSize",Request["frameHeight"]);
					}
				}

				if(Request["ToFromWidthPct"] != null)
				{
					Utility.SetCookieValue(userName,"ToFromWidthPct",Request["ToFromWidthPct"]);
				}
				if(Request["SubjectWidthPct"] != null)
				{
					Utility.SetCookieValue(userName,"SubjectWidthPct",Request["SubjectWidthPct"]);
				}
				if(Request["ReceivedWidthPct"] != null)
				{
					Utility.SetCookieValue(userName,"ReceivedWidthPct",Request["ReceivedWidthPct"]);
				}
				if(Request["SizeWidthPct"] != null)
				{
					Utility.SetCookieValue(userName,"SizeWidthPct",Request["SizeWidthPct"]);
				}
			}
		}

        /// <summary>
        /// AutoRefresh is in seconds. With 60, the check time is now minus 60 seconds, and
        /// "success" means the user's top directory was accessed after that.
        /// </summary>
        private void NewMessagesSinceLastRefresh(UserData udUser)
		{
			try
			{
				string refreshTime = AppSettings.GetSetting("AutoRefresh");
				double totalSeconds = 0.0;
				if(Utility.IsNumeric(refreshTime))
				{					
					DirectoryInfo dir = new DirectoryInfo(udUser.TopDirectory);
					DateTime accessTime = dir.LastAccessTime;
			
					// get app setting "AutoRefresh" which is in seconds
					totalSeconds = (-1) * Convert.ToDouble(refreshTime);
					DateTime dtCheckTime = DateTime.Now.AddSeconds(totalSeconds);
					
					// compare it to the LastAccessTime
					if(DateTime.Compare(dtCheckTime, accessTime) < 0)
					{
						Response.Write("<xml><result>success</result></xml>");
					}
					else
					{
						Response.Write("<xml><result>nothing has changed</result></xml>");
					}
				}
				else
				{
					Response.Write("<xml><result>Error: The application setting for the AutoRefresh value is not numeric.</result></xml>");
				}
			
			}
			catch(Exception ex)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
			}
		}

        /// <summary>
        /// delete_options "1" purges instead of moving. On success, the whole cached message list
        /// is dropped.
        /// </summary>
        private void DeleteAllMessages(UserData udUser, string sFolder)
		{
			try
			{
				// Clear folders (deleted, outbound parcels, outbound ready, outbound unsent)
				bool bPurgeAll = false;
				if(Session["delete_options"] != null && 
						string.Compare(Session["delete_options"].ToString(), "1", true) == 0)
				{
					bPurgeAll = true;
				}
				
				// Get virtual folder for user, obtained when user was authenticated and imail source created
				IMailSource ims = (IMailSource) Session["mailSource"];
				if(null == ims)
				{
					ims = MailSourceHelper.GetMailSource(udUser);
					Session["mailSource"] = ims;
				}
				IMailFolder folder = ims.GetFolder(sFolder);
				DataSet dsMessages = new DataSet();
				dsMessages = folder.GetMessagesAsDataSet("");
				bool success = folder.DeleteAllMessages(sFolder, bPurgeAll, ims, dsMessages);
				if(success)
				{
					Response.Write("<xml><result>success</result></xml>");
					DeleteMessagesFromDS("all", udUser, sFolder);

				}
				else
				{
					Response.Write("<xml><result>error</result></xml>");
				}
			}
			catch(Exception ex)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
			}
		}
	
		

		private void DeleteMessagesFromDS(string sSeqNums, UserData udUser, string sFolder)
		{
			// A list of digits and commas sorts before "all" and removes the matching rows. "all"
			// itself clears the entire cached list.
			if(string.Compare(sSeqNums, "all") == -1)
			{
				//remove items that are being deleted from the list
				if(HttpContext.Current.Session["MessageList"] != null)
				{
					int numberDeleted = RemoveItemsFromDS(sSeqNums);
					if(Session["SearchCount"] != null)
					{
						// SearchCount is stored as a boxed int and is reduced by the number of
						// rows actually removed.
						int nbr = (int)Session["SearchCount"];
						nbr = nbr-numberDeleted;
						Session["SearchCount"] = nbr;
					}
				}
			}
			else
			{
				HttpContext.Current.Session["MessageList"] = null;
			}
			
		}

		
		/// <summary>
		/// From "3,7," this builds the filter "SeqNo In ('3','7')", doubling any single quote. It
		/// returns -1 when no list is cached, otherwise the number of rows found.
		/// </summary>
		private int RemoveItemsFromDS(string sSeqNums)
		{
			DataSet ds = (DataSet)HttpContext.Current.Session["MessageList"];
			if(ds == null)
				return -1;

			sSeqNums = RemoveLastComma(sSeqNums);

			StringBuilder sb = new StringBuilder();
			sb.Append("SeqNo In ");
			sb.Append("('");
			sb.Append(sSeqNums.Replace("'", "''").Replace(",","','"));
			sb.Append("')");

			DataTable dt = ds.Tables[0];

			DataRow[] foundRows;

			foundRows = dt.Select(sb.ToString());

			int numberDeleted = foundRows.Length;
			for (int i = 0; i < foundRows.Length; i++)
			{
				// Delete only marks the row. It stays in the table as Deleted until changes are
				// accepted, and later Select calls skip it.
				foundRows[i].Delete();
			}

			return numberDeleted;
		}

	
#endregion

		#region Page Getter Properties

		/// <summary>
		/// Gets the user profile from HttpContext
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get { return (System.Web.Profile.DefaultProfile) Context.Profile; }
		}

		/// <summary>
		/// Gets the ApplicationInstance from Context
		/// </summary>
		protected ASP.global_asax ApplicationInstance
		{
			get { return (ASP.global_asax) Context.ApplicationInstance; }
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the Init event for the page.
		/// <para>Required method for Designer support.</para>
		/// </summary>
		/// <param name="e">An ventArgs containing event specific data</param>
		protected override void OnInit(EventArgs e)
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

	}
}
