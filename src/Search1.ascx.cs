// *****************************************************************************
//
// This file contains the header includes for the search field that was used on the inbox.
//
// *****************************************************************************
namespace Priveren.Web.Client
{
  using System;
  using System.Globalization;
  using System.Web;
  using System.Data;
  using System.Text;
  using System.Web.UI;
  using System.Web.UI.WebControls;

  using Priveren.Web.Common;
  using Priveren.Web.Resources;

  /// <summary>
  /// This webpage provides users with search criteria for searching the messages in their mailbox.
  /// </summary>
  [Localize(Mode = LocalizeAttribute.LocalizeMode.Page, ResourceBaseName = "Priveren.Web.Resources.Strings")]
	public class Search1 : System.Web.UI.UserControl
	{
    #region Events
    /// <summary>
    /// Both events are raised with this control as the sender and empty arguments.
    /// </summary>
    public event System.EventHandler SearchBtnClicked;
    public event System.EventHandler CancelBtnClicked;

    /// <summary>
    /// This function is the page load event; called when the system loads the page
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
      // Apply the resource text to the control's controls
      lblFrom.Text = ResourceText.GetString("BodyHeaderFrom");
      lblBody.Text = ResourceText.GetString("BodyHeaderBody");
      lblTo.Text = ResourceText.GetString("BodyHeaderTo");
      lblHeaderOrBody.Text = ResourceText.GetString("BodyHeaderHeaderOrBody");
      lblSubject.Text = ResourceText.GetString("BodyHeaderSubject");
      lblDateWithin.Text = ResourceText.GetString("DateWithinText");
      lblOf.Text = ResourceText.GetString("OfText");
      lblDateExample.Text = ResourceText.GetString("DateExample");
			lblHasAttachment.Text = ResourceText.GetString("HasAttachmentText");
      
      // Apply the text and size of the buttons
      SetButtonTextAndSize();

      // Set the drop down list of dates 
      ddlDate.Items[0].Text = ResourceText.GetString("ddlDateOption0");
      ddlDate.Items[1].Text = ResourceText.GetString("ddlDateOption1");
      ddlDate.Items[2].Text = ResourceText.GetString("ddlDateOption2");
      ddlDate.Items[3].Text = ResourceText.GetString("ddlDateOption3");
      ddlDate.Items[4].Text = ResourceText.GetString("ddlDateOption4");
      ddlDate.Items[5].Text = ResourceText.GetString("ddlDateOption5");
      ddlDate.Items[6].Text = ResourceText.GetString("ddlDateOption6");
      ddlDate.Items[7].Text = ResourceText.GetString("ddlDateOption7");

      // Register our JavaScript
      RegisterJavascriptForThisPage();
    }

    #endregion /* Events */

    #region Properties
    // Form Variables
    protected System.Web.UI.WebControls.Label lblResults;
    protected System.Web.UI.WebControls.Label lblFrom;
    protected System.Web.UI.WebControls.TextBox txtFrom;
    protected System.Web.UI.WebControls.Label lblBody;
    protected System.Web.UI.WebControls.TextBox txtBody;

    protected System.Web.UI.WebControls.Label lblTo;
    protected System.Web.UI.WebControls.TextBox txtTo;
    protected System.Web.UI.WebControls.Label lblHeaderOrBody;
    protected System.Web.UI.WebControls.TextBox txtHeaderOrBody;
    protected System.Web.UI.WebControls.Label lblSubject;
    protected System.Web.UI.WebControls.TextBox txtSubject;
    protected System.Web.UI.WebControls.Label lblDateWithin;
    protected System.Web.UI.WebControls.DropDownList ddlDate;
    protected System.Web.UI.WebControls.Label lblOf;
    protected System.Web.UI.WebControls.TextBox txtDate;
    protected System.Web.UI.WebControls.Label lblDateExample;
    protected System.Web.UI.WebControls.Button btnSearch;
    protected System.Web.UI.WebControls.Button btnCancel;
    protected System.Web.UI.WebControls.CheckBox chkAttachment;
    protected System.Web.UI.WebControls.Label lblHasAttachment;
    #endregion /* Properties */

    #region Accessors
    #endregion /* Accessors */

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

