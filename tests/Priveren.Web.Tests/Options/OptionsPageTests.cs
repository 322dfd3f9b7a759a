// The options page, the auto-responder switch, the calendar and admin links, through the started host.
// Each test puts the demo account's user.xml and infomgr.xml back as they were (the data folder is shared).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml;
using Priveren.Web.Resources;
using Priveren.Web.Tests.Pages;
using Xunit;

namespace Priveren.Web.Tests.Options
{
	/// <summary>
	/// The collection attribute shares the one started host with the other page test classes, and
	/// xUnit runs tests of one collection one after another, so a file put back here cannot clash
	/// with a test still running elsewhere.
	/// </summary>
	[Collection(HostCollection.Name)]
	public class OptionsPageTests : IDisposable
	{
		private readonly HostFixture host;
		/// <summary>
		/// Maps each account file's full path to its bytes as found, or to null when it did not
		/// exist, so Dispose can tell a file to restore from one to delete.
		/// </summary>
		private readonly Dictionary<string, byte[]> saved = new Dictionary<string, byte[]>();

		/// <summary>
		/// xUnit builds a new instance for every test, so this snapshot is taken before each test
		/// and Dispose puts it back after each.
		/// </summary>
		public OptionsPageTests(HostFixture host)
		{
			this.host = host;
			foreach (string name in new[] { "user.xml", "infomgr.xml" })
			{
				string file = AccountFile(name);
				saved[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
			}
		}

		public void Dispose()
		{
			foreach (KeyValuePair<string, byte[]> file in saved)
			{
				if (file.Value == null)
				{
					File.Delete(file.Key);
				}
				else
				{
					// Writing the saved bytes back restores the exact content, encoding included,
					// whatever the test wrote in between.
					File.WriteAllBytes(file.Key, file.Value);
				}
			}
		}

		[Fact]
		public void SaveChangesTheOptionsAndANewSignInShowsThem()
		{
			// Checks the defaults first so that each later assertion shows a value that the save
			// changed.
			Browser b = SignedIn();
			string page = b.Get("useroptions.aspx");
			Assert.Equal("demo@example.com", Browser.Field(page, "txtEmailAddr"));
			Assert.Equal("0", Selected(page, "drpComposeIn"));
			Assert.True(Checked(page, "ckShowMessagePreview"));
			Assert.Matches("<textarea name=\"txtAutoResponderMessage\"[^>]*disabled", page);

			// The null for ckShowMessagePreview drops the field from the post, as an unticked box
			// is sent; "lnkSave" as event target posts as that LinkButton does.
			b.Submit(new Dictionary<string, string>
			{
				{ "txtFullName", "Ann Example" }, { "txtForwardAddress", "ann@elsewhere.test" },
				{ "ckShowMessagePreview", null }, { "drpComposeIn", "1" }, { "drpMessageStyle", "1" },
				{ "drpMessageCharset", "ISO-8859-15" }, { "DeleteOptions", "rdoPurgeMessage" },
				{ "txtSignature", "Ann\r\nExample" }, { "ckVacationMessageEnable", "on" }, { "txtVacationMessage", "Away" },
			}, "lnkSave");
			// A good save answers with script that sends the parent frame to default.aspx, not
			// with an HTTP redirect, so Browser stays on the reply and the test looks for the
			// script.
			Assert.Contains("parent.location.replace('default.aspx')", b.Html);

			// A fresh Browser means a new session, so the values shown must come from what the
			// save stored.
			page = SignedIn().Get("useroptions.aspx");
			Assert.Equal("Ann Example", Browser.Field(page, "txtFullName"));
			Assert.Equal("ann@elsewhere.test", Browser.Field(page, "txtForwardAddress"));
			Assert.False(Checked(page, "ckShowMessagePreview"));
			Assert.Equal("1", Selected(page, "drpComposeIn"));
			Assert.Equal("1", Selected(page, "drpMessageStyle"));
			Assert.Equal("ISO-8859-15", Selected(page, "drpMessageCharset"));
			Assert.True(Checked(page, "rdoPurgeMessage"));
			// TextArea decodes the content, so the CRLF in the signature is compared exactly as it
			// was posted.
			Assert.Equal("Ann\r\nExample", TextArea(page, "txtSignature"));
			Assert.True(Checked(page, "ckVacationMessageEnable"));
			Assert.Equal("Away", TextArea(page, "txtVacationMessage"));
		}

		[Fact]
		public void BadNewPasswordIsRefusedAndGoodOneSignsIn()
		{
			Browser b = SignedIn();
			b.Get("useroptions.aspx");
			// "abcd" against "abce" fails the match check; "ab" is refused for its length, two
			// characters.
			Assert.Equal(ResourceText.GetString("PwdMustMatch"), ChangePassword(b, "abcd", "abce"));
			Assert.Equal(ResourceText.GetString("PwdThreeChars"), ChangePassword(b, "ab", "ab"));
			// An empty new password with a filled retype shows its message in RetypePwdCustVal,
			// not in PasswordCustVal.
			Assert.Equal(ResourceText.GetString("PwdFillOutBoth"), Browser.Text(Save(b, "", "abcd"), "RetypePwdCustVal"));
			// After the three refusals the old password still signs in.
			Assert.EndsWith("/default.aspx", SignedIn("demo").Url.AbsolutePath);

			// The padded password is accepted, and a sign-in with the unpadded "n3wpass" then
			// works.
			Save(b, " n3wpass ", " n3wpass ");
			Assert.EndsWith("/default.aspx", SignedIn("n3wpass").Url.AbsolutePath);
			// The old password now ends back on Login.aspx; Dispose restores user.xml so later
			// tests can sign in with demo again.
			Assert.EndsWith("/Login.aspx", SignedIn("demo").Url.AbsolutePath);
		}

		[Fact]
		public void SwitchingTheResponderFolderSavesTheOldOneAndReturnsTheNewOne()
		{
			Browser b = SignedIn();
			b.Get("useroptions.aspx");
			// Posts the responder settings for the old folder and gets back those stored for the
			// new one; INBOX has none yet. The message holds & and < to show they come back
			// through the XML reply unchanged.
			XmlElement inbox = Switch(b, "Sent", "INBOX", "true", "boss@example.com", "Away & back <Monday>");
			Assert.Equal("False", inbox["Checked"].InnerText);
			Assert.Equal("", inbox["Message"].InnerText);

			// Going back to Sent returns exactly what the first call stored for it as the old
			// folder.
			XmlElement sent = Switch(b, "MAIN", "Sent", "false", "", "");
			Assert.Equal("True", sent["Checked"].InnerText);
			Assert.Equal("boss@example.com", sent["ForwardTo"].InnerText);
			Assert.Equal("Away & back <Monday>", sent["Message"].InnerText);

			// A made-up sectoken replaces the session's (Ajax keeps one given in the fields), and
			// the reply is empty.
			Assert.Equal("", b.Ajax("UserOptionsAction.aspx", "useroptions.aspx", new Dictionary<string, string>
			{
				{ "sectoken", Guid.NewGuid().ToString() }, { "OldFolder", "Sent" }, { "NewFolder", "INBOX" },
				{ "ForwardTo", "" }, { "Message", "" }, { "Checked", "false" },
			}));
			// Sent still reads Checked True, so the refused request with Checked false stored
			// nothing.
			Assert.Equal("True", Switch(b, "INBOX", "Sent", "false", "", "")["Checked"].InnerText);
		}

		[Fact]
		public void CalendarNavSetsTheCookiesAndRedirectsToTheCalendarServer()
		{
			Browser b = SignedIn();
			// A separate client shares b's cookies but does not follow redirects, so the 302
			// itself can be checked; Browser.Get would follow it.
			using (HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = b.Cookies, AllowAutoRedirect = false }))
			using (HttpResponseMessage response = client.GetAsync(new Uri(host.BaseUrl, "CalendarNav.aspx")).Result)
			{
				XmlDocument config = new XmlDocument();
				// The expected port is read from src/Web.config's CalendarPort, so the test
				// follows whatever the configuration sets.
				config.Load(Path.Combine(host.RepoRoot, "src", "Web.config"));
				string port = ((XmlElement)config.SelectSingleNode("//appSettings/add[@key='CalendarPort']")).GetAttribute("value");
				Uri location = response.Headers.Location;
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("http", location.Scheme);
				Assert.Equal(host.BaseUrl.Host, location.Host);
				Assert.Equal(port, location.Port.ToString());
				Assert.Equal("/login.html?autosubmit=true", location.PathAndQuery);
			}
			// Cookies the redirect set are in the shared container and can be read for the site's
			// address.
			CookieCollection cookies = b.Cookies.GetCookies(host.BaseUrl);
			Assert.Equal("demo", cookies["myICalUserName"].Value);
			Assert.Equal("demo", cookies["myICalPassword"].Value);
		}

