// *****************************************************************************
//
// This file contains the implementation for the webpage, ContactsAddCompose.aspx.  The webpage
// gives users the ability to add a contact from the compose window
//
// *****************************************************************************
namespace Priveren.Web.Client
{
  using System;
  using System.Web;
  using System.Text;
  using System.Data;
  using System.Collections;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.SessionState;
  using ComponentArt.Web.UI;

  using IMailAPI_NET;
  using Priveren.Web.Common;
  using Priveren.Web.Mail;
  using Priveren.Web.Resources;

  /// <summary>
  /// This webpage gives users the ability to add a contact from the compose window
  /// </summary>
  [Localize(Mode = LocalizeAttribute.LocalizeMode.Page, ResourceBaseName = "Priveren.Web.Resources.Strings")]
  public class ContactsAddCompose : System.Web.UI.Page, IRequiresSessionState
  {
    // ***************************************************************************
    // Form Variables
    // ***************************************************************************
    #region Properties
    // Labels
    protected System.Web.UI.WebControls.Label lblSelectNames;
    protected System.Web.UI.WebControls.Label lblSelectContactFolder;

    // Button
    protected ImageLinkButton lnkOK;
    protected ImageLinkButton lnkClose;

    // Dropdown
    protected System.Web.UI.WebControls.DropDownList dropContactFolders;

    // ClientTemplate
    protected ComponentArt.Web.UI.ClientTemplate LoadingFeedbackTemplate;
    protected ComponentArt.Web.UI.ClientTemplate SliderTemplate_Client;

    // Grid
    protected ComponentArt.Web.UI.Grid grdContacts;
    protected System.Web.UI.WebControls.Label lblMessageRecipients;
    protected System.Web.UI.WebControls.Button btnTo;
    protected System.Web.UI.WebControls.TextBox txtTo;
    protected System.Web.UI.WebControls.Button btnCc;
    protected System.Web.UI.WebControls.TextBox txtCc;
    protected System.Web.UI.WebControls.Button btnBcc;
    protected System.Web.UI.WebControls.TextBox txtBcc;

    // Form
    protected System.Web.UI.HtmlControls.HtmlForm Form1;
    #endregion /* Properties */

    // ***************************************************************************
    // Event Handlers
    // ***************************************************************************
    #region Events
    /// <summary>
    /// This is the page load event. It is called when the system loads the page
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
      // Register our javascript
      RegisterJavascriptForThisPage();

      // Set our text based on the language we are using
      btnTo.Text = ResourceText.GetString("btnTo");
      btnCc.Text = ResourceText.GetString("btnCc");
      btnBcc.Text = ResourceText.GetString("btnBcc");
      lnkOK.Text = ResourceText.GetString("lnkOK");
      lnkOK.ToolTip = ResourceText.GetString("lnkOK");
      lnkClose.Text = ResourceText.GetString("lnkClose");
      lnkClose.ToolTip = ResourceText.GetString("lnkClose");
      lblMessageRecipients.Text = ResourceText.GetString("lblMessageRecipients");
      lblSelectContactFolder.Text = ResourceText.GetString("lblSelectContactFolder");
      lblSelectNames.Text =  ResourceText.GetString("lblSelectNames");

      // Set grid column headings
      grdContacts.Levels[0].Columns[1].HeadingText = ResourceText.GetString("ContactsDisplayName");
      grdContacts.Levels[0].Columns[2].HeadingText = ResourceText.GetString("ContactsEmailAddress");

      // -2 means no folder is chosen yet, so the populate step picks the first folder. -1 stands
      // for public contacts.
      long lFolderID = -2;
      // If this is a post back, we want to remember our selected folder
      if (IsPostBack)
      {
        // The posted selection must be read here, before the dropdown is cleared and rebuilt. The
        // value is the folder id string set when the item was added.
        lFolderID = PopulateContactFolderDropdown(Convert.ToInt32(dropContactFolders.SelectedItem.Value));
      }
      else
      {
        lFolderID = PopulateContactFolderDropdown(lFolderID);
      }

      // Only a real folder id or -1 (public contacts) loads the grid. -2 here means there was no
      // contact source or no usable folder.
      if (lFolderID >= -1)
      {
        LoadContactsGrid(lFolderID);
      }

      // Apply the branded Welcome message
      BrandSettings.BrandPage(this);
    }