    #region Methods    
    /// <summary>
    /// This function sets the value and size of the text on the buttons
    /// </summary>
    private void SetButtonTextAndSize()
    {
      int buttonSize = 0;
      this.btnSearch.Text = ResourceText.GetString("btnSearchMail");
      this.btnCancel.Text = ResourceText.GetString("btnCancel");
      if (btnSearch.Text.Length >= btnCancel.Text.Length)
      {
        // Width is 7 pixels per character of the longer label, with a floor of 60. For example, 11
        // characters gives 77 pixels, and 6 characters gives 42, raised to 60. Both buttons get
        // the same width.
        buttonSize = btnSearch.Text.Length * 7;
      }
      else
      {
        buttonSize = btnCancel.Text.Length * 7;
      }
      if (buttonSize < 60)
      {
        buttonSize = 60;
      }
      btnSearch.Width = new Unit(buttonSize, UnitType.Pixel);
      btnCancel.Width = new Unit(buttonSize, UnitType.Pixel);
    }

    /// <summary>
    /// This method registers the client-side scripts required for working with client-side events
    /// </summary>
    private void RegisterJavascriptForThisPage()
    {
      // The client handler does not return false, so the server cancel handler still runs after
      // it.
      this.btnCancel.Attributes.Add("onClick", "showHideSearchDiv();");   
      // Key-press actions are turned off while a search field has focus, so typing is not taken as
      // a shortcut.
      txtFrom.Attributes.Add("onfocus", "DisableKeyPressAction()");
      txtFrom.Attributes.Add("onblur", "EnableKeyPressAction()");
      txtSubject.Attributes.Add("onfocus", "DisableKeyPressAction()");
      txtSubject.Attributes.Add("onblur", "EnableKeyPressAction()");
      txtTo.Attributes.Add("onfocus", "DisableKeyPressAction()");
      txtTo.Attributes.Add("onblur", "EnableKeyPressAction()");
      txtBody.Attributes.Add("onfocus", "DisableKeyPressAction()");
      txtBody.Attributes.Add("onblur", "EnableKeyPressAction()");
      txtHeaderOrBody.Attributes.Add("onfocus", "DisableKeyPressAction()");
      txtHeaderOrBody.Attributes.Add("onblur", "EnableKeyPressAction()");
      txtDate.Attributes.Add("onfocus", "DisableKeyPressAction()");
      txtDate.Attributes.Add("onblur", "EnableKeyPressAction()");
    }

    /// <summary>
    /// This method notifies listeners when the search button has been clicked
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    protected void OnSearchBtnClick(System.Object sender, System.EventArgs e)
    {
      if (this.SearchBtnClicked != null) 
      {
        this.SearchBtnClicked(this, new System.EventArgs());
      }
    }

    /// <summary>
    /// This method notifies listeners when the cancel button has been clicked,
    /// it also clears all of the entries in the search fields.
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    protected void OnCancelBtnClick(System.Object sender, System.EventArgs e)
    {
      // clear the session
      HttpContext.Current.Session["MessageList"] = null;
      // The cached message list is cleared before listeners run, so they never see stale results.
      // The fields are cleared after.
      if (this.CancelBtnClicked != null) 
      {
        this.CancelBtnClicked(this, new System.EventArgs());
      }

      ClearSearchField();
    }

    /// <summary>
    /// This method clears all search filters
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    private void OnClearBtnClick(System.Object sender, System.EventArgs e)
    {   
      ClearSearchField();
    }

    /// <summary>
    /// This method clears all search fields
    /// </summary>
    private void ClearSearchField()
    {
      txtFrom.Text = "";
      txtSubject.Text = "";
      txtTo.Text = "";
      txtBody.Text = "";
      txtHeaderOrBody.Text = "";
      // The current item is deselected first, because a DropDownList with two selected items
      // throws when rendered.
      ddlDate.Items[ddlDate.SelectedIndex].Selected = false; 
      ddlDate.Items[0].Selected = true;
      txtDate.Text = "";
			chkAttachment.Checked = false;
      lblResults.Text = "";
    }

