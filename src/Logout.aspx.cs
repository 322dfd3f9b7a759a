namespace Priveren.Web.Client {
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Security;
	using IMailAPI_NET;


	/// <summary>
	/// Summary description for logout.
	/// </summary>
	public partial class Logout : Page, IRequiresSessionState
	{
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

            // The name is read before the loop below disposes the session objects, this one
            // included.
            if( Session["User"] != null )
            {
				UserData userData = (UserData)this.Session["User"];
                Priveren.Web.Common.Utility.WriteToLog("Logout: [" + userData.Name + "]" );
			}
			
			// STEP #1: Dispose the session objects
			for(int i = 0; i < this.Session.Count; i++)
			{
				// TIP: Use a Try..Catch block in case some objects have already
				//      been destroyed/disposed
				try
				{
					// Setting each slot to null instead of removing it keeps Session.Count fixed,
					// so the index stays valid.
					object _obj = Session[i];
					// If the object implements the IDisposable then call Dispose()
					if(_obj is System.IDisposable)
					{
						System.IDisposable _disposable_obj = (System.IDisposable) _obj;
						_disposable_obj.Dispose();
					}
				}
				catch(Exception)
				{
				}
				
				Session[i] = null; // remove it from the session
			}

			// STEP #2: Remove all items from the Session object
			Session.RemoveAll();

			// Abandon ends the session after this request. RemoveAll clears the items for the rest
			// of this request, and SignOut drops the forms authentication ticket.
			Session.Abandon();
			FormsAuthentication.SignOut();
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
