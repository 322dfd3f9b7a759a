// Designer part of the ContactAdd page: the controls ContactAdd.aspx declares and ContactAdd.aspx.cs uses.
namespace Priveren.Web.Client
{
	public partial class ContactAdd
	{
		protected global::System.Web.UI.WebControls.Label lblBusAddress;
		protected global::System.Web.UI.WebControls.Label lblGenContactInfo;
		protected global::System.Web.UI.WebControls.Label lblFirstName;
		protected global::System.Web.UI.WebControls.Label lblLastName;
		protected global::System.Web.UI.WebControls.Label lblEmailAddress;
		protected global::System.Web.UI.WebControls.Label lblHomePhone;
		protected global::System.Web.UI.WebControls.Label lblMobilePhone;
		protected global::System.Web.UI.WebControls.Label lblCompanyInfo;
		protected global::System.Web.UI.WebControls.Label lblCompanyName;
		protected global::System.Web.UI.WebControls.Label lblJobTitle;
		protected global::System.Web.UI.WebControls.Label lblDepartment;
		protected global::System.Web.UI.WebControls.Label lblBusinessPhone;
		protected global::System.Web.UI.WebControls.Label lblBusinessFax;
		protected global::System.Web.UI.WebControls.Label lblBusStreet;
		protected global::System.Web.UI.WebControls.Label lblBusCity;
		protected global::System.Web.UI.WebControls.Label lblBusState;
		protected global::System.Web.UI.WebControls.Label lblBusZipCode;
		protected global::System.Web.UI.WebControls.Label lblBusCountry;
		protected global::System.Web.UI.WebControls.Label lblHomeAddress;
		protected global::System.Web.UI.WebControls.Label lblHomeStreet;
		protected global::System.Web.UI.WebControls.Label lblHomeCity;
		protected global::System.Web.UI.WebControls.Label lblHomeState;
		protected global::System.Web.UI.WebControls.Label lblHomeZipCode;
		protected global::System.Web.UI.WebControls.Label lblHomeCountry;
		protected global::System.Web.UI.WebControls.Label lblPhoneNumbers;
		protected global::System.Web.UI.WebControls.Label lblHeader;
		protected global::System.Web.UI.WebControls.Label lblError;
		protected global::System.Web.UI.WebControls.Image imgError;
		protected global::Priveren.Web.Common.ImageLinkButton lnkSave;
		protected global::Priveren.Web.Common.ImageLinkButton lnkCancel;
		protected global::System.Web.UI.WebControls.TextBox txtFirstName;
		protected global::System.Web.UI.WebControls.TextBox txtLastName;
		protected global::System.Web.UI.WebControls.TextBox txtEmailAddress;
		protected global::System.Web.UI.WebControls.TextBox txtHomePhone;
		protected global::System.Web.UI.WebControls.TextBox txtBusPhone;
		protected global::System.Web.UI.WebControls.TextBox txtMobilePhone;
		protected global::System.Web.UI.WebControls.TextBox txtBusFax;
		protected global::System.Web.UI.WebControls.TextBox txtCompName;
		protected global::System.Web.UI.WebControls.TextBox txtJobTitle;
		protected global::System.Web.UI.WebControls.TextBox txtDepartment;
		protected global::System.Web.UI.WebControls.TextBox txtBusStreet;
		protected global::System.Web.UI.WebControls.TextBox txtBusCity;
		protected global::System.Web.UI.WebControls.TextBox txtBusState;
		protected global::System.Web.UI.WebControls.TextBox txtBusPostalCode;
		protected global::System.Web.UI.WebControls.TextBox txtBusCountry;
		protected global::System.Web.UI.WebControls.TextBox txtHomeStreet;
		protected global::System.Web.UI.WebControls.TextBox txtHomeCity;
		protected global::System.Web.UI.WebControls.TextBox txtHomeState;
		protected global::System.Web.UI.WebControls.TextBox txtHomePostalCode;
		protected global::System.Web.UI.WebControls.TextBox txtHomeCountry;
	}
}
