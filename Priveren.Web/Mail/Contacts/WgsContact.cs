/*
 * An in-memory contact with its phone numbers and postal addresses kept in dictionaries, keyed by
 * phone type or address prefix. Every string setter, and the phone and address constructors, turn
 * null into "", so readers get "" instead of null. The constructors are internal and Id and
 * DistributionList have internal setters, so only code in this assembly creates contacts or sets
 * those values.
 */
using System.Collections;
using System.Collections.Generic;

namespace Priveren.Web.Mail
{
    /// <summary>
    /// A contact of WgsContactSource. Strings are never null: a null value is kept as "".
    /// </summary>
    public class WgsContact : IContact
    {
        private string displayName = "", firstName = "", lastName = "", emailAddress = "";
        private string companyName = "", jobTitle = "", department = "";
        /// <summary>
        /// A group's members (WgsRecipient); the list itself is never replaced, so callers change
        /// members through Recipients.
        /// </summary>
        private readonly ArrayList recipients = new ArrayList();

        /// <summary>
        /// Keyed by type such as "Mobile-Phone"; internal so code in the assembly can read and fill
        /// them directly.
        /// </summary>
        internal readonly Dictionary<string, WgsPhoneNumber> Phones = new Dictionary<string, WgsPhoneNumber>();
        internal readonly Dictionary<string, WgsPostalAddress> Addresses = new Dictionary<string, WgsPostalAddress>();

        internal WgsContact()
        {
        }

        /// <summary>
        /// Stays 0 until code in the assembly sets it, matching an unsaved contact.
        /// </summary>
        public int Id { get; internal set; }
        public string DisplayName { get { return displayName; } set { displayName = value ?? ""; } }
        public string FirstName { get { return firstName; } set { firstName = value ?? ""; } }
        public string LastName { get { return lastName; } set { lastName = value ?? ""; } }
        public string EmailAddress { get { return emailAddress; } set { emailAddress = value ?? ""; } }
        public string CompanyName { get { return companyName; } set { companyName = value ?? ""; } }
        public string JobTitle { get { return jobTitle; } set { jobTitle = value ?? ""; } }
        public string Department { get { return department; } set { department = value ?? ""; } }
        public bool DistributionList { get; internal set; }
        public ArrayList Recipients { get { return recipients; } }

        public IPhoneNumber getPhoneNumber(string type)
        {
            WgsPhoneNumber number;
            // A type that was never set gives null, not an empty number.
            return Phones.TryGetValue(type, out number) ? number : null;
        }

        public void setPhoneNumber(string type, string number)
        {
            // Setting a type again replaces its earlier number; a null number is stored as "".
            Phones[type] = new WgsPhoneNumber(number);
        }

        public IPostalAddress getAddress(string prefix)
        {
            WgsPostalAddress address;
            return Addresses.TryGetValue(prefix, out address) ? address : null;
        }

        public void setAddress(string prefix, string street, string city, string state, string country, string postalCode)
        {
            // Replaces any earlier address under the same prefix.
            Addresses[prefix] = new WgsPostalAddress(street, city, state, country, postalCode);
        }
    }

    internal class WgsPhoneNumber : IPhoneNumber
    {
        internal WgsPhoneNumber(string number)
        {
            Number = number ?? "";
        }

        public string Number { get; private set; }
    }

    internal class WgsPostalAddress : IPostalAddress
    {
        /// <summary>
        /// Country comes before postalCode here, as in IContact.setAddress, though the properties
        /// list them the other way round.
        /// </summary>
        internal WgsPostalAddress(string street, string city, string state, string country, string postalCode)
        {
            Street = street ?? "";
            City = city ?? "";
            State = state ?? "";
            Country = country ?? "";
            PostalCode = postalCode ?? "";
        }

        public string Street { get; private set; }
        public string City { get; private set; }
        public string State { get; private set; }
        public string PostalCode { get; private set; }
        public string Country { get; private set; }
    }
}
