/*
 * A contact's postal address, as IContact.getAddress gives it for one prefix.
 */
namespace Priveren.Web.Mail
{
    public interface IPostalAddress
    {
        string Street { get; }
        string City { get; }
        string State { get; }
        string PostalCode { get; }
        string Country { get; }
    }
}
