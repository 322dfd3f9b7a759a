/*
 * Tests the contact store behind WgsContactSource directly, without the web host: saving, reading,
 * updating and deleting contacts, each account's Contacts folder, public contacts, sorting, adding
 * recipients through NimHelper, and distribution lists. ContactsDatabase builds one temporary data
 * folder for the whole class, with a directory for each test account and a contacts.db made by
 * piping the schema into the sqlite3 command. The test constructor points PRIVEREN_DATA at that
 * folder before any source is made. Most tests use the source only, while the group test writes
 * its rows through ODBC.
 */
using System;
using System.Collections;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using IMailAPI_NET;
using Priveren.Web.Mail;
using Xunit;

namespace Priveren.Web.Tests.Contacts
{
    // A fresh data folder for the class: a mail root with the accounts the tests use, and the
    // contacts database made from the shipped schema (Priveren.Web/Mail/Contacts/contacts.sql).
    public class ContactsDatabase : IDisposable
    {
        /// <summary>
        /// A new Guid in the name gives each fixture a folder of its own.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "priveren-contacts-" + Guid.NewGuid().ToString("N"));

        public ContactsDatabase()
        {
            // The nine accounts each get a directory under mail/example.com with a minimal
            // user.xml; one test uses "eve" alongside its own account.
            foreach (string user in new[] { "ann", "bob", "cid", "dee", "eve", "fay", "gus", "hal", "ida" })
            {
                Directory.CreateDirectory(Path.Combine(Data, "mail", "example.com", user));
                File.WriteAllText(Path.Combine(Data, "mail", "example.com", user, "user.xml"), "<user />");
            }
            // Walks up from the test binaries' folder to the first ancestor that contains the
            // schema file's relative path.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Priveren.Web/Mail/Contacts/contacts.sql")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // sqlite3 runs the schema as a script read from standard input; closing the input ends
            // the script.
            ProcessStartInfo info = new ProcessStartInfo("sqlite3", "\"" + Path.Combine(Data, "contacts.db") + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            using (Process sqlite = Process.Start(info))
            {
                sqlite.StandardInput.Write(File.ReadAllText(Path.Combine(dir, "Priveren.Web/Mail/Contacts/contacts.sql")));
                sqlite.StandardInput.Close();
                sqlite.WaitForExit();
                // A non-zero exit code fails the fixture and so every test of the class.
                Assert.Equal(0, sqlite.ExitCode);
            }
        }

        public void Dispose()
        {
            // Removes the whole data folder, database and accounts included, once the class is
            // done.
            Directory.Delete(Data, true);
        }
    }

    // Each test uses its own account, so that the tests of the class share one database.
    public class ContactSourceTests : IClassFixture<ContactsDatabase>
    {
        private readonly ContactsDatabase db;

        public ContactSourceTests(ContactsDatabase db)
        {
            this.db = db;
            // xUnit makes a new instance for each test, so this runs before every test and each
            // source made in a test finds the accounts and database here.
            Environment.SetEnvironmentVariable("PRIVEREN_DATA", db.Data);
        }

        private static WgsContactSource Source(string user)
        {
            return new WgsContactSource(new UserData("example.com", user));
        }

        private static int ContactsFolder(IContactSource source)
        {
            // The account's own Contacts folder is taken as index 0 of getFolders; the folder test
            // shows that a new account has just that one.
            return ((IContactFolder)source.getFolders()[0]).Id;
        }

        private static IContact Save(IContactSource source, int folderId, string displayName, string email)
        {
            // A new contact has Id 0 until saveContact stores it and sets the Id on the same
            // object.
            IContact contact = source.createNewContact();
            contact.DisplayName = displayName;
            contact.EmailAddress = email;
            source.saveContact(contact, folderId);
            return contact;
        }

