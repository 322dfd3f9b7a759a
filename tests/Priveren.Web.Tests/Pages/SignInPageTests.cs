// Sign-in, the frameset, Home, sign-out and the small pages, through the started host.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Priveren.Web.Resources;
using Xunit;

namespace Priveren.Web.Tests.Pages
{
	/// <summary>
	/// Runs against the same started host as the other page test classes.
	/// </summary>
	[Collection(HostCollection.Name)]
	public class SignInPageTests
	{
		private readonly HostFixture host;

		public SignInPageTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void SignInLandsOnFramesetAndHomeListsFoldersWithSizesAndCounts()
		{
			using (SmtpClient smtp = new SmtpClient("127.0.0.1", host.SmtpPort))
			{
				smtp.Send("someone@elsewhere.test", "demo@example.com", "Hello", "A message for the inbox.");
			}
			Browser b = new Browser(host.BaseUrl);
			string frameset = b.SignIn();
			Assert.EndsWith("/default.aspx", b.Url.AbsolutePath);
			Assert.Contains("name=\"folderlist\" src=\"FolderList.aspx\"", frameset);
			Assert.Contains("name=\"rightframe\" src=\"Home.aspx\"", frameset);
			Assert.Contains("demo", Browser.Text(b.Get("ToolBarFrame.aspx"), "toolbar_lblUserInfo"));

			string home = b.Get("Home.aspx");
			string[] inbox = Row(home, ResourceText.GetSpecialFolderName("Inbox"));
			// The expected counts come from the .eml files in Main. A file counts as unread when
			// the second "_"-separated part of its name has no "S": "a_RS.eml" gives "RS", which
			// is not counted.
			string[] files = Directory.GetFiles(Path.Combine(host.MailRoot, "example.com", "demo", "Main"), "*.eml");
			// The size cell must be a number without a leading zero, followed by a unit.
			Assert.Matches(@"^[1-9][\d.,]* \S+", inbox[1]);
			Assert.Equal(files.Count(f => !Path.GetFileNameWithoutExtension(f).Split('_')[1].Contains("S")).ToString(), inbox[2]);
			Assert.Equal(files.Length.ToString(), inbox[3]);
			Assert.Equal("0", Row(home, ResourceText.GetSpecialFolderName("Drafts"))[3]);
		}

		[Fact]
		public void WrongPasswordShowsInvalidLoginAndGivesNoSession()
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn("demo", "wrong");
			Assert.Equal(ResourceText.GetString("InvalidLoginData"), Browser.Text(b.Html, "lblStatus"));
			// Home still shows the sign-in field, so the failed attempt left no session.
			Assert.NotNull(Browser.Field(b.Get("Home.aspx"), "txtUsername"));
		}

		[Fact]
		public void RepeatedWrongPasswordsLockTheAccountForEverySession()
		{
			// A new account name on each run keeps its failure count apart from the demo account
			// and from earlier runs.
			string name = "lock" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
			string account = Path.Combine(host.MailRoot, "example.com", name);
			Directory.CreateDirectory(Path.Combine(account, "Main"));
			File.WriteAllText(Path.Combine(account, "user.xml"), "<user><Password>pw</Password></user>");
			for (int i = 1; i <= 3; i++)
			{
				Browser wrong = new Browser(host.BaseUrl);
				// Every attempt uses a new Browser, so a new session, and an upper-case name. The
				// lock message appears only on the third, so failures are counted per account,
				// with the name's case ignored.
				wrong.SignIn(name.ToUpper(), "wrong");
				Assert.Equal(i == 3, wrong.Html.Contains("id=\"lblMaxAttemptsReached\""));
			}
			Browser b = new Browser(host.BaseUrl);
			// Even the right password is refused once the account is locked.
			b.SignIn(name, "pw");
			Assert.EndsWith("/Login.aspx", b.Url.AbsolutePath);
			Assert.Contains("locked out", Browser.Text(b.Html, "lblMaxAttemptsReached"));
		}

		[Fact]
		public void SignOutEndsTheSession()
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn();
			b.Get("ToolBarFrame.aspx");
			// Signs out the way the toolbar's LinkButton posts, through __EVENTTARGET.
			b.Submit(null, "toolbar$lnkLogOut");
			Assert.EndsWith("/Logout.aspx", b.Url.AbsolutePath);
			Assert.NotNull(Browser.Field(b.Get("Home.aspx"), "txtUsername"));
			b.Get("default.aspx");
			Assert.EndsWith("/Login.aspx", b.Url.AbsolutePath);
		}

		[Fact]
		public void IntTextReturnsTheStringForAKey()
		{
			Browser b = new Browser(host.BaseUrl);
			Assert.Equal(ResourceText.GetString("lnkHelp"), b.Get("IntText.aspx?key=lnkHelp"));
		}

		[Fact]
		public void MissingPageShowsFileNotFound()
		{
			Browser b = new Browser(host.BaseUrl);
			b.Get("NoSuchPage.aspx");
			Assert.EndsWith("/FileNotFound.aspx", b.Url.AbsolutePath);
			Assert.Equal(ResourceText.GetString("lblPageNotFound"), Browser.Text(b.Html, "lblPageNotFound"));
		}

		[Fact]
		public void UnhandledErrorEndsOnErrorPageWithItsMessage()
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn();
			// cf=none makes the page fail; the error page shows the exception's message, which
			// begins "Input string".
			b.Get("Contacts.aspx?cf=none");
			Assert.EndsWith("/error.aspx", b.Url.AbsolutePath);
			Assert.Equal(ResourceText.GetString("lblErrorPageMsg"), Browser.Text(b.Html, "lblErrorPageMsg"));
			Assert.Contains("Input string", Browser.Text(b.Html, "lblError"));
		}

		[Fact]
		public void SearchExampleTurnsFieldsIntoCriteria()
		{
			Browser b = new Browser(host.BaseUrl);
			b.Get("SearchExample.aspx");
			// The button's rendered value is read and posted back, as a click sends it.
			string button = Browser.Field(b.Html, "search$btnSearch");
			b.Submit(new Dictionary<string, string> { { "search$txtFrom", "ann" }, { "search$txtSubject", "a \"b\"" }, { "search$btnSearch", button } });
			// Each filled field becomes a keyword with its text quoted; quotes inside the text get
			// a backslash.
			Assert.Equal("FROM \"ann\" SUBJECT \"a \\\"b\\\"\"", Browser.Text(b.Html, "lblCriteria").Trim());
			b.Submit(new Dictionary<string, string> { { "search$txtFrom", "" }, { "search$txtSubject", "" }, { "search$btnSearch", button } });
			// With every field empty, the criteria are just ALL.
			Assert.Equal("ALL", Browser.Text(b.Html, "lblCriteria"));
		}

		/// <summary>The cells of the Home grid's row for a folder.</summary>
		private static string[] Row(string html, string folder)
		{
			// A row's data-key is the HTML-encoded localized folder name, escaped here for the
			// regex; "." does not match a newline, so the row must sit on one line.
			Match row = Regex.Match(html, "<tr data-key=\"" + Regex.Escape(WebUtility.HtmlEncode(folder)) + "\">(.*?)</tr>");
			Assert.True(row.Success, "no row for " + folder);
			// Cells are decoded, non-breaking spaces turned into plain spaces and the result
			// trimmed, so the values compare as plain text.
			return Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>").Cast<Match>()
				.Select(m => WebUtility.HtmlDecode(m.Groups[1].Value).Replace('\u00a0', ' ').Trim()).ToArray();
		}
	}
}
