namespace Priveren.Web.Client
{
  using System;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;
  using System.Web.SessionState;

  using IMailAPI_NET;

  using Priveren.Web.Common;

  /// <summary>
  /// This webpage gets the calendar information to pass to the calendar server
  /// </summary>
  public class CalendarNav : System.Web.UI.Page, IRequiresSessionState
  {
    /// <summary>
    /// This function is the load method; calledd when the system loads the page
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    protected void Page_Load(object sender, EventArgs e)
    {
      // Nothing is written or redirected unless a user is in session; without one the page just
      // renders its own markup.
      if (Session["User"] != null)
      {
        // Store the user name and password in cookies for the calendar server
        ICalendarService calendarService = new ICalendarService();
        UserData ud = (UserData)this.Session["User"];

        // Build our calendar server URL
        string url = string.Empty;

        // Get our calendar information so we can build our iCal server URL
        if(calendarService != null)
        {
          // If SSL is forced, or enabled and this connection is secure, use https://server:SSLport/
          if (calendarService.ForceSSL || (calendarService.EnableSSL && Request.IsSecureConnection))
          {
            // The SSL port goes with the https scheme and the plain port with http, so the scheme
            // and port in the URL always agree.
            url = string.Format("https://{0}:{1}/login.html?autosubmit=true", Request.ServerVariables["SERVER_NAME"], calendarService.SSLPort);
          }
          // For all other cases, use http://server:port/ 
          else
          {
            url = string.Format("http://{0}:{1}/login.html?autosubmit=true", Request.ServerVariables["SERVER_NAME"], calendarService.Port);
          }
        }

        // Session "Word" holds a TripleDES-encrypted string that has the security token appended.
        // After decryption, a tail as long as the token is cut off: 20 decrypted characters with
        // an 8-character token keeps the first 12.
        string sWord = Context.Session["Word"].ToString();
        string sectoken = Context.Session["SecToken"].ToString();
        sWord = CryptoUtil.DecryptTripleDES(sWord);
        sWord = sWord.Substring(0, (sWord.Length - sectoken.Length));

        // Keep the cookies on encrypted connections when both this page and the calendar server use SSL
        bool secureCookies = Request.IsSecureConnection && url.StartsWith("https://");

        HttpCookie u = new HttpCookie("myICalUserName");
        u.Value = ud.Name;
        u.Secure = secureCookies;

        HttpCookie p = new HttpCookie("myICalPassword");
        p.Value = sWord;
        p.Secure = secureCookies;

        Response.Cookies.Add(u);
        Response.Cookies.Add(p);

        // Both cookies are added before the redirect so they go out on the redirect response
        // itself.
        Response.Redirect(url);
      }
    }

    #region Web Form Designer generated code
    /// <summary>
    /// This function initializes the components on the web form
    /// </summary>
    /// <param name="e">The arguments associated with this method</param>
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
