using System.Collections;

namespace Priveren.Web.Mail
{
    /// <summary>
    /// A contact, or a distribution list (a group) whose members are its Recipients.
    /// </summary>
    public interface IContact
    {
        /// <summary>0 until the contact is saved.</summary>
        int Id { get; }
        string DisplayName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string EmailAddress { get; set; }
        string CompanyName { get; set; }
        string JobTitle { get; set; }
        string Department { get; set; }
        bool DistributionList { get; }

        /// <summary>A group's members (WgsRecipient).</summary>
        ArrayList Recipients { get; }

        /// <summary>type: "Home-Phone", "Mobile-Phone", "Business-Phone" or "Business-Fax"; null when not set.</summary>
        IPhoneNumber getPhoneNumber(string type);
        void setPhoneNumber(string type, string number);

        /// <summary>prefix: "Home-" or "Business-"; null when not set.</summary>
        IPostalAddress getAddress(string prefix);
        void setAddress(string prefix, string street, string city, string state, string country, string postalCode);
    }
}
