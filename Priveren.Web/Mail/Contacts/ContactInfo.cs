namespace Priveren.Web.Mail
{
    /// <summary>
    /// One row of ContactList.GetContacts.
    /// </summary>
    public class ContactInfo
    {
        public int id;
        public string displayname;
        public string emailaddress;
    }
}
