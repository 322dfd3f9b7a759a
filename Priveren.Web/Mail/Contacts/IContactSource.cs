using System.Collections;

namespace Priveren.Web.Mail
{
    /// <summary>
    /// An account's address book: its contact folders, their contacts and the public contacts.
    /// A folder id of 0 or less stands for the public contacts.
    /// </summary>
    public interface IContactSource
    {
        /// <summary>The folders the account sees (IContactFolder).</summary>
        ArrayList getFolders();

        /// <summary>The folders the account may add contacts to (IContactFolder).</summary>
        ArrayList getWriteableFolders();

        /// <summary>The contacts of a folder (IContact).</summary>
        ArrayList getContacts(int folderId);

        /// <summary>The contacts no account owns (IContact).</summary>
        ArrayList getPublicContacts();

        bool publicContactsExist();

        /// <summary>A new, not yet saved contact (Id 0).</summary>
        IContact createNewContact();

        /// <summary>Adds a new contact to the folder, or updates an existing one.</summary>
        void saveContact(IContact contact, int folderId);

        void deleteContact(IContact contact, int folderId);
    }
}
