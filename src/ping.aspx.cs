namespace Priveren.Web.Client
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public partial class ping : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Session.Timeout is in minutes. With a timeout of 20, the page refreshes after 1190
            // seconds, ten seconds before the session would expire. A timeout under 1 minute gives
            // a zero or negative value.
            Response.AddHeader("Refresh", Convert.ToString((Session.Timeout * 60) - 10));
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
	}
}
