/*
 * Confirms and then carries out the deletion of one contact. Page_Load localizes the buttons and
 * labels, finds the contact in the session's "contacts" list whose Id equals the "id" request
 * value, and shows its display name. On a postback Page_Load runs again before the click handler,
 * so btnYes_Click reuses the contact found there. It deletes that contact through the session's
 * "contactSource" from the folder in Session["folderId"]. Either button returns to Contacts.aspx
 * for that folder.
 */
namespace Priveren.Web.Client
{
    using System;
    using NetSpell.SpellChecker;
    using CuteEditor;
    using System.Web;
    using System.Text;
    using System.Web.Caching;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Collections;
    using ComponentArt.Web.UI;
    using Priveren.Web.Mail;
    using Priveren.Web.Common;
    using Priveren.Web.Resources;
    using IMailAPI_NET;
	using System.Web.SessionState;
	
	/// <summary>
	/// Confirms the deletion of a contact.
	/// </summary>
	/// 
	[ 
	Localize(Mode = LocalizeAttribute.LocalizeMode.ExpressionMap,
	 ResourceBaseName="Priveren.Web.Resources.Strings")]
	public class ConfirmDelete : System.Web.UI.Page,IRequiresSessionState
	{
		#region aspx Layout

		protected Label lblConfirmDeletion;
		protected Label lblDeleteContactMsg;
		protected Label lblItems;
		protected Button btnYes;
		protected Button btnNo;
		protected HtmlForm Form1;

		#endregion
		
		/// <summary>
		/// Set only by Page_Load, on every request. If no session contact matches the requested id
		/// it stays null, and setting lblItems.Text then throws.
		/// </summary>
		protected IContact contact;

		#region Page Load
		protected void Page_Load(object sender, System.EventArgs e)
		{
			btnYes.Text = ResourceText.GetString("btnYes");
			btnNo.Text = ResourceText.GetString("btnNo");
			lblConfirmDeletion.Text = ResourceText.GetString("lblConfirmDeletion");
			lblDeleteContactMsg.Text = ResourceText.GetString("lblDeleteContactMsg");
			btnNo.ToolTip = ResourceText.GetString("btnNoTT");
			btnYes.ToolTip = ResourceText.GetString("btnYesTT");

			IContactSource contactSource = (IContactSource) Session["contactSource"];
			ArrayList contacts = (ArrayList)Session["contacts"];

			// Linear scan with no break, so if several contacts share the id the last one wins.
			// Request["id"] is parsed again on each pass, and a non-numeric value throws
			// FormatException.
			for(int i=0; i<contacts.Count; i++)
				if(((IContact)contacts[i]).Id == int.Parse(Request["id"])) contact = (IContact)contacts[i];

			lblItems.Text = contact.DisplayName;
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

		protected void btnNo_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("Contacts.aspx?cf=" + Session["folderId"]);
		}

		protected void btnYes_Click(object sender, System.EventArgs e)
		{
			try
			{
				IContactSource contactSource = (IContactSource) Session["contactSource"];
				contactSource.deleteContact(contact, int.Parse(Session["folderId"].ToString()));
				// Passing false lets the request finish instead of throwing ThreadAbortException,
				// so the redirect itself never lands in the catch below.
				Response.Redirect("Contacts.aspx?cf=" + Session["folderId"], false);
			}
			catch(Exception x)
			{
				Response.Write(ResourceText.GetString("CouldNotDeleteContactMsg") + " " + x.ToString());
			}
		}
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
