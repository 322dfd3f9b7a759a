namespace Priveren.Web.Client
{
    using System;
    using System.Data;
    using System.Text;
    using System.Web;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.IO;
    using Priveren.Web.Common;
    using Priveren.Web.Resources;
    using IMailAPI_NET;

	/// <summary>

	///		Summary description for Toolbar.
	/// </summary> 	
	/// 
	[ 
	Localize(Mode = LocalizeAttribute.LocalizeMode.ExpressionMap,
	 ResourceBaseName="Priveren.Web.Resources.Strings")]
 
	public class Toolbar : System.Web.UI.UserControl
	{
        protected Label lblLoggedIn;
        protected Label lblUserInfo;
        protected LinkButton lnkLogOut;
        protected ImageLinkButton lnkHelp;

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

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
            //Load the LocalizedText only when designer does not 
            //The designer shows this controll with the localized text of 
            //the host language. The local version remains the same as the .resx
            //is not loaded.

			lnkHelp.Text = ResourceText.GetString("lnkHelp");
			lnkLogOut.Text = ResourceText.GetString("lnkLogOut");
			lblLoggedIn.Text = ResourceText.GetString("lblLoggedIn");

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
		
		//this should always be true, but for Callbacks framesEnabled array must be changed to false, so the toolbar will know what type of request originally came from the frame
        private bool _FramesEnabled = true;

        #region Page Load

        protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		#endregion

		#region Public Properties
		public bool FramesEnabled
		{
			get{return _FramesEnabled;}
			set{_FramesEnabled = value;}
		}

		//this property sets what will be the target of the form when it is submitted.  
		private string _TargetFrame = "main";
		public string TargetFrame
		{
			get{return _TargetFrame;}
			set{_TargetFrame = value;}
		}
		#endregion
		
		#region Event Handlers
		protected void OnLogOut_Click(object sender, System.EventArgs e)
		{
			// Passing true ends the current response right away, so nothing after this point runs.
			Response.Redirect("Logout.aspx", true);
		}

		protected void OnHelpClick(object sender, System.EventArgs e)
		{
			// Help is looked up under help/<UI culture>/, for example help/fr-FR/. If not found
			// there, it falls back to help/index.htm.
			string sCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
			string sHelpPath = "help/index.htm";
			StringBuilder sbHelpPath = new StringBuilder("");

			sbHelpPath.AppendFormat("help/{0}/", sCulture);

			//the iClient help is in the culture specific help directory
			if(File.Exists(Server.MapPath(sbHelpPath.ToString() + "iclient.htm")))
				sHelpPath = sbHelpPath.ToString() + "iclient.htm"; 

			//iClient help is implemented as index.htm
			if(File.Exists(Server.MapPath(sbHelpPath.ToString() + "index.htm")))
				sHelpPath = sbHelpPath.ToString() + "index.htm"; 

            //pretty the window pop up eveywhere, ie popups are consistently covered up by the main window
            string w = "<script>var w=window.open('" + sHelpPath + "', 'Help_Window', 'width=800,height=600,toolbar=no,location=no,directories=no,status=no,menubar=no,scrollbars=yes,copyhistory=yes,resizable=yes'); w.focus();</script>";
			// The script is written straight into the response ahead of the page's own output. It
			// opens, or reuses, the window named Help_Window and brings it to the front.
			Response.Write(w);
		}

		#endregion
        
        /// <summary>
        /// Passes straight through to the label. Label does not encode Text, so callers pass
        /// display-ready text.
        /// </summary>
        public string LoggedInUser
        {
            set { lblUserInfo.Text = value; }
            get { return lblUserInfo.Text; }
        }

	}
}
