using System;

namespace Priveren.Web.Mail
{
    public static class NimHelper
    {
        /// <summary>
        /// Adds a message recipient as a contact in the folder (0 or less: the public contacts),
        /// unless a contact there already has that e-mail address (compared ignoring case). The
        /// display name is the address's, or the e-mail address when it has none.
        /// </summary>
        public static void AddRecipientToContact(ref IContactSource contactSource, NimAddress address, int folderId)
        {
            foreach (IContact existing in folderId > 0 ? contactSource.getContacts(folderId) : contactSource.getPublicContacts())
            {
                if (String.Equals(existing.EmailAddress, address.EmailAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            IContact contact = contactSource.createNewContact();
            contact.EmailAddress = address.EmailAddress;
            contact.DisplayName = String.IsNullOrEmpty(address.DisplayName) ? address.EmailAddress : address.DisplayName;
            contactSource.saveContact(contact, folderId);
        }
    }
}
