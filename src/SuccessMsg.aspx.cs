/*
 * Shows the confirmation after a message is sent and writes a client-side viewMessageList function
 * that leads back to a folder listing or closes the window. Page_Load decides through
 * hdnCloseWindow whether closing applies: from a closewindow request value if present, otherwise
 * from the compose_in session option. It then sets link texts, with save_to_sent_folder choosing
 * the sent-link wording. ClientSideScript reads the same hidden value, so it is built only after
 * that decision, together with the current folder and the show_preview_message option.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Priveren.Web.Common;
using Priveren.Web.Mail;
using Priveren.Web.Resources;

namespace Priveren.Web.Client
{
	/// <summary>
	/// Confirmation page shown after a message was sent.
	/// </summary>
    [Localize(Mode = LocalizeAttribute.LocalizeMode.None, ResourceBaseName = "Priveren.Web.Resources.Strings")]
	public partial class SuccessMsg : System.Web.UI.Page
	{
        #region UI controls 

        protected System.Web.UI.WebControls.Label lblSentMessage;
        protected System.Web.UI.WebControls.HyperLink hypReturn;
        protected System.Web.UI.WebControls.HyperLink hypViewSent;
        protected System.Web.UI.WebControls.Label lblNoClickMsg;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnCloseWindow;

        #endregion
        #region Page Events
        protected void Page_Load(object sender, System.EventArgs e)
        {
			lblSentMessage.Text = ResourceText.GetString("lblSentMessage");

			// Check if the Query String contains CloseWindow parameter
			if (Request["closewindow"] != null && Request["closewindow"].Length > 0)
		    {
				// Request[] searches the query string, form, cookies and server variables. Any
				// non-empty value is copied unchanged, so only an exact "true" leads to closing
				// later.
				hdnCloseWindow.Value = Request["closewindow"];
			}
            // Check if the user has selected to compose the message in window
            else if((Session["compose_in"]!= null) && (Session["compose_in"].ToString() == "0" ))
            {
				// Without a parameter, a compose_in value of "0" selects the closing behavior.
				hdnCloseWindow.Value = "true";
			}
			else
			{
				hdnCloseWindow.Value = "false";
			}

            // Case-sensitive: "True" or "1" take the other branch.
            if (hdnCloseWindow.Value == "true")
            {
                lblNoClickMsg.Text = ResourceText.GetString("lblNoClickMsg1");
                hypReturn.Text = ResourceText.GetString("hypReturnText1");
                
                // Only an explicit "false" (any case) counts as not saved; a missing session value
                // is treated as saved.
                if (Session["save_to_sent_folder"] != null && Session["save_to_sent_folder"].ToString().ToLower() == "false")
                {
                    hypViewSent.Text = ResourceText.GetString("hypViewSentText1");
                    hypViewSent.NavigateUrl = "";
                }
                else
                {
                    hypViewSent.Text = ResourceText.GetString("hypViewSentText2");
                    hypViewSent.NavigateUrl = "";
                }
            }
            else
            {
                lblNoClickMsg.Text = ResourceText.GetString("lblNoClickMsg2");
                hypReturn.Text = ResourceText.GetString("hypReturnText2");
                
                if (Session["save_to_sent_folder"] != null && Session["save_to_sent_folder"].ToString().ToLower() == "false")
                {
                    hypViewSent.Text = ResourceText.GetString("hypViewSentText3");
                    hypViewSent.NavigateUrl = "";
                }
                else
                {
                    hypViewSent.Text = ResourceText.GetString("hypViewSentText4");
                    // The only branch that wires the sent link to the script, asking for the Sent
                    // folder.
                    hypViewSent.Attributes.Add("onclick", "viewMessageList('Sent');");
                }
            }

            // The single space tells viewMessageList to use the session's current folder.
            hypReturn.Attributes.Add("onclick", "viewMessageList(' ');");
            Page.RegisterStartupScript("LoadMessageList", ClientSideScript());
        }

        /// <summary>
        /// Emits viewMessageList(folder). A ' ' argument is replaced by the session folder. Asking
        /// for 'sent' while the session folder is something else selects email/Sent in the
        /// folderlist frame without reloading it. The function then either loads a list into
        /// rightframe or closes the window. For example, with folder "Inbox" and previews on, a
        /// click on the sent link loads msglistwpreview.aspx?folder=Sent.
        /// </summary>
        private string ClientSideScript()
        {
            string folder = string.Empty;
            if (Session["folder"] != null)
            {
                folder = Session["folder"].ToString();
            }

            System.Text.StringBuilder s = new System.Text.StringBuilder("");
            s.Append("<script language=\"javascript\">");
            s.Append(Environment.NewLine);
            s.Append("function viewMessageList(folder)");
            s.Append(Environment.NewLine);
            s.Append("{");
            s.Append(Environment.NewLine);
            s.Append("   if (folder == ' ')");
            s.Append(Environment.NewLine);
            s.Append("   {");
            s.Append(Environment.NewLine);
            s.Append("	 folder = '" + Utility.HandleJavascriptReservedChars(folder) + "'");
            s.Append(Environment.NewLine);
            s.Append("   }");
            s.Append(Environment.NewLine);
            // The session folder is lowercased and written in as a literal, so this check is fixed
            // when the page is rendered.
            s.Append("   if ((folder.toLowerCase() == 'sent') && ('" + Utility.HandleJavascriptReservedChars(folder.ToLower()) + "' != 'sent'))");
            s.Append(Environment.NewLine);
            s.Append("   {");
            s.Append(Environment.NewLine);
            s.Append("   parent.frames['folderlist'].SelectNodeNoMsgReload('email/Sent');");
            s.Append(Environment.NewLine);
            s.Append("   }");
            s.Append(Environment.NewLine);
            // Decided at render time from the value Page_Load put into hdnCloseWindow.
            if (hdnCloseWindow.Value != "true")
            {
                string sShowDetails = string.Empty;
                // Only an explicit "false" selects the list without a preview pane.
                if (Session["show_preview_message"] != null && Session["show_preview_message"].ToString().ToLower() == "false")
                {
                    sShowDetails = "false";
                }
                else
                {
                    sShowDetails = "true";
                }
                if (sShowDetails == "true")
                {
                    s.Append("parent.top.frames['rightframe'].location.replace('msglistwpreview.aspx?folder=' + escape(folder));");
                }
                else
                {
                    s.Append("parent.top.frames['rightframe'].location.replace('msglist.aspx?folder=' + escape(folder));");
                }
                s.Append(Environment.NewLine);
            }
            else
            {
                s.Append("window.close();");
                s.Append(Environment.NewLine);
            }
            s.Append("}");
            s.Append(Environment.NewLine);
            s.Append("</script>");
            s.Append(Environment.NewLine);
            return s.ToString();
        }
        #endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit raises the Init event.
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
	}
}