        [Fact]
        public void NewContactIsSavedWithPhonesAndAddressesAndReadBack()
        {
            IContactSource source = Source("ann");
            int folder = ContactsFolder(source);
            IContact contact = source.createNewContact();
            Assert.Equal(0, contact.Id);
            contact.DisplayName = "Smith, Anna";
            contact.FirstName = "Anna";
            contact.LastName = "Smith";
            contact.EmailAddress = "anna@example.org";
            contact.CompanyName = "Acme";
            contact.JobTitle = "Engineer";
            contact.Department = "R&D";
            // Phone kinds are named by strings such as "Home-Phone", and address kinds by a prefix
            // ending in '-'; the five address values are street, city, state, country and postal
            // code, in the order they are read back below.
            contact.setPhoneNumber("Home-Phone", "111");
            contact.setPhoneNumber("Mobile-Phone", "222");
            contact.setPhoneNumber("Business-Phone", "333");
            contact.setPhoneNumber("Business-Fax", "444");
            contact.setAddress("Home-", "1 Home St", "Hometown", "HS", "Homeland", "H1");
            contact.setAddress("Business-", "2 Work Rd", "Worktown", "WS", "Workland", "W2");
            source.saveContact(contact, folder);
            Assert.True(contact.Id > 0);

            // A second source for the same account reads everything back from the database, not
            // from the first source's objects.
            ArrayList contacts = Source("ann").getContacts(folder);
            IContact read = Assert.Single(contacts.ToArray()) as IContact;
            Assert.IsType<WgsContact>(read);
            Assert.Equal(contact.Id, read.Id);
            Assert.Equal(new[] { "Smith, Anna", "Anna", "Smith", "anna@example.org", "Acme", "Engineer", "R&D" },
                new[] { read.DisplayName, read.FirstName, read.LastName, read.EmailAddress, read.CompanyName, read.JobTitle, read.Department });
            Assert.False(read.DistributionList);
            Assert.Equal(new[] { "111", "222", "333", "444" }, new[] { read.getPhoneNumber("Home-Phone").Number,
                read.getPhoneNumber("Mobile-Phone").Number, read.getPhoneNumber("Business-Phone").Number, read.getPhoneNumber("Business-Fax").Number });
            IPostalAddress home = read.getAddress("Home-");
            IPostalAddress work = read.getAddress("Business-");
            Assert.Equal(new[] { "1 Home St", "Hometown", "HS", "Homeland", "H1" }, new[] { home.Street, home.City, home.State, home.Country, home.PostalCode });
            Assert.Equal(new[] { "2 Work Rd", "Worktown", "WS", "Workland", "W2" }, new[] { work.Street, work.City, work.State, work.Country, work.PostalCode });
        }

        [Fact]
        public void SavingAReadContactUpdatesIt()
        {
            IContactSource source = Source("bob");
            int folder = ContactsFolder(source);
            // Saved once, then saved again with a Home-Phone, so the row already has a phone
            // before it is read back and changed.
            IContact contact = Save(source, folder, "Old", "old@example.org");
            contact.setPhoneNumber("Home-Phone", "1");
            source.saveContact(contact, folder);

            IContact read = (IContact)source.getContacts(folder)[0];
            read.DisplayName = "New";
            read.EmailAddress = "new@example.org";
            read.setPhoneNumber("Home-Phone", "2");
            read.setAddress("Home-", "s", "c", "st", "co", "pc");
            source.saveContact(read, folder);

            // Saving a read contact updates the row with the same Id instead of adding a second
            // one.
            IContact updated = (IContact)Assert.Single(source.getContacts(folder).ToArray());
            Assert.Equal(contact.Id, updated.Id);
            Assert.Equal("New", updated.DisplayName);
            Assert.Equal("new@example.org", updated.EmailAddress);
            Assert.Equal("2", updated.getPhoneNumber("Home-Phone").Number);
            // A phone kind that was never set reads back as null, not as an empty number.
            Assert.Null(updated.getPhoneNumber("Mobile-Phone"));
            Assert.Equal("pc", updated.getAddress("Home-").PostalCode);
        }

        [Fact]
        public void DeletedContactIsGoneFromItsFolderOnly()
        {
            IContactSource source = Source("cid");
            int folder = ContactsFolder(source);
            IContact keep = Save(source, folder, "Keep", "keep@example.org");
            IContact gone = Save(source, folder, "Gone", "gone@example.org");

            // Deleting with a folder the contact is not in removes nothing: both contact and
            // folder must match.
            source.deleteContact(gone, folder + 1000);
            Assert.Equal(2, source.getContacts(folder).Count);
            source.deleteContact(gone, folder);
            Assert.Equal(keep.Id, ((IContact)Assert.Single(source.getContacts(folder).ToArray())).Id);
        }

        [Fact]
        public void FirstCallGivesTheAccountItsContactsFolderOnce()
        {
            // The first getFolders call for an account creates its folder: named Contacts, access
            // level 4, parent 0, owned by local@domain, not shared.
            IContactSource source = Source("dee");
            IContactFolder folder = (IContactFolder)Assert.Single(source.getFolders().ToArray());
            Assert.Equal("Contacts", folder.Name);
            Assert.Equal(4, folder.AccessLevel);
            Assert.Equal(0, folder.Parent);
            Assert.Equal("dee@example.com", folder.Owner);
            Assert.False(folder.Shared);
            // The same account when its name carries the domain (the sign-in page writes local@Domain).
            IContactFolder again = (IContactFolder)Assert.Single(Source("dee@example.com").getWriteableFolders().ToArray());
            Assert.Equal(folder.Id, again.Id);
            // Another account's folders never include this one.
            Assert.DoesNotContain(Source("eve").getFolders().ToArray(), f => ((IContactFolder)f).Id == folder.Id);
        }

        [Fact]
        public void PublicContactsAreThoseNoAccountOwns()
        {
            IContactSource eve = Source("eve");
            // A contact in an account's own folder is not public.
            Save(eve, ContactsFolder(eve), "Private", "private@example.org");
            Assert.False(eve.publicContactsExist());
            // Saving with folder -1 makes a contact public, visible to every other account.
            Save(eve, -1, "Everyone", "all@example.org");

            IContactSource fay = Source("fay");
            Assert.True(fay.publicContactsExist());
            IContact shared = (IContact)Assert.Single(fay.getPublicContacts().ToArray());
            Assert.Equal("Everyone", shared.DisplayName);
            // Public contacts are kept out of the account's own folder, which stays empty for a
            // new account.
            Assert.Empty(fay.getContacts(ContactsFolder(fay)));
        }

