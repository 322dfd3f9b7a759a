using System;
using Microsoft.Win32;

using Priveren.Web.Common;
using Priveren.Web.Mail;
namespace Priveren.Web.Client
{
	/// <summary>
	/// Page that allows to go to the administration pages of iMail server if authorized.
	/// </summary>
	public class AdminNav : System.Web.UI.Page
	{
		#region  Standard Event Handling

		#region  Verbatim Code
		/// <summary>
		/// Builds the admin login URL. While the session holds a mail source with a user, it writes
		/// a hidden form that posts the stored login name and password to that URL. With no valid
		/// session it redirects there instead.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// read the WebRoot registry value
			string webroot = null;
			RegistryKey key = null;
			try
			{
				// A missing key, a non-string value or any read error falls through to the
				// "IAdmin" default set in the finally block.
				key = Registry.LocalMachine.OpenSubKey(@"Software\Priveren\IMail\Global");
				if(null != key)
				{
					webroot = (string) key.GetValue("WebRoot", "IAdmin");
				}
			}
			catch(Exception){}
			finally
			{
				if(null != key)
				{
					key.Close();
				}
				// This runs after the catch as well, so webroot is never null or empty past this
				// point.
				if(null == webroot || 0 == webroot.Length)
				{
					webroot = "IAdmin";
				}
			}

			string sLogin = String.Empty;

			// Check what kind of connection we had, since url from submit form need to post on same kind of channel
			if(Request.IsSecureConnection == true)
				sLogin = String.Format("https://{0}/{1}/login.asp", Request.ServerVariables["HTTP_HOST"], webroot);
			else
				sLogin = String.Format("http://{0}/{1}/login.asp", Request.ServerVariables["HTTP_HOST"], webroot);

			// check if the session is still valid
			IMailSource ims = (IMailSource) Session["mailSource"];
			// if session is OK
			if( ims != null && ims.User!= null )
			{           
				// If either value is missing, nothing is written and no redirect happens, which
				// leaves an empty page.
				if( System.Web.HttpContext.Current.Session["Word"] != null &&
					System.Web.HttpContext.Current.Session["SecToken"] != null )
				{
					string sWord= System.Web.HttpContext.Current.Session["Word"].ToString();				 
					string sToken= System.Web.HttpContext.Current.Session["SecToken"].ToString();
									
					// The decrypted text is the password with SecToken appended. For "secret" plus
					// token "ab12" it is "secretab12", length 10; 10 minus 4 leaves "secret".
					sWord = CryptoUtil.DecryptTripleDES(sWord);

					// strip off the cookie value.  should be right after the password
					sWord = sWord.Substring(0,sWord.Length-sToken.Length);
					
					// Both values are attribute-encoded so quotes or angle brackets cannot end the
					// value early. Session["LoginName"] must be set here or ToString throws.
					string aspForm = String.Format("<form method=\"post\" name=\"forumLogin\" action=\"{0}\">{1}<input type=\"hidden\" size=\"0\" name=\"sUsername\" value=\"{2}\">{3}<input type=\"hidden\" size=\"0\" name=\"sPassword\" value=\"{4}\">{5}<input type=\"hidden\" size=\"0\" name=\"sLanguage\" value=\"en\">{6}</form>{7}", sLogin, System.Environment.NewLine, System.Web.HttpUtility.HtmlAttributeEncode(Session["LoginName"].ToString()), System.Environment.NewLine, System.Web.HttpUtility.HtmlAttributeEncode(sWord), System.Environment.NewLine, System.Environment.NewLine, System.Environment.NewLine);
					
					Response.Write( aspForm );
				}
			}
			// session is expired - redirect to the admin login page
			else
				Response.Redirect(sLogin);
		}
		#endregion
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

		#region  Verbatim Code

		#region  Web Form Designer generated code
		/// <summary>
		/// Raises the Init event for the page.
		/// Required method for Designer support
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

		#endregion
	}
}
