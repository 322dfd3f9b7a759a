using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Priveren.Web.Common;
using Priveren.Web.Resources;

namespace Priveren.Web.Client
{
	/// <summary>
	/// Identifies that the page was inadvertently not found, provides the 
	/// link for the return back to Inbox and apologizes for the inconvenience.
	/// </summary>
	[LocalizeAttribute( ResourceBaseName="Priveren.Web.Resources.Strings")]
	public class FileNotFound : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		/// <summary>
		/// Controls declared in the markup. Page_Load only fills their text.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblApologies;
		protected System.Web.UI.WebControls.Label lblPageNotFound;
		protected System.Web.UI.WebControls.Label lblPageNotFoundSpelling;
		protected System.Web.UI.WebControls.HyperLink hlPreviousPage;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.Profile.DefaultProfile Profile
		{
			get { return ( System.Web.Profile.DefaultProfile ) Context.Profile; }
		}
		protected ASP.global_asax ApplicationInstance
		{
			get { return ( ASP.global_asax ) Context.ApplicationInstance; }
		}

		/// <summary>
		/// Needs no session or user data, so it can show even when the user is not signed in.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			//Set the page text
			lblApologies.Text = ResourceText.GetString("lblApologies");
			lblPageNotFound.Text = ResourceText.GetString("lblPageNotFound");
			lblPageNotFoundSpelling.Text = ResourceText.GetString("lblPageNotFoundSpelling");
			// The link's NavigateUrl comes from the markup.
			hlPreviousPage.Text = ResourceText.GetString("ClickHereReturnMsg");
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
	}
}