        [Fact]
        public void ContactsSortByDisplayNameIgnoringCase()
        {
            IContactSource source = Source("gus");
            int folder = ContactsFolder(source);
            Save(source, folder, "bravo", "b@example.org");
            Save(source, folder, "Charlie", "c@example.org");
            Save(source, folder, "alpha", "a@example.org");

            ArrayList contacts = source.getContacts(folder);
            // Ordering ignores case, so "Charlie" sorts after "bravo"; an ordinal comparison would
            // put it first.
            contacts.Sort(new WgsContactSortDisplay());
            Assert.Equal(new[] { "alpha", "bravo", "Charlie" }, Array.ConvertAll(contacts.ToArray(), c => ((IContact)c).DisplayName));

            ContactList list = new ContactList();
            list.ContactSource = source;
            // As the asserts show, GetContacts(folder, 1, 1) gives one contact from index 1 of the
            // sorted list, the second, while 0, 0 gives all three.
            ContactInfo second = (ContactInfo)Assert.Single(list.GetContacts(folder, 1, 1).ToArray());
            Assert.Equal("bravo", second.displayname);
            Assert.Equal(3, list.GetContacts(folder, 0, 0).Count);
        }

        [Fact]
        public void RecipientAddedTwiceIsKeptOnce()
        {
            IContactSource source = Source("ida");
            int folder = ContactsFolder(source);
            // The second address differs only in case, so it is not added again and its empty name
            // does not replace the first; the third, with no name, takes its address as display
            // name.
            NimHelper.AddRecipientToContact(ref source, new NimAddress("Ann Smith", "ann@example.org", null), folder);
            NimHelper.AddRecipientToContact(ref source, new NimAddress("", "ANN@example.org", null), folder);
            NimHelper.AddRecipientToContact(ref source, new NimAddress("", "bob@example.org", null), folder);

            ArrayList contacts = source.getContacts(folder);
            contacts.Sort(new WgsContactSortDisplay());
            Assert.Equal(new[] { "Ann Smith|ann@example.org", "bob@example.org|bob@example.org" },
                Array.ConvertAll(contacts.ToArray(), c => ((IContact)c).DisplayName + "|" + ((IContact)c).EmailAddress));
        }

        [Fact]
        public void GroupIsOneEntryListingItsMembers()
        {
            IContactSource source = Source("hal");
            int folder = ContactsFolder(source);
            // The group is written straight through ODBC: a contacts row with distribution_list 1,
            // then one group_members row per address.
            using (OdbcConnection conn = new OdbcConnection("Driver=SQLite3;Database=" + Path.Combine(db.Data, "contacts.db")))
            {
                conn.Open();
                OdbcCommand cmd = conn.CreateCommand();
                cmd.CommandText = "INSERT INTO contacts (folder, owner, display_name, distribution_list) VALUES (?, 'hal@example.com', 'Team <A&B>', 1)";
                cmd.Parameters.AddWithValue("folder", folder);
                cmd.ExecuteNonQuery();
                cmd = conn.CreateCommand();
                // last_insert_rowid belongs to the connection, so it must run on the same conn as
                // the insert to get the group's id.
                cmd.CommandText = "SELECT last_insert_rowid()";
                object id = cmd.ExecuteScalar();
                foreach (string member in new[] { "a@example.org", "b@example.org" })
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = "INSERT INTO group_members (contact, address) VALUES (?, ?)";
                    cmd.Parameters.AddWithValue("contact", id);
                    cmd.Parameters.AddWithValue("address", member);
                    cmd.ExecuteNonQuery();
                }
            }

            IContact group = (IContact)Assert.Single(source.getContacts(folder).ToArray());
            Assert.True(group.DistributionList);
            // Members come back as WgsRecipient objects, in the order a, b.
            Assert.Equal(new[] { "a@example.org", "b@example.org" }, Array.ConvertAll(group.Recipients.ToArray(), r => ((WgsRecipient)r).Address));

            ContactList list = new ContactList();
            list.ContactSource = source;
            // With CreateGroupAddressString set, the group's emailaddress is its members'
            // addresses joined with ", ".
            list.CreateGroupAddressString = true;
            ContactInfo info = (ContactInfo)Assert.Single(list.GetContacts(folder, 0, 0).ToArray());
            Assert.Equal("Team <A&B>", info.displayname);
            Assert.Equal("a@example.org, b@example.org", info.emailaddress);
            list.HTMLEncode = true;
            // HTMLEncode encodes the display name's <, & and >.
            Assert.Equal("Team &lt;A&amp;B&gt;", ((ContactInfo)list.GetContacts(folder, 0, 0)[0]).displayname);
            list.CreateGroupAddressString = false;
            // With CreateGroupAddressString off, a group's emailaddress is empty.
            Assert.Equal("", ((ContactInfo)list.GetContacts(folder, 0, 0)[0]).emailaddress);
        }
    }
}