    /// <summary>
    /// Escapes backslashes and quotes so the text stays inside a quoted search string
    /// </summary>
    /// <param name="text">The text entered by the user</param>
    private static string EscapeSearchText(string text)
    {
      // Backslashes are doubled before quotes are escaped. Otherwise the backslash added for each
      // quote would be doubled too. a"b becomes a\"b.
      return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    #endregion /* Methods */
		
		#region Properties
		/// <summary>
    /// This function is called to get the state of the search has attachment checkbox
    /// </summary>
    public bool HasAttachment
    {
      get { return chkAttachment.Checked; }
    }

    /// <summary>
    /// This function is called to get/set the search results label
    /// </summary>
    public string ResultsLabel
    {
			get { return lblResults.Text; }
      set { lblResults.Text = value; }
    }

		/// <summary>
    /// This function is called to get the selected search from fields
    /// in order to build the search criteria to pass to the function that gets messages.
    /// </summary>
    public string Criteria
    {
      get
      {
        string criteria = ""; 
        string searchCriteria = "";

        // Each non-empty field adds one IMAP SEARCH term with a quoted value. Terms are joined by
        // spaces, so every term must match.
        if (txtFrom.Text.Length > 0)
				{
          searchCriteria += " FROM \"" + EscapeSearchText(txtFrom.Text) + "\"";
				}
        if (txtTo.Text.Length > 0)
				{
          searchCriteria += " TO \"" + EscapeSearchText(txtTo.Text) + "\"";
				}
        if (txtSubject.Text.Length > 0)
				{
          searchCriteria += " SUBJECT \"" + EscapeSearchText(txtSubject.Text) + "\"";
				}
        if (txtBody.Text.Length > 0)
				{
          searchCriteria += " BODY \"" + EscapeSearchText(txtBody.Text) + "\"";
				}
        if (txtHeaderOrBody.Text.Length > 0)
				{
          searchCriteria += " TEXT \"" + EscapeSearchText(txtHeaderOrBody.Text) + "\"";
				}
        if (txtDate.Text.Length > 0)
        {
          try
          {
            // The date term only applies when the date text is not empty. Any parse failure in
            // this block drops the date term, while the other terms are kept.
            int dayRange = int.Parse(ddlDate.SelectedValue);

            string enterDate = txtDate.Text;
            int firstSeparator = enterDate.IndexOf("/");
            int secondSeparator = enterDate.LastIndexOf("/");
            // The date is read as month/day/year split on "/". With only one slash both separators
            // are equal, the day substring is empty, and parsing fails.
            int month = int.Parse(enterDate.Substring(0, firstSeparator));
            int day = int.Parse(enterDate.Substring(firstSeparator + 1, secondSeparator - (firstSeparator + 1)));
            int year = int.Parse(enterDate.Substring(secondSeparator + 1));

            DateTime inputDate = new DateTime(year, month, day);
            // The window runs from dayRange days before to dayRange days after. NOT SINCE excludes
            // its own day, so day 15 with a range of 7 covers days 8 to 21. A range of 0 matches
            // no day.
            DateTime firstDate = inputDate.Add(TimeSpan.FromDays(0-dayRange));
            DateTime secondDate = inputDate.Add(TimeSpan.FromDays(dayRange));

            // Invariant English month abbreviations are used whatever the page culture, as the
            // IMAP date form day-Mon-year needs. The day is not zero-padded.
            string firstSinceMonth = DateTimeFormatInfo.InvariantInfo.GetMonthName(firstDate.Month).Substring(0, 3);
            string secondSinceMonth = DateTimeFormatInfo.InvariantInfo.GetMonthName(secondDate.Month).Substring(0, 3);
            searchCriteria += " SINCE \"" + firstDate.Day + "-" + firstSinceMonth +"-" + firstDate.Year + "\"";
            searchCriteria += " NOT SINCE \"" + secondDate.Day  + "-" + secondSinceMonth + "-" + secondDate.Year + "\"";
          }
          catch (Exception ex)
          {
            // do nothing
          }
        }
        // With no terms at all, "ALL" is sent so every message matches.
        if (searchCriteria.Length < 1 )
        {
          criteria = "ALL";
        }
        else
        {
          criteria = searchCriteria;
        }
        
        return criteria;
      }
		}
		#endregion
	}
}