    /// <summary>
    /// Populates the dropdown that lists users contact folders and public contacts.
    /// </summary>
    private long PopulateContactFolderDropdown(long lFolderID)
    {
      // We first need to clear the dropdown of all options
      dropContactFolders.Items.Clear();

      // Without a contact source the dropdown stays empty and -2 tells the caller to skip the
      // grid.
      IContactSource contactSource = (IContactSource)Session["contactSource"];

      // if contact source is null, return -2
      if(contactSource == null)
      {
        // a '-2' indicates an empty return.
        return -2;
      }

      // The folder list is fetched once and cached in session under its own key. Later folder
      // changes are not seen until that key is cleared.
      ArrayList cl = (ArrayList)Session["contactFoldersCompose"];

      // Get all available contact folders from session.
      if (cl == null)
      {
        cl = contactSource.getFolders();
        Session["contactFoldersCompose"] = cl;
      }

      // Next, we need to loop through each contact folder and add it
      // to the dropdown.
      for( int i=0; i<cl.Count; i++)
      {
        string sName = string.Empty;
        IContactFolder folder = (IContactFolder)cl[i];
        if(folder != null)
        {
          // Grab our friendly name if applicable
          sName = folder.Name;
          // Only a folder named "contacts", ignoring case and surrounding spaces, gets the
          // localized name. Other names are shown as stored.
          if(sName.ToLower().Trim() == "contacts")
          {
            sName = ResourceText.GetString("Contacts");
          }

          // If we have a shared folder, we need to alert users this is the case
          // and give them info on who the owner of the folder is.
          StringBuilder sb = new StringBuilder(sName);
          // A shared folder with a non-empty owner is shown as "Name (owner)".
          if (folder.Shared == true && folder.Owner != null && folder.Owner.Length > 0)
          {
            sb.AppendFormat(" ({0})", folder.Owner);
          }

          // The item value is the folder id, which is parsed back on postback.
          dropContactFolders.Items.Add( new ListItem(sb.ToString(), folder.Id.ToString()) );

          // This is our default first folder: -2
          if(lFolderID == -2)
          {
            // With no folder requested, the first non-null folder becomes the current one and item
            // 0 is selected.
            lFolderID = folder.Id;
            dropContactFolders.SelectedIndex = 0;
          }
          else if(lFolderID == folder.Id)
          {
            // Count - 1 is the index of the item just added.
            dropContactFolders.SelectedIndex = dropContactFolders.Items.Count - 1;
          }
        }
      }

      // Finally, we need to check for public contacts and see if they have any
      // If they do, we'll give user the option to write to public contacts
      if(contactSource.publicContactsExist())
      {
        // Public contacts are always the last entry and carry -1 as their value.
        dropContactFolders.Items.Add( new ListItem(
          ResourceText.GetString("PublicContactsText"), (-1).ToString())
          );

        // This is equal to the public contact folder - NOTE: Public contacts are always saved
        // at -1.
        if(lFolderID == -1)
          dropContactFolders.SelectedIndex = dropContactFolders.Items.Count - 1;
      }

      // Returns the resolved id. A requested id that matches no entry comes back unchanged, and
      // the grid still loads it.
      return lFolderID;
    }

    /// <summary>
    /// This function is used to populate the Contact grid based on the selected folder
    /// </summary>
    private void LoadContactsGrid(long lFolderID)
    {
      // This piece of code manually sets the contacts DataSource.  
      // We cannot rely on Componentart Grid's databound events, for some reason
      // they did not work.
      DataSet dsContacts = ReturnContactsAsDataSet((lFolderID == -1 ? 0 : lFolderID));
      
      // A -1 from the dropdown reaches the data layer as folder 0.
      grdContacts.SearchOnKeyPress = true;
      grdContacts.DataSource = dsContacts;
      grdContacts.DataBind();
    }
    
