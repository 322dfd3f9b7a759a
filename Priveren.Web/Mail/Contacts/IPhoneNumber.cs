/*
 * A contact's phone number, as IContact.getPhoneNumber gives it for one type.
 */
namespace Priveren.Web.Mail
{
    public interface IPhoneNumber
    {
        string Number { get; }
    }
}
