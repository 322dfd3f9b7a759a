// Designer part of the Contacts page: the controls Contacts.aspx declares and Contacts.aspx.cs uses.
namespace Priveren.Web.Client
{
	public partial class Contacts
	{
		protected global::Priveren.Web.Common.ImageLinkButton lnkNewGroup;
		protected global::Priveren.Web.Common.ImageLinkButton lnkNewContact;
		protected global::System.Web.UI.WebControls.Label lblContacts;
		protected global::System.Web.UI.WebControls.Literal litTable;
	}
}