    /// <summary>
    /// This functions grabs all contacts and puts them into a DataSet so they can be binded to the grid
    /// </summary>
    /// <param name="lFolderID">The folder we're grabbing contacts from.  If this is 0, we are getting contacts
    /// from the root or "Contacts" folder.</param>
    private DataSet ReturnContactsAsDataSet(long lFolderID)
    {
      long lStart = 0, lCount = 0;
      DataSet dsContacts = new DataSet();
      DataTable DT = new DataTable();
      dsContacts.Tables.Add(DT);
      // The column order is fixed, because rows are filled by index: id, display name, email
      // address.
      dsContacts.Tables[0].Columns.Add("ContactID", System.Type.GetType("System.String"));
      dsContacts.Tables[0].Columns.Add("DisplayName", System.Type.GetType("System.String"));
      dsContacts.Tables[0].Columns.Add("EmailAddress", System.Type.GetType("System.String"));
      
      // Without a user in session the empty three-column table is returned and the grid binds no
      // rows.
      if (Session["User"] != null)
      {
        UserData ud = (UserData)Session["User"];
        if (ud != null)
        {
          ContactList cl = new ContactList();
          // Fields are encoded once below by XMLEncode, so the list's own HTML encoding stays off.
          // Turning both on would encode twice.
          cl.HTMLEncode = false;

          // Create the appropriate group address string.
          cl.CreateGroupAddressString = true;

          cl.ContactSource = (IContactSource)Session["contactSource"];

          ArrayList ac = new ArrayList();
          
          ac = cl.GetContacts(lFolderID, lStart, lCount);
          ContactInfo ci = new ContactInfo();
          
          // Start and count are zero as the page does not support pagination on the client.
          for (int i = 0; i < ac.Count; i++)
          {
            ci = (ContactInfo)ac[i];

            DataRow row = dsContacts.Tables[0].NewRow();
            row[0] = ci.id;
            row[1] = Utility.XMLEncode(ci.displayname);
            row[2] = Utility.XMLEncode(ci.emailaddress);
            dsContacts.Tables[0].Rows.Add(row);
          }
        }
      }
      return dsContacts;
    }

    /// <summary>
    /// This function is used to render the display strings to javascript
    /// so our javascript may use them.  This functions is required because
    /// we are using a CodeBehind file and not aspx embedded code.
    /// </summary>
    private string ClientSideResourceStrings()
    {
      string str = string.Empty;
      
      // Put the string as array on the page for client-side JavaScript
      StringBuilder sb = new StringBuilder("");

      sb.Append(@"<script>");
      sb.Append(Environment.NewLine);
      sb.Append("\t <!--");
      sb.Append(Environment.NewLine);
      // Each string passes through HandleJavascriptReservedChars so it stays inside its
      // single-quoted JavaScript literal.
      sb.AppendFormat("var sDisplayName = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("ContactsDisplayName")));
      sb.Append(Environment.NewLine);
      sb.AppendFormat("var sEmail = '{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("ContactsEmailAddress")));
      sb.Append(Environment.NewLine);
      sb.AppendFormat("var sPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblPage")));
      sb.Append(Environment.NewLine);
      sb.AppendFormat("var sMessage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblMessage")));
      sb.Append(Environment.NewLine);
      sb.AppendFormat("var sOf='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblOf")));
      sb.Append(Environment.NewLine);
      sb.AppendFormat("var sItems='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblItems")));
      sb.Append(Environment.NewLine);
      sb.Append("// -->");
      sb.Append(Environment.NewLine);
      sb.Append("</script>");

      str = sb.ToString();

      return str;
    }

    /// <summary>
    /// This function is used to add java script to the page to handle all client
    /// events.  This is required when using a CodeBehind file.
    /// </summary>
    private void RegisterJavascriptForThisPage()
    {
      string s = string.Empty;

      // Must call this function first, it puts our strings into variables
      // for the javascript to use.
      s = ClientSideResourceStrings();
      // Registering under a fixed key means the block is emitted only once per page.
      Page.RegisterStartupScript("ClientSideResourceStringsScript", s);

      // Register our startup js methods
      lnkOK.Attributes.Add("onclick", "addContacts();return false;");
      // "return false" stops these links from posting back, so the work is done entirely by the
      // client functions.
      lnkClose.Attributes.Add("onclick", "closeWindow();return false;");

      // js to send content to textboxes
      btnTo.Attributes.Add("onclick", "AddSelectedRowValues('txtTo');return false;");
      // The argument is the client id of the target textbox, and it must match the control ids
      // txtTo, txtCc and txtBcc.
      btnCc.Attributes.Add("onclick", "AddSelectedRowValues('txtCc');return false;");
      btnBcc.Attributes.Add("onclick", "AddSelectedRowValues('txtBcc');return false;");
    }

    #endregion /* Events */
    #region Web Form Designer generated code
    /// <summary>
    /// This method initializes the components on the web form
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
