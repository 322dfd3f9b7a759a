using System;
using System.Text;

using IMailAPI_NET;
using Priveren.Web.Client;
using Priveren.Web.Common;

namespace Priveren.Web.Client
{
	/// <summary>
	/// This file is responsible for performing actions in the rules management page.
	/// </summary>
	public class RulesAction : System.Web.UI.Page
	{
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

		#region  Page Events

		/// <summary>
		/// Event occurs as page is being initialized, page writes back error in XML format if it could not load, or success in XML format if it loaded correctly
		/// </summary>
		/// <param name="sender">Object that raised the event</param>
		/// <param name="e">Arguments for event</param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // This is set before any write, so every reply is UTF-8 XML with a result element.
            Response.ContentType = "text/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;
			if ( Session["User"] != null ) 
			{ 
				// Check user name
				UserData udUser = (UserData) Session["User"];

				// Check referrer is rules.aspx
				string sReferrer = String.Empty;
				try
				{
					if(Request.ServerVariables["HTTP_REFERER"] != null )
					{
						sReferrer = Request.ServerVariables["HTTP_REFERER"].ToLower();
					}
					else
					{
						// Without a Referer header, the request is treated as coming from
						// rules.aspx.
						sReferrer = "rules.aspx";
					}
				}
				catch(Exception ex)
				{
					// sReferrer stays empty after this, so the check below fails and nothing else
					// is written.
					Response.Write("<xml><result>" + Utility.XMLEncode(ex.Message) + "</result></xml>");
				}

				int iIndexOfRules = sReferrer.ToLower().IndexOf("rules.aspx");

				// The non-short-circuit & runs all three operands, so SecToken must be in the
				// session or ToString throws. If any condition fails, the response stays empty.
				if ((udUser != null) & (iIndexOfRules != -1) & (Request.Form["sectoken"] == Session["SecToken"].ToString()))
				{			
					string sAction = Request.Form["action"];
					// A missing ID converts to 0, and a non-numeric one throws before the switch.
					// The action must be posted and is matched ignoring case.
					int iSequenceNumber = Convert.ToInt32(Request.Form["ID"]);
								
					// Check the string for the right action to occur
					switch (sAction.ToLower()) 
					{	
						// Delete rule 		
						case "delete":
							DeleteRule(udUser, iSequenceNumber);
							break;
								
						case "moveup":
							MoveRuleUp(udUser, iSequenceNumber);
							break;

						case "movedown":
							MoveRuleDown(udUser, iSequenceNumber);
							break;
						default:
							Response.Write("<xml><result>Error: Invalid Action</result></xml>");	
							break;	
					}
				}
			}
			else 
			{
				Response.Write("<xml><result>" + Utility.XMLEncode("Session Expired") + "</result></xml>");
			}	
		}

		#endregion

        #region "HTTP Response Writing Methods"

        /// <summary>
        /// Each action loads the user's rules fresh, changes one, and saves the .rul file. Success
        /// is written only after the save; any failure returns its message instead.
        /// </summary>
        private void DeleteRule(UserData udUser, int iRuleID)
		{
			try
			{						
				RulesCollection rulesCollection = new RulesCollection(udUser.Name, udUser.Domain);
				
				// remove rule
				rulesCollection.Remove(iRuleID);

				// update .rul file
				rulesCollection.SaveRules();

				Response.Write("<xml><result>success</result></xml>");
			} 
			catch (Exception e)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(e.Message) + "</result></xml>");
			}
		}

        private void MoveRuleUp(UserData udUser, int iRuleID)
		{
			try
			{						
				RulesCollection rulesCollection = new RulesCollection(udUser.Name, udUser.Domain);
				
				// move rule up
				rulesCollection.MoveUp(iRuleID);

				// update .rul file
				rulesCollection.SaveRules();

				Response.Write("<xml><result>success</result></xml>");
				
			} 
			catch (Exception e)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(e.Message) + "</result></xml>");
			}
		}

        private void MoveRuleDown(UserData udUser, int iRuleID)
		{
			try
			{						
				RulesCollection rulesCollection = new RulesCollection(udUser.Name, udUser.Domain);
				
				// move rule down
				rulesCollection.MoveDown(iRuleID);

				// update .rul file
				rulesCollection.SaveRules();

				Response.Write("<xml><result>success</result></xml>");
			} 
			catch (Exception e)
			{
				Response.Write("<xml><result>" + Utility.XMLEncode(e.Message) + "</result></xml>");
			}
		}
        #endregion

		#region  Web Form Designer generated code
		/// <summary>
		/// Raises the Init event for the page.
		/// <para>Required method for Designer support</para>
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
