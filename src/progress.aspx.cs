namespace Priveren.Web.Client {
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Security;

	public partial class Progress : Page, IRequiresSessionState
	{

        /// <summary>
        /// Typed access to Context.Profile. The cast throws InvalidCastException if the profile is
        /// of another type.
        /// </summary>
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

		#region Declared Controls

		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		#endregion


		/// <summary>
		/// There is no server-side work on load.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit raises Init, so anything it wires is ready
		/// for that event.
		/// </summary>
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
