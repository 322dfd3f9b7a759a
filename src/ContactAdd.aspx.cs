/*
 * Shows a form for one address-book entry and writes it back through the session's contact source.
 * On load it localizes the labels. When the query carries an id, it finds that entry in the
 * session's contact list, copies its fields into the text boxes and keeps it in the session as the
 * current entry. The save handler builds a display name from the posted names, then updates that
 * current entry or creates a new one. It saves to the folder whose id the session holds, and both
 * buttons return to the listing for that folder.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Priveren.Web.Resources;
using System.Data.Odbc;

using System.ComponentModel;
using System.Text;
using ComponentArt.Web.UI;
using IMailAPI_NET;
using Priveren.Web.Mail;
using Priveren.Web.Common;

namespace Priveren.Web.Client
{
	/// <summary>
  /// Handles Contact Creation/Modification
	/// </summary>
	[Localize(ResourceBaseName="Priveren.Web.Resources.Strings")]
	public partial class ContactAdd : System.Web.UI.Page
	{
		/// <summary>
		/// Entry being edited. It stays null when no id is given or no list item matches the id,
		/// which leaves the form empty.
		/// </summary>
		protected IContact contact;

		protected void Page_Load(object sender, EventArgs e) 
		{
            lblBusAddress.Text   = ResourceText.GetString("lblBusAddress");
            lblGenContactInfo.Text = ResourceText.GetString("lblGenContactInfo");
            lblFirstName.Text    = ResourceText.GetString("lblFirstName");
            lblLastName.Text     = ResourceText.GetString("lblLastName");
            lblEmailAddress.Text = ResourceText.GetString("lblEmailAddress");
            lblHomePhone.Text    = ResourceText.GetString("lblHomePhone");
            lblMobilePhone.Text  = ResourceText.GetString("lblMobilePhone");
            lblCompanyInfo.Text      = ResourceText.GetString("lblCompanyInfo");
            lblCompanyName.Text  = ResourceText.GetString("lblCompanyName");
            lblJobTitle.Text         = ResourceText.GetString("lblJobTitle");
            lblDepartment.Text       = ResourceText.GetString("lblDepartment");
            lblBusinessPhone.Text    = ResourceText.GetString("lblBusinessPhone");
            lblBusinessFax.Text      = ResourceText.GetString("lblBusinessFax");
            lblBusStreet.Text        = ResourceText.GetString("lblBusStreet");
            lblBusCity.Text          = ResourceText.GetString("lblBusCity");
            lblBusState.Text         = ResourceText.GetString("lblBusState");
            lblBusZipCode.Text       = ResourceText.GetString("lblBusZipCode");
            lblBusCountry.Text       = ResourceText.GetString("lblBusCountry");
            lblHomeAddress.Text      = ResourceText.GetString("lblHomeAddress");
            lblHomeStreet.Text       = ResourceText.GetString("lblHomeStreet");
            lblHomeCity.Text         = ResourceText.GetString("lblHomeCity");
            lblHomeState.Text        = ResourceText.GetString("lblHomeState");
            lblHomeZipCode.Text      = ResourceText.GetString("lblHomeZipCode");
            lblHomeCountry.Text      = ResourceText.GetString("lblHomeCountry");
            lblPhoneNumbers.Text     = ResourceText.GetString("lblPhoneNumbers");
            

            lnkSave.Text   = ResourceText.GetString("SaveAndClose");
            lnkSave.ToolTip = ResourceText.GetString("SaveTheNewContact");
            lnkCancel.Text = ResourceText.GetString("lnkCancel");
            lnkCancel.ToolTip = ResourceText.GetString("lnkCancel");

            imgError.Visible    = false;
            lblError.Visible    = false;
            
            // An empty session stops the form from rendering, because Server.Transfer hands the
            // request to the logout page.
            if(Session.Count == 0) 
            {
              Server.Transfer("logout.aspx");
            }

			if (Request["id"] != null) 
			{
              lblHeader.Text = ResourceText.GetString("EditContact");

              IContactSource contactSource = (IContactSource)Session["contactSource"];

				// The id from the query is looked up only among the entries in this session list,
				// which the listing page stores on each load.
				ArrayList contacts = (ArrayList)Session["contacts"];
		
				for(int i = 0;i < contacts.Count;i++) 
				{
					// The id is parsed again for each entry. The last entry whose Id matches is
					// the one kept.
					if(((IContact)contacts[i]).Id == Int32.Parse(Request["id"]))
					{
						contact = (IContact)contacts[i];
					}
					
					// This is written on every pass, so after the loop the session holds the
					// match, or null if nothing matched. The save handler uses that value to
					// choose between updating and creating.
					Session["currContact"] = contact;

				}

			  if(contact != null) 
			  {
				try 
				{
					// Empty values are skipped, so the text box keeps whatever text it already
					// has.
					if(contact.FirstName != "") 
					{
						txtFirstName.Text = contact.FirstName;
					}
					if(contact.LastName != "") 
					{
						txtLastName.Text = contact.LastName;
					}
					if(contact.EmailAddress != "") 
					{
                        // The stored address goes through the same refinement the save handler
                        // applies, so the box shows the value in the form that will be saved back.
                        txtEmailAddress.Text = Utility.RefineEmailAddress(contact.EmailAddress);	
					}
					
					// Phone numbers are looked up by kind key. Each key matches one the save
					// handler writes, so a number shown here is saved back under the same kind.
					IPhoneNumber pn = contact.getPhoneNumber("Home-Phone");
					if(pn != null) {
						txtHomePhone.Text = pn.Number;
					}

					pn = contact.getPhoneNumber("Business-Phone");
					if(pn != null) {
						txtBusPhone.Text = pn.Number;
					}

					pn = contact.getPhoneNumber("Mobile-Phone");
					if(pn != null) {
						txtMobilePhone.Text = pn.Number;
					}

					pn = contact.getPhoneNumber("Business-Fax");
					if(pn != null) {
						txtBusFax.Text = pn.Number;
					}
					if(contact.CompanyName != "")
					{
						txtCompName.Text = contact.CompanyName;
					}
					if(contact.JobTitle != "") 
					{
						txtJobTitle.Text = contact.JobTitle;
					}
					if(contact.Department != "") 
					{
						txtDepartment.Text = contact.Department;
					}

					// Addresses are keyed by a prefix, Business- or Home-. A missing address
					// leaves all five boxes untouched.
					IPostalAddress add = contact.getAddress("Business-");
					if(add != null) {
						txtBusStreet.Text = add.Street;
						txtBusCity.Text = add.City;
						txtBusState.Text = add.State;
						txtBusPostalCode.Text = add.PostalCode;
						txtBusCountry.Text = add.Country;
					}
					
					add = contact.getAddress("Home-");
					if(add != null) {
						txtHomeStreet.Text = add.Street;
						txtHomeCity.Text = add.City;
						txtHomeState.Text = add.State;
						txtHomePostalCode.Text = add.PostalCode;
						txtHomeCountry.Text = add.Country;
					}
				}
				catch(Exception ex) {
					// Any failure while filling the form is written straight into the response
					// output rather than into the error label.
					Response.Write(ex);
				}
			  }
			}
		else
		{
			lblHeader.Text = ResourceText.GetString("AddNewContact");
		}
		// Branding runs in both the edit and the add path, after the header text is set.
		BrandSettings.BrandPage(this);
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

    /// <summary>
    /// Saves the posted form. A non-null current entry in the session selects edit mode; otherwise
    /// a new entry is created through the source. The display name is last name, a comma, then
    /// first name: Lee and Ann give "Lee, Ann", and Ann alone gives "Ann". Values are read from
    /// Request.Form by control name, not from the text box properties.
    /// </summary>
    protected void lnkSave_Click(object sender, EventArgs e) 
    {
      
      try 
      {
        if(Session["currContact"] != null) 
        {
          IContactSource contactSource = (IContactSource)Session["contactSource"];
          WgsContact wgsContact = null;
		  // The current entry is cast to the concrete WgsContact type, so the session must hold
		  // that type here.
		  wgsContact = (WgsContact)Session["currContact"];
          string fname = Request.Form["txtFirstName"];
          string lname = Request.Form["txtLastName"];
          string emailAddr = Utility.RefineEmailAddress(Request.Form["txtEmailAddress"]);

          if(fname.Length == 0 && lname.Length == 0) 
          {lname = emailAddr;}

          StringBuilder sb = new StringBuilder(lname);
          if(fname.Length > 0) 
          {
            if(sb.Length > 0)
              {sb.Append(", ");}
            sb.Append(fname);
          }

          wgsContact.DisplayName = sb.ToString();
          // First and last name are stored as posted, without the email fallback used for the
          // display name.
          wgsContact.FirstName   = Request.Form["txtFirstName"];
          wgsContact.LastName    = Request.Form["txtLastName"];
          wgsContact.CompanyName = Request.Form["txtCompName"];
          wgsContact.Department  = Request.Form["txtDepartment"];
          wgsContact.EmailAddress= emailAddr;            
          wgsContact.JobTitle    = Request.Form["txtJobTitle"];
          wgsContact.setPhoneNumber("Home-Phone", Request.Form["txtHomePhone"]);
          wgsContact.setPhoneNumber("Mobile-Phone", Request.Form["txtMobilePhone"]);
          wgsContact.setPhoneNumber("Business-Phone", Request.Form["txtBusPhone"]);
          wgsContact.setPhoneNumber("Business-Fax", Request.Form["txtBusFax"]);
          wgsContact.setAddress("Business-", Request.Form["txtBusStreet"], Request.Form["txtBusCity"], Request.Form["txtBusState"], Request.Form["txtBusCountry"], Request.Form["txtBusPostalCode"]);
          wgsContact.setAddress("Home-", Request.Form["txtHomeStreet"], Request.Form["txtHomeCity"], Request.Form["txtHomeState"], Request.Form["txtHomeCountry"], Request.Form["txtHomePostalCode"]);
          // The folder id is the string the listing page left in the session. If it is missing or
          // not numeric, Int32.Parse throws and the general catch below shows it as an error
          // message.
          contactSource.saveContact(wgsContact, Int32.Parse((string)Session["folderId"]));
        }
        else
        {
          IContactSource contactSource = (IContactSource)Session["contactSource"];
          // The new entry is created by the source itself, then gets the same fields as the edit
          // branch and the same save call.
          IContact c = contactSource.createNewContact();
          string fname = Request.Form["txtFirstName"];
          string lname = Request.Form["txtLastName"];
          string emailAddr = Utility.RefineEmailAddress(Request.Form["txtEmailAddress"]);

          if(fname.Length == 0 && lname.Length == 0) 
          {lname = emailAddr;}
          StringBuilder sb = new StringBuilder(lname);
          if(fname.Length > 0) 
          {
            if(sb.Length > 0)
              {sb.Append(", ");}
            sb.Append(fname);
          }

          c.DisplayName      = sb.ToString();
          c.FirstName        = Request.Form["txtFirstName"];
          c.LastName         = Request.Form["txtLastName"];
          c.EmailAddress     = emailAddr;
          c.JobTitle         = Request.Form["txtJobTitle"];
          c.Department       = Request.Form["txtDepartment"];
          c.CompanyName      = Request.Form["txtCompName"];
          c.setAddress("Home-", Request.Form["txtHomeStreet"], Request.Form["txtHomeCity"], Request.Form["txtHomeState"], Request.Form["txtHomeCountry"], Request.Form["txtHomePostalCode"]);
          c.setAddress("Business-", Request.Form["txtBusStreet"], Request.Form["txtBusCity"], Request.Form["txtBusState"], Request.Form["txtBusCountry"], Request.Form["txtBusPostalCode"]);
          c.setPhoneNumber("Home-Phone", Request.Form["txtHomePhone"]);
          c.setPhoneNumber("Business-Phone", Request.Form["txtBusPhone"]);
          c.setPhoneNumber("Business-Fax", Request.Form["txtBusFax"]);
          c.setPhoneNumber("Mobile-Phone", Request.Form["txtMobilePhone"]);
          contactSource.saveContact(c, Int32.Parse((string)Session["folderId"]));
        }
      }
      catch(OdbcException odbcEx) {
        if( odbcEx.ErrorCode == -2146232009 ) {
          // Record too long exception
          imgError.Visible    = true;
          lblError.Visible    = true;
          lblError.Text = ResourceText.GetString("errDataTooLong");
          return;
        }
      }
      catch(Exception ex)
      {
        imgError.Visible    = true;
        lblError.Visible    = true;
        
        // The message is the localized prefix followed directly by the exception text.
        StringBuilder sb = new StringBuilder("");
        sb.Append(String.Format("{0}{1}",
          ResourceText.GetString("errSavingContact"), ex.Message));
        lblError.Text    = sb.ToString();
        return;
      }
      // Reached after a save that did not return early. It goes back to the listing of the folder
      // id held in the session.
      Response.Redirect("Contacts.aspx?cf="+Session["folderId"]);
    }

    protected void lnkCancel_Click(object sender, EventArgs e) 
    {
      // Leaves without saving, and the current entry in the session is left as it is.
      Response.Redirect("Contacts.aspx?cf="+Session["folderId"]);
    }
  }
}
