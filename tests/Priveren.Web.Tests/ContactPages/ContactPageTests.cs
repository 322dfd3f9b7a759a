// The contact pages (Contacts, ContactAdd, ConfirmDelete, ContactsAddCompose) through the started host.
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using Priveren.Web.Resources;
using Priveren.Web.Tests.Pages;
using Xunit;

namespace Priveren.Web.Tests.ContactPages
{
	/// <summary>
	/// Runs against the shared host. Each test opens the account's Contacts folder through
	/// OpenContactsFolder, so contacts saved by other tests may be listed as well, and rows are
	/// always looked up by name.
	/// </summary>
	[Collection(HostCollection.Name)]
	public class ContactPageTests
	{
		private readonly HostFixture host;

		public ContactPageTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void NewContactIsSavedAndTheFolderListsItWithCompanyEmailAndPhones()
		{
			Browser b = new Browser(host.BaseUrl);
			string folder = OpenContactsFolder(b);
			Assert.Equal(ResourceText.GetString("Contacts"), Browser.Text(b.Html, "lblContacts"));
			// Opened with no Referer, as a typed address is.
			Assert.Equal(ResourceText.GetString("Contacts"), Browser.Text(b.Get("Contacts.aspx?cf=contacts/" + folder), "lblContacts"));

			// The New Contact link posts back to ContactAdd.aspx; saving returns to the folder's
			// Contacts page, whose cf now holds the bare folder id without the "contacts/" prefix.
			b.Submit(null, "lnkNewContact");
			Assert.EndsWith("/ContactAdd.aspx", b.Url.AbsolutePath);
			Assert.Equal(ResourceText.GetString("AddNewContact"), Browser.Text(b.Html, "lblHeader"));
			b.Submit(new Dictionary<string, string> { { "txtFirstName", "Anna" }, { "txtLastName", "Listed" },
				{ "txtEmailAddress", "Anna Listed <anna.listed@example.org>" }, { "txtCompName", "Acme & Co" },
				{ "txtHomePhone", "555-1" }, { "txtMobilePhone", "555-2" }, { "txtBusPhone", "555-3" } }, "lnkSave");
			Assert.Equal("/Contacts.aspx?cf=" + folder, b.Url.PathAndQuery);
			// The cell shows "Last, First", then one line for each filled field; the e-mail line
			// shows only the address part of "Name <address>".
			Assert.Equal(new[] { "Listed, Anna", "Company: Acme & Co", "E-mail: anna.listed@example.org", "Home phone: 555-1",
				"Mobile phone: 555-2", "Business phone: 555-3" }, Cell(b.Html, "Listed, Anna"));

			// No names: the address is the display name.
			b.Submit(null, "lnkNewContact");
			b.Submit(new Dictionary<string, string> { { "txtEmailAddress", "nameless@example.org" } }, "lnkSave");
			Assert.Equal(new[] { "nameless@example.org", "E-mail: nameless@example.org" }, Cell(b.Html, "nameless@example.org"));
		}

		[Fact]
		public void EditChangesAContactAndConfirmDeleteRemovesIt()
		{
			Browser b = new Browser(host.BaseUrl);
			string folder = OpenContactsFolder(b);
			b.Submit(null, "lnkNewContact");
			b.Submit(new Dictionary<string, string> { { "txtFirstName", "Ed" }, { "txtLastName", "Edited" }, { "txtEmailAddress", "ed@example.org" },
				{ "txtBusStreet", "1 Old Road" } }, "lnkSave");
			// The new contact's id is read from its edit link in the list.
			string id = Regex.Match(b.Html, @"ContactAdd\.aspx\?id=(\d+)"">Edited, Ed<").Groups[1].Value;

			// The second argument is the Referer, here the list page, as when following the link
			// from it.
			b.Get("ContactAdd.aspx?id=" + id, b.Url.PathAndQuery);
			Assert.Equal(ResourceText.GetString("EditContact"), Browser.Text(b.Html, "lblHeader"));
			Assert.Equal("1 Old Road", Browser.Field(b.Html, "txtBusStreet"));
			// Only the changed fields are posted; the rest keep the values the form was loaded
			// with, so the last name is unchanged.
			b.Submit(new Dictionary<string, string> { { "txtFirstName", "Eddie" }, { "txtBusStreet", "2 New Road" } }, "lnkSave");
			Assert.Equal("/Contacts.aspx?cf=" + folder, b.Url.PathAndQuery);
			Assert.Equal("Edited, Eddie", Cell(b.Html, "Edited, Eddie")[0]);
			Assert.DoesNotContain(">Edited, Ed<", b.Html);
			Assert.Equal("2 New Road", Browser.Field(b.Get("ContactAdd.aspx?id=" + id, "Contacts.aspx?cf=" + folder), "txtBusStreet"));

			// ConfirmDelete names the contact to delete in lblItems; posting btnYes with its own
			// value confirms, and the browser lands back on the folder.
			b.Get("ConfirmDelete.aspx?id=" + id, "Contacts.aspx?cf=" + folder);
			Assert.Equal("Edited, Eddie", Browser.Text(b.Html, "lblItems"));
			b.Submit(new Dictionary<string, string> { { "btnYes", Browser.Field(b.Html, "btnYes") } });
			Assert.Equal("/Contacts.aspx?cf=" + folder, b.Url.PathAndQuery);
			Assert.DoesNotContain("Edited, Eddie", b.Html);
		}

