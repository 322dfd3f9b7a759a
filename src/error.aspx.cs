namespace Priveren.Web.Client {
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Priveren.Web.Resources;
	using Priveren.Web.Common;

	/// <summary>
	/// Summary description for ErrorPage.
	/// </summary>
	[Priveren.Web.Resources.Localize(Mode=Priveren.Web.Resources.LocalizeAttribute.LocalizeMode.LocalizeAll, 
         ResourceBaseName="Priveren.Web.Resources.Strings")] 
	public partial class Error : Page, IRequiresSessionState
	{
		#region Controls

		protected System.Web.UI.WebControls.Image imgError;
		protected System.Web.UI.WebControls.Label lblErrorPageMsg;
		protected System.Web.UI.WebControls.HyperLink hlPreviousPage;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		#endregion

        protected new System.Web.Profile.DefaultProfile Profile
        {
            get {
                return (System.Web.Profile.DefaultProfile)this.Context.Profile;
            }
        }
        protected new ASP.global_asax ApplicationInstance
        {
            get {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }
		
		protected void Page_Load(object sender, System.EventArgs e)
		{

			// Language Intialize basic resources (some overwritten below)
			lblErrorPageMsg.Text = ResourceText.GetString("lblErrorPageMsg");
			hlPreviousPage.Text = ResourceText.GetString("hlPreviousPage");
			lblError.Text = ResourceText.GetString("UnknownError"); // default msg

            // Can only hit this page if the user is authorized
            System.Security.Principal.IPrincipal user = System.Web.HttpContext.Current.User;
            // Response.Redirect ends the response here, so the code below never runs for anonymous
            // users.
            if (user.Identity.IsAuthenticated == false)
            {
                Response.Redirect("Login.aspx");
            }

			// If no CustomException is stored, the label keeps the default text.
			try
			{
				// Exception Event
				CustomException err = Session["LastException"] as CustomException;
				if (err != null)
					lblError.Text = err.DisplayMessage;
			}
            catch (Exception ex)
            {
                // Unknown Error
                lblError.Text = ex.Message;
            }
            finally
            {
                // reset the error (CatchAll) and continue processing
                Server.ClearError();
                // Server.ClearError runs on every path, so the error no longer propagates from
                // this request. Flush sends the buffered output.
                Response.Flush();
            }
		}

		#region Web Form Designer generated code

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
