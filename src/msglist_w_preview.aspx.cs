 /*
  * Renders the message list frameset by filling placeholders in the layouts/outlook.txt template
  * with a frame size and the names and URLs of a top and a bottom frame. Render chooses each frame
  * from the query string or from defaults and passes each URL through PageOrDefault. It then
  * HTML-attribute-encodes names and URLs and writes the filled template before the page's own
  * output.
  */
 using System;
 using System.Web;
 using System.Web.SessionState;
 using System.Web.UI;
 using System.Web.UI.WebControls;
 using System.Web.UI.HtmlControls;
 using Priveren.Web.Resources;
 using Priveren.Web.Common;
 using IMailAPI_NET;


namespace Priveren.Web.Client
{
	public class MsgListWPreview : System.Web.UI.Page
	{

		

		protected override void Render( System.Web.UI.HtmlTextWriter writer )
		{
			string sResult			= string.Empty;
			string sTopName			= string.Empty;
			string sTopPage			= string.Empty;
			string sBottomName		= string.Empty;
			string sBottomPage		= string.Empty;
			string sQueryString		= string.Empty;
			string sFile			= string.Empty;

			sQueryString = Request.ServerVariables["QUERY_STRING"];


			// The template is read from disk on every request.
			sFile = Server.MapPath( "layouts/outlook.txt" );
			System.IO.StreamReader re = System.IO.File.OpenText( sFile );
			sResult = re.ReadToEnd();
			re.Close();

			if ( Request.QueryString["toppage"] != null )
			{
				sTopPage = Request.QueryString["toppage"];
				if ( Request.QueryString["topname"] != null )
				{
					sTopName = Request.QueryString["topname"];
				}
				else
				{
					// Without topname, the name is derived from the page, e.g. Folders.aspx
					// becomes folders.
					sTopName = sTopPage.ToLower().Replace( ".aspx", "" );
				}
				
			}
			else
			{
				sTopName = "MsgList";
				
				// The whole incoming query string is forwarded to MsgList, e.g. f=Inbox gives
				// MsgList.aspx?f=Inbox; with no query string, the top frame shows waiting.htm.
				if ( sQueryString.Length > 0 )
				{
					sTopPage = "MsgList.aspx?" + sQueryString;
				}
				else
				{
					sTopPage = "waiting.htm";
				}
			
			}
			
		

			// Frame size value setting from Session

			if( Session["User"] != null ){
				UserData udUser = (UserData)Session["User"];
				// The cookie is per user, e.g. user1 reads the cookie user1_iMsgListSize.
				string sFrameSizeKey = udUser.Name + "_" + "iMsgListSize";
				// The stored size is used only when it is positive. A missing, zero, negative or
				// non-numeric value gives the 275 default.
				int iFrameSize;
				if (  Request.Cookies[sFrameSizeKey] != null &&  Int32.TryParse(Request.Cookies[sFrameSizeKey].Value, out iFrameSize) && iFrameSize > 0 )
				{
					// Replace substitutes every occurrence of the placeholder in the template.
					sResult = sResult.Replace("<msglist-frame-size>", iFrameSize.ToString());				
				}
				else
				{
					sResult = sResult.Replace("<msglist-frame-size>", "275");
				}
			}else{
				sResult = sResult.Replace("<msglist-frame-size>", "275");
			}


			// Applied after the defaults are chosen, so a toppage value from the query string is
			// checked as well.
			sTopPage = PageOrDefault( sTopPage, "waiting.htm" );

			sResult = sResult.Replace( "<top-frame-name>", HttpUtility.HtmlAttributeEncode( sTopName ) );
			sResult = sResult.Replace( "<top-frame-page>", HttpUtility.HtmlAttributeEncode( sTopPage ) );
		
			if ( Request.QueryString["bottompage"] != null )
			{
				sBottomPage	= Request.QueryString["bottompage"];
				if ( Request.QueryString["bottomname"] != null )
				{
					sBottomName = Request.QueryString["bottomname"];
				}
				else
				{
					sBottomName = sBottomPage.ToLower().Replace( ".aspx", "" );
				}
			}
			else
			{
				sBottomName = "previewpane";
				sBottomPage = "previewmsg.aspx";
			}
			
			sBottomPage = PageOrDefault( sBottomPage, "previewmsg.aspx" );

			sResult = sResult.Replace( "<bottom-frame-name>", HttpUtility.HtmlAttributeEncode( sBottomName ) );
			sResult = sResult.Replace( "<bottom-frame-page>", HttpUtility.HtmlAttributeEncode( sBottomPage ) );

			writer.Write( sResult );
			// The page's own markup is written after the template.
			base.Render( writer );
		}

		private static string PageOrDefault( string page, string defaultPage )
		{
			int colon = page.IndexOf( ':' );
			if ( colon < 0 )
			{
				return page;
			}
			string scheme = page.Substring( 0, colon );
			if ( scheme.IndexOfAny( new char[] { '/', '?', '#' } ) >= 0 )
			{
				return page;
			}
			scheme = scheme.Trim().ToLower();
			if ( scheme == "http" || scheme == "https" )
			{
				return page;
			}
			return defaultPage;
		}
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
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