		[Fact]
		public void AdminNavWritesTheSignInFormOnceTheFoldersAreLoaded()
		{
			Browser b = SignedIn();
			// Before useroptions.aspx has been loaded in this session, AdminNav.aspx ends on
			// /IAdmin/login.asp.
			b.Get("AdminNav.aspx");
			Assert.Equal("/IAdmin/login.asp", b.Url.AbsolutePath);

			// An absolute address is needed: b.Url is now under /IAdmin/, and a relative path
			// would resolve there.
			b.Get(new Uri(host.BaseUrl, "useroptions.aspx").ToString());
			string html = b.Get("AdminNav.aspx");
			Assert.Contains("<form method=\"post\" name=\"forumLogin\" action=\"http://" + host.BaseUrl.Authority + "/IAdmin/login.asp\">", html);
			Assert.Equal("demo", Browser.Field(html, "sUsername"));
			Assert.Equal("demo", Browser.Field(html, "sPassword"));

			// A password with a quote, angle brackets and an ampersand is written into user.xml
			// encoded, to check that the form field gives it back raw. The Replace only works
			// while user.xml holds the literal "<Password>demo</Password>".
			string password = "a\"b<c>&d";
			File.WriteAllText(AccountFile("user.xml"), File.ReadAllText(AccountFile("user.xml"))
				.Replace("<Password>demo</Password>", "<Password>" + WebUtility.HtmlEncode(password) + "</Password>"));
			b = SignedIn(password);
			b.Get("useroptions.aspx");
			Assert.Equal(password, Browser.Field(b.Get("AdminNav.aspx"), "sPassword"));
		}

