namespace Priveren.Web.Client {
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Security.Principal;
	
	using IMailAPI_NET;
	using Priveren.Web.Mail;

	/// <summary>
	/// Streams one message body part as a download. MailboxName, SequenceNumber, PartReference and
	/// Encoding must all be present, or the page writes nothing; SequenceNumber must parse as a
	/// uint, or Parse throws.
	/// </summary>
	public class DownLoad : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {

		#region "Controls Section"
	
		protected HtmlForm Form1;

		#endregion

		#region "Code"
	
		protected new System.Web.Profile.DefaultProfile Profile {
			get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}
	
		protected new ASP.global_asax ApplicationInstance {
			get { return (ASP.global_asax)Context.ApplicationInstance; }
		}
	
	
		/// <summary>
		/// Page Load event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// check if user already logged in
			IPrincipal principal = HttpContext.Current.User;
			// Response.Redirect ends the request by default, so the code below runs only for
			// authenticated users.
			if(principal.Identity.IsAuthenticated == false)
			{
				Response.Redirect("Login.aspx");
			}

			String sMailbox = Request.QueryString["MailboxName"];
			String sSequence = Request.QueryString["SequenceNumber"];
			String sFileName = Request.QueryString["FileName"];
			String sPartReference = Request.QueryString["PartReference"];
			String sEncoding = Request.QueryString["Encoding"];

			if(Session["User"]!=null) {
				UserData udUser=(UserData)Session["User"];

				if(sMailbox != null && sSequence != null && sPartReference != null && sPartReference != null && sEncoding != null)
				{
					uint nSequence = uint.Parse(sSequence);

					byte[] aBytes;

					aBytes = NimMessage.GetRawMessageBodyPart(udUser, sMailbox, nSequence, sPartReference, sEncoding);

					// The file name is URL-encoded so that spaces and separators cannot break the
					// header value; browsers show the filename* form (RFC 6266) decoded.
					Response.AddHeader("Content-disposition", "attachment; filename=" + HttpUtility.UrlEncode(sFileName) + "; filename*=UTF-8''" + Uri.EscapeDataString(sFileName ?? String.Empty));
					Response.ContentType = "application/octet-stream";

					// An empty part still produces an empty attachment response.
					if(aBytes.Length > 0)
						Response.OutputStream.Write(aBytes, 0, aBytes.Length);
					
					Response.Flush();
					// End stops the rest of the page from rendering, so only the part bytes reach
					// the client.
					Response.End();
				}
			}
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {

		}
		#endregion
	}
}
