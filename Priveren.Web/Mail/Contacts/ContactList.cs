using System;
using System.Collections;
using System.Net;

namespace Priveren.Web.Mail
{
    /// <summary>
    /// A folder's contacts as ContactInfo rows, in display-name order.
    /// </summary>
    public class ContactList
    {
        /// <summary>HTML-encode the display names and addresses.</summary>
        public bool HTMLEncode { get; set; }

        /// <summary>Give a group (distribution list) its members' addresses, joined by ", ".</summary>
        public bool CreateGroupAddressString { get; set; }

        public IContactSource ContactSource { get; set; }

        /// <summary>
        /// The contacts of a folder (0 or less: the public contacts), count of them from position
        /// start; start = count = 0 means all.
        /// </summary>
        public ArrayList GetContacts(long folderId, long start, long count)
        {
            ArrayList contacts = folderId > 0 ? ContactSource.getContacts((int)folderId) : ContactSource.getPublicContacts();
            contacts.Sort(new WgsContactSortDisplay());

            ArrayList list = new ArrayList();
            for (long i = start; i < contacts.Count && (count == 0 || i < start + count); i++)
            {
                IContact contact = (IContact)contacts[(int)i];
                string address = contact.EmailAddress;
                if (contact.DistributionList && CreateGroupAddressString)
                {
                    ArrayList members = new ArrayList();
                    foreach (WgsRecipient recipient in contact.Recipients)
                    {
                        members.Add(recipient.Address);
                    }
                    address = String.Join(", ", (string[])members.ToArray(typeof(string)));
                }

                ContactInfo info = new ContactInfo();
                info.id = contact.Id;
                info.displayname = HTMLEncode ? WebUtility.HtmlEncode(contact.DisplayName) : contact.DisplayName;
                info.emailaddress = HTMLEncode ? WebUtility.HtmlEncode(address) : address;
                list.Add(info);
            }
            return list;
        }
    }
}