		private Browser SignedIn(string password = "demo")
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn("demo", password);
			return b;
		}

		/// <summary>
		/// Reloads the options page before posting because Submit posts the last page's form, and
		/// after a save the last page is the reply. Only the password fields are set; the rest go
		/// as rendered.
		/// </summary>
		private static string Save(Browser b, string password, string retype)
		{
			b.Get("useroptions.aspx");
			return b.Submit(new Dictionary<string, string> { { "txtNewPwd", password }, { "txtPwdRetype", retype } }, "lnkSave");
		}

		private static string ChangePassword(Browser b, string password, string retype)
		{
			return Browser.Text(Save(b, password, retype), "PasswordCustVal");
		}

		private static XmlElement Switch(Browser b, string oldFolder, string newFolder, string on, string forwardTo, string message)
		{
			XmlDocument reply = new XmlDocument();
			reply.LoadXml(b.Ajax("UserOptionsAction.aspx", "useroptions.aspx", new Dictionary<string, string>
			{
				{ "OldFolder", oldFolder }, { "NewFolder", newFolder }, { "Checked", on },
				{ "ForwardTo", forwardTo }, { "Message", message }, { "CallBack", "1" },
			}));
			return reply.DocumentElement["result"];
		}

		private string AccountFile(string name)
		{
			return Path.Combine(host.MailRoot, "example.com", "demo", name);
		}

		/// <summary>
		/// Takes the select block up to its first closing tag, then the first option carrying
		/// selected="selected" before its value; this depends on that attribute order and gives ""
		/// when no option matches.
		/// </summary>
		private static string Selected(string html, string name)
		{
			Match select = Regex.Match(html, "<select name=\"" + name + "\"[\\s\\S]*?</select>");
			return Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
		}

		/// <summary>
		/// Matches only when id is the input's first attribute and checked="checked" follows it in
		/// the same tag.
		/// </summary>
		private static bool Checked(string html, string id)
		{
			return Regex.IsMatch(html, "<input id=\"" + id + "\"[^>]*checked=\"checked\"");
		}

		/// <summary>
		/// Returns the decoded text between the tags, or "" when there is no such textarea.
		/// </summary>
		private static string TextArea(string html, string name)
		{
			return WebUtility.HtmlDecode(Regex.Match(html, "<textarea name=\"" + name + "\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value);
		}
	}
}
