namespace Priveren.Web.Mail
{
    /// <summary>
    /// A member of a distribution list.
    /// </summary>
    public class WgsRecipient
    {
        internal WgsRecipient(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }
}
