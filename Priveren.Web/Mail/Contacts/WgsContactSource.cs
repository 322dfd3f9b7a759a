/*
 * Reads and writes an account's contact folders and contacts in an ODBC database, together with
 * the public contacts that have no owner. Every public method opens its own connection through
 * Open and builds positional-parameter commands through Command, so calls share no connection. The
 * only state kept is the connection string and the lower-case owner key, both set once in the
 * constructor. Reads go through ReadContacts, which loads the contact rows first and then attaches
 * phones, addresses and group members to them by id. Writes to a contact and its child rows run in
 * one transaction that is committed last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using IMailAPI_NET;

namespace Priveren.Web.Mail
{
    /// <summary>
    /// An account's contacts, kept in the database the ContactsConnection setting names (ODBC;
    /// schema in contacts.sql). The account is "user@domain" in lower case, from UserData.Name
    /// (the part before any '@') and UserData.Domain. Folder id 0 or less means the public
    /// contacts, those no account owns (owner NULL).
    /// </summary>
    public class WgsContactSource : IContactSource
    {
        /// <summary>
        /// ReadContacts reads these columns by index, from 0 for id to 8 for distribution_list, so
        /// a column added or moved here must be matched there.
        /// </summary>
        private const string ContactColumns =
            "c.id, c.display_name, c.first_name, c.last_name, c.email, c.company, c.job_title, c.department, c.distribution_list";

        private readonly string connectionString;
        /// <summary>
        /// The key stored in the owner columns of folders and contacts. Folder queries compare it
        /// exactly, so it must keep the form the constructor builds.
        /// </summary>
        private readonly string owner;

        public WgsContactSource(UserData user)
        {
            connectionString = AppSettings.GetSetting("ContactsConnection");
            string name = user.Name;
            int at = name.IndexOf('@');
            if (at >= 0)
            {
                name = name.Substring(0, at);
            }
            owner = (name + "@" + user.Domain).ToLowerInvariant();
        }

        public ArrayList getFolders()
        {
            using (OdbcConnection conn = Open())
            {
                // An account with no folder of its own is first given one named Contacts, with
                // parent 0, not shared and access level 4. The list read below then includes it.
                if (Convert.ToInt32(Command(conn, "SELECT COUNT(*) FROM folders WHERE owner = ?", owner).ExecuteScalar()) == 0)
                {
                    Command(conn, "INSERT INTO folders (name, parent, owner, shared, access_level) VALUES ('Contacts', 0, ?, 0, 4)", owner).ExecuteNonQuery();
                }

                ArrayList folders = new ArrayList();
                // Shared folders of any owner are listed along with the account's own, ordered by
                // id. A NULL owner becomes a null Owner.
                OdbcCommand cmd = Command(conn,
                    "SELECT id, name, parent, owner, shared, access_level FROM folders WHERE owner = ? OR shared <> 0 ORDER BY id", owner);
                using (OdbcDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        folders.Add(new WgsContactFolder(
                            Convert.ToInt32(reader.GetValue(0)),
                            Convert.ToString(reader.GetValue(1)),
                            Convert.ToInt32(reader.GetValue(2)),
                            reader.IsDBNull(3) ? null : Convert.ToString(reader.GetValue(3)),
                            Convert.ToInt32(reader.GetValue(4)) != 0,
                            Convert.ToInt32(reader.GetValue(5))));
                    }
                }
                return folders;
            }
        }

        public ArrayList getWriteableFolders()
        {
            ArrayList writeable = new ArrayList();
            foreach (IContactFolder folder in getFolders())
            {
                // Access levels of 2 and higher count as writeable, so the level-4 folder made for
                // a new account passes this test.
                if (folder.AccessLevel >= 2)
                {
                    writeable.Add(folder);
                }
            }
            return writeable;
        }

        public ArrayList getContacts(int folderId)
        {
            // ReadContacts reuses this condition and its one parameter in every query, so only
            // this folder's contacts and their child rows are read.
            return ReadContacts("c.folder = ?", folderId);
        }

        public ArrayList getPublicContacts()
        {
            // No values are passed because this condition has no placeholder.
            return ReadContacts("c.owner IS NULL");
        }

        public bool publicContactsExist()
        {
            using (OdbcConnection conn = Open())
            {
                return Convert.ToInt32(Command(conn, "SELECT COUNT(*) FROM contacts WHERE owner IS NULL").ExecuteScalar()) > 0;
            }
        }

        public IContact createNewContact()
        {
            return new WgsContact();
        }

        /// <summary>
        /// A contact with Id 0 is added to the folder and gets its new Id; any other is updated
        /// (and put in that folder). Phones and addresses are written again; group members are not.
        /// </summary>
        public void saveContact(IContact contact, int folderId)
        {
            // The cast means only WgsContact objects can be saved; any other IContact throws
            // InvalidCastException.
            WgsContact c = (WgsContact)contact;
            // A folder id of 0 or less is stored as 0. The owner subquery below then yields that
            // folder row's owner, or NULL when no folder has that id, which makes the contact
            // public.
            int folder = folderId > 0 ? folderId : 0;
            using (OdbcConnection conn = Open())
            using (OdbcTransaction tx = conn.BeginTransaction())
            {
                if (c.Id == 0)
                {
                    // The folder id is passed twice, once for the folder column and once for the
                    // owner subquery, because each positional ? takes its own value.
                    Command(conn, tx,
                        "INSERT INTO contacts (folder, owner, display_name, first_name, last_name, email, company, job_title, department, distribution_list) " +
                        "VALUES (?, (SELECT owner FROM folders WHERE id = ?), ?, ?, ?, ?, ?, ?, ?, ?)",
                        folder, folder, c.DisplayName, c.FirstName, c.LastName, c.EmailAddress, c.CompanyName, c.JobTitle, c.Department,
                        c.DistributionList ? 1 : 0).ExecuteNonQuery();
                    // last_insert_rowid() gives the id of the row just inserted on this
                    // connection, so it must run here, right after the INSERT. Storing it in c.Id
                    // makes a later save of the same object update the row instead of inserting
                    // another.
                    c.Id = Convert.ToInt32(Command(conn, tx, "SELECT last_insert_rowid()").ExecuteScalar());
                }
                else
                {
                    Command(conn, tx,
                        "UPDATE contacts SET folder = ?, owner = (SELECT owner FROM folders WHERE id = ?), display_name = ?, first_name = ?, " +
                        "last_name = ?, email = ?, company = ?, job_title = ?, department = ? WHERE id = ?",
                        folder, folder, c.DisplayName, c.FirstName, c.LastName, c.EmailAddress, c.CompanyName, c.JobTitle, c.Department,
                        c.Id).ExecuteNonQuery();
                    // The old phones and addresses are removed so that the loops below, which both
                    // branches share, leave only the contact's current ones. group_members rows
                    // are not touched.
                    Command(conn, tx, "DELETE FROM phones WHERE contact = ?", c.Id).ExecuteNonQuery();
                    Command(conn, tx, "DELETE FROM addresses WHERE contact = ?", c.Id).ExecuteNonQuery();
                }

                // The dictionary keys are written as the phone type and the address prefix.
                foreach (KeyValuePair<string, WgsPhoneNumber> phone in c.Phones)
                {
                    Command(conn, tx, "INSERT INTO phones (contact, type, number) VALUES (?, ?, ?)",
                        c.Id, phone.Key, phone.Value.Number).ExecuteNonQuery();
                }
                foreach (KeyValuePair<string, WgsPostalAddress> address in c.Addresses)
                {
                    WgsPostalAddress a = address.Value;
                    Command(conn, tx,
                        "INSERT INTO addresses (contact, prefix, street, city, state, country, postal_code) VALUES (?, ?, ?, ?, ?, ?, ?)",
                        c.Id, address.Key, a.Street, a.City, a.State, a.Country, a.PostalCode).ExecuteNonQuery();
                }
                // Nothing is committed until every row is written. If a command throws, the
                // transaction is disposed uncommitted and the contact's rows stay as they were.
                tx.Commit();
            }
        }

        public void deleteContact(IContact contact, int folderId)
        {
            using (OdbcConnection conn = Open())
            using (OdbcTransaction tx = conn.BeginTransaction())
            {
                // The contact row is deleted only when it is in the given folder, where 0 or less
                // means 0. Child rows are deleted only when that delete matched, so a wrong folder
                // id leaves the contact whole and the call still commits.
                if (Command(conn, tx, "DELETE FROM contacts WHERE id = ? AND folder = ?", contact.Id, folderId > 0 ? folderId : 0).ExecuteNonQuery() > 0)
                {
                    Command(conn, tx, "DELETE FROM phones WHERE contact = ?", contact.Id).ExecuteNonQuery();
                    Command(conn, tx, "DELETE FROM addresses WHERE contact = ?", contact.Id).ExecuteNonQuery();
                    Command(conn, tx, "DELETE FROM group_members WHERE contact = ?", contact.Id).ExecuteNonQuery();
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// The contacts the condition on "contacts c" selects, with their phones, addresses and
        /// group members.
        /// </summary>
        private ArrayList ReadContacts(string where, params object[] values)
        {
            // list keeps the order in which the database returns the contacts; byId lets the later
            // queries find a contact by its id.
            ArrayList list = new ArrayList();
            Dictionary<int, WgsContact> byId = new Dictionary<int, WgsContact>();
            using (OdbcConnection conn = Open())
            {
                // The condition text is put into each of the four SQL strings and the same values
                // are bound each time, so all four queries select the same contacts.
                using (OdbcDataReader r = Command(conn, "SELECT " + ContactColumns + " FROM contacts c WHERE " + where, values).ExecuteReader())
                {
                    while (r.Read())
                    {
                        WgsContact c = new WgsContact();
                        c.Id = Convert.ToInt32(r.GetValue(0));
                        c.DisplayName = Convert.ToString(r.GetValue(1));
                        c.FirstName = Convert.ToString(r.GetValue(2));
                        c.LastName = Convert.ToString(r.GetValue(3));
                        c.EmailAddress = Convert.ToString(r.GetValue(4));
                        c.CompanyName = Convert.ToString(r.GetValue(5));
                        c.JobTitle = Convert.ToString(r.GetValue(6));
                        c.Department = Convert.ToString(r.GetValue(7));
                        c.DistributionList = Convert.ToInt32(r.GetValue(8)) != 0;
                        list.Add(c);
                        byId[c.Id] = c;
                    }
                }

                // Joining on contacts with the same condition returns only child rows of contacts
                // read above, so each contact id these readers return is in byId.
                using (OdbcDataReader r = Command(conn,
                    "SELECT p.contact, p.type, p.number FROM phones p JOIN contacts c ON c.id = p.contact WHERE " + where, values).ExecuteReader())
                {
                    while (r.Read())
                    {
                        byId[Convert.ToInt32(r.GetValue(0))].setPhoneNumber(Convert.ToString(r.GetValue(1)), Convert.ToString(r.GetValue(2)));
                    }
                }

                using (OdbcDataReader r = Command(conn,
                    "SELECT a.contact, a.prefix, a.street, a.city, a.state, a.country, a.postal_code FROM addresses a JOIN contacts c ON c.id = a.contact WHERE " + where,
                    values).ExecuteReader())
                {
                    while (r.Read())
                    {
                        byId[Convert.ToInt32(r.GetValue(0))].setAddress(Convert.ToString(r.GetValue(1)), Convert.ToString(r.GetValue(2)),
                            Convert.ToString(r.GetValue(3)), Convert.ToString(r.GetValue(4)), Convert.ToString(r.GetValue(5)),
                            Convert.ToString(r.GetValue(6)));
                    }
                }

                // Ordering by rowid returns each list's members in the order their rows were
                // inserted, and they are added to Recipients in that order.
                using (OdbcDataReader r = Command(conn,
                    "SELECT g.contact, g.address FROM group_members g JOIN contacts c ON c.id = g.contact WHERE " + where + " ORDER BY g.rowid",
                    values).ExecuteReader())
                {
                    while (r.Read())
                    {
                        byId[Convert.ToInt32(r.GetValue(0))].Recipients.Add(new WgsRecipient(Convert.ToString(r.GetValue(1))));
                    }
                }
            }
            return list;
        }

        private OdbcConnection Open()
        {
            OdbcConnection conn = new OdbcConnection(connectionString);
            conn.Open();
            return conn;
        }

        private static OdbcCommand Command(OdbcConnection conn, string sql, params object[] values)
        {
            return Command(conn, null, sql, values);
        }

        /// <summary>
        /// ODBC binds parameters by position, not by name. Every placeholder is therefore named
        /// "?", and the values must come in the order the ? marks appear in the SQL. A null value
        /// is bound as DBNull.Value. The command uses the caller's connection and transaction, and
        /// the caller disposes them.
        /// </summary>
        private static OdbcCommand Command(OdbcConnection conn, OdbcTransaction tx, string sql, params object[] values)
        {
            OdbcCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = tx;
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
            }
            return cmd;
        }
    }

    /// <summary>
    /// Read-only folder data from one row of the folders table, as getFolders reads it; Owner is
    /// null for a folder that no account owns.
    /// </summary>
    internal class WgsContactFolder : IContactFolder
    {
        internal WgsContactFolder(int id, string name, int parent, string owner, bool shared, int accessLevel)
        {
            Id = id;
            Name = name;
            Parent = parent;
            Owner = owner;
            Shared = shared;
            AccessLevel = accessLevel;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Parent { get; private set; }
        public bool Shared { get; private set; }
        public string Owner { get; private set; }
        public int AccessLevel { get; private set; }
    }
}