		[Fact]
		public void PublicContactsHideTheNewLinksAndTheComposePickerListsAFoldersAddresses()
		{
			// The public contact is written straight to the database and deleted in finally, so it
			// does not stay in the public list after the test.
			int publicId = AddPublicContact("Help Desk", "help.desk@example.org");
			try
			{
				Browser b = new Browser(host.BaseUrl);
				string folder = OpenContactsFolder(b);
				b.Submit(null, "lnkNewContact");
				b.Submit(new Dictionary<string, string> { { "txtFirstName", "Pia" }, { "txtLastName", "Picked" }, { "txtEmailAddress", "pia@example.org" } }, "lnkSave");

				// Folder id -1 opens the public contacts, which show no New Contact, New Group or
				// edit links.
				b.Get("Contacts.aspx?cf=contacts/-1", "FolderList.aspx");
				Assert.Equal(ResourceText.GetString("PublicContactsText"), Browser.Text(b.Html, "lblContacts"));
				Assert.DoesNotContain("lnkNewContact", b.Html);
				Assert.DoesNotContain("lnkNewGroup", b.Html);
				Assert.Equal(new[] { "Help Desk", "E-mail: help.desk@example.org" }, Cell(b.Html, "Help Desk"));
				Assert.DoesNotContain("ContactAdd.aspx", b.Html);

				// The picker opens on the account's own folder, selected in the drop-down, with
				// only that folder's contacts.
				b.Get("ContactsAddCompose.aspx", "composemessage.aspx");
				Assert.Contains("<option selected=\"selected\" value=\"" + folder + "\">", b.Html);
				Assert.Contains("pia@example.org", Rows(b.Html)["Picked, Pia"]);
				Assert.False(Rows(b.Html).ContainsKey("Help Desk"));
				// Changing the drop-down to -1 posts back and lists exactly the public contacts,
				// here the single one added above.
				b.Submit(new Dictionary<string, string> { { "dropContactFolders", "-1" } }, "dropContactFolders");
				Assert.Equal(new Dictionary<string, string> { { "Help Desk", "help.desk@example.org" } }, Rows(b.Html));
			}
			finally
			{
				Sql("DELETE FROM contacts WHERE id = ?", publicId);
			}
		}

		/// <summary>Signs in, loads the folder tree (which makes the account's Contacts folder) and opens that folder from it; returns its id.</summary>
		private static string OpenContactsFolder(Browser b)
		{
			b.SignIn();
			// FoldersXML.aspx lists folders with ids like contacts/<n>; the digits are the folder
			// id used by the pages.
			string folder = Regex.Match(b.Get("FoldersXML.aspx", "FolderList.aspx"), @"id=""contacts/(\d+)""").Groups[1].Value;
			b.Get("Contacts.aspx?cf=contacts/" + folder, "FolderList.aspx");
			return folder;
		}

		/// <summary>The text lines of the Contacts table cell whose name is name.</summary>
		private static string[] Cell(string html, string name)
		{
			// The cell is found by its name, HTML-encoded as the page writes it, inside a link for
			// own contacts or <b> for public ones; the lazy match stops at the first </td>.
			Match cell = Regex.Match(html, @"<td class=""contactCell""[^>]*><div id=""contactNameLinkCell"">(?:<a [^>]*>|<b>)" + Regex.Escape(WebUtility.HtmlEncode(name)) + @"<.*?</td>");
			Assert.True(cell.Success, "no cell for " + name);
			// <br> and </div> become line breaks and all other tags are dropped.
			string text = Regex.Replace(cell.Value.Replace("<br>", "\n").Replace("</div>", "\n"), "<[^>]*>", "");
			// Entities are decoded, runs of whitespace or non-breaking spaces collapse to one
			// space, and empty lines are dropped, leaving one entry per visible line.
			return WebUtility.HtmlDecode(text).Split('\n').Select(l => Regex.Replace(l, @"[\s\u00a0]+", " ").Trim()).Where(l => l.Length > 0).ToArray();
		}

		/// <summary>The ContactsAddCompose grid: display name → address.</summary>
		private static Dictionary<string, string> Rows(string html)
		{
			// Each grid row holds a data-key, a number cell, then the name and the address;
			// ToDictionary throws if two rows share a display name.
			return Regex.Matches(html, @"<tr data-key=""\d+""><td[^>]*>\d+</td><td>(.*?)</td><td>(.*?)</td></tr>").Cast<Match>()
				.ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => WebUtility.HtmlDecode(m.Groups[2].Value));
		}

		/// <summary>Adds a public contact (folder 0, no owner) to the host's database; returns its id.</summary>
		private int AddPublicContact(string name, string address)
		{
			// Folder 0 with no owner makes a contact public. Its id is then read back as the
			// highest id with that address.
			Sql("INSERT INTO contacts (folder, owner, display_name, email) VALUES (0, NULL, ?, ?)", name, address);
			return int.Parse(Sql("SELECT MAX(id) FROM contacts WHERE email = ?", address).ToString());
		}

		private object Sql(string sql, params object[] values)
		{
			// Opens a new SQLite connection through ODBC for each call and closes it afterwards.
			using (OdbcConnection conn = new OdbcConnection("Driver=SQLite3;Database=" + Path.Combine(host.DataFolder, "contacts.db")))
			using (OdbcCommand cmd = new OdbcCommand(sql, conn))
			{
				conn.Open();
				// Values bind by position to the '?' marks, in order.
				foreach (object value in values)
				{
					cmd.Parameters.AddWithValue("?", value);
				}
				// ExecuteScalar gives the first column of the first row, or null when a statement
				// returns no rows, as INSERT and DELETE do.
				return cmd.ExecuteScalar();
			}
		}
	}
}
