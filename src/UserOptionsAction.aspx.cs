using System;
using System.Text;
using System.ComponentModel.Design;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;

using IMailAPI_NET;
using Priveren.Web.Common;
using Priveren.Web.Resources;
using Priveren.Web.Mail;

/// <summary>
/// This webpage changes the autorespond setting for messages in the folder chosen by the user 
/// </summary>
public class UserOptionsAction : System.Web.UI.Page, IRequiresSessionState
{
  #region Properties
  #endregion

  #region Methods

  /// <summary>
  /// This event fires using ajax when changes to user options are detected. 
  /// </summary>
  protected void Page_Load(object sender, System.EventArgs e)
  {
    Response.ContentType = "text/xml";
    Response.ContentEncoding = System.Text.Encoding.UTF8;
    string sReferrer = string.Empty;
    try
    {
      UserData udUser = (UserData)Session["User"];
      
      // is this the page refering back to us? Also, verify that the user
      // session hasn't timed out.
      if (Request.ServerVariables["HTTP_REFERER"] != null)
      {
        sReferrer = Request.ServerVariables["HTTP_REFERER"].ToLower();
      }
      else
      {
        sReferrer = "useroptions.aspx";
      }
      int nReferringPageFound = sReferrer.ToLower().IndexOf("useroptions.aspx");

      // verify token security
      if (udUser != null & nReferringPageFound != -1 & Request["sectoken"] == Session["SecToken"].ToString())
      {
        Response.Write(OnAutoRespondFolderChanged(udUser));
      }
    }
    catch (Exception ex)
    {
      // Fill in XML response
      Response.Write("<xml><result><error>" + Utility.XMLEncode(ex.Message) + "</error></result></xml>");
    }
  }

  /// <summary>
  /// This event is used to change the status of the auto respond feature 
  /// </summary>
  /// <param name="udUser">The user</param>
  protected string OnAutoRespondFolderChanged(UserData udUser)
  {
    string sOldFolder = Request["OldFolder"];
    string sNewFolder = Request["NewFolder"];
    string sForwardTo = Request["ForwardTo"];
    string sMessage = Request["Message"];
    string sCheckedValue = Request["Checked"];

    // mail api is using "INBOX" to refer to the Inbox folder.
    // mail cynergy is using "MAIN"
    if(sNewFolder.ToUpper().Equals("MAIN"))
      sNewFolder = "INBOX";

    if(sOldFolder.ToUpper().Equals("MAIN"))
      sOldFolder = "INBOX";


    bool bChecked = false;
    try{ bChecked = Convert.ToBoolean(sCheckedValue); udUser.EnableInfoMgr(sOldFolder, bChecked);}catch{}

    if(bChecked && sForwardTo.Length > 0)
      udUser.SetInfoMgrForward(sOldFolder, sForwardTo);

    if(bChecked && sMessage.Length > 0)
      udUser.SetInfoMgr(sOldFolder, sMessage);

    StringBuilder sbResult = new StringBuilder("<xml><result>");
    sbResult.AppendFormat("<Checked>{0}</Checked>", udUser.IsInfoMgr(sNewFolder));
    sbResult.AppendFormat("<ForwardTo>{0}</ForwardTo>", Utility.XMLEncode(udUser.GetInfoMgrForward(sNewFolder)));
    sbResult.AppendFormat("<Message>{0}</Message>", Utility.XMLEncode(udUser.GetInfoMgr(sNewFolder)));
    sbResult.Append("</result></xml>");

    return sbResult.ToString();
  }

  #endregion
}
