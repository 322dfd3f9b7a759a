// Compose, send, drafts, reply and forward, the sent page and the spell checker, through the started host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Priveren.Web.Resources;
using Priveren.Web.Tests.Pages;
using Xunit;

namespace Priveren.Web.Tests.Compose
{
	[Collection(HostCollection.Name)]
	public class ComposePageTests
	{
		private readonly HostFixture host;

		public ComposePageTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void ComposeFromHomeSendsPlainTextWithAttachmentToInboxAndSent()
		{
			Browser b = SignedIn();
			// The home page must link to compose with prior=home, and the compose page carries
			// that value back in hdnHome.
			Assert.Contains("composemessage.aspx?prior=home", b.Get("Home.aspx"));
			b.Get("composemessage.aspx?prior=home");
			Assert.Equal("home", Browser.Field(b.Html, "hdnHome"));
			string subject = Unique("Sent");
			// Attaching is a separate postback on lbAddFile; afterwards the file's name appears in
			// hdnAttachLabel.
			b.Upload(new Dictionary<string, string> { { "lbAddFile", "Attach" } }, "htmlInputFile", "note.txt", Encoding.ASCII.GetBytes("attached text"));
			Assert.Contains("note.txt", Browser.Field(b.Html, "hdnAttachLabel"));
			// With chkPlainText on, the body is taken from txtPlainText, as the later check for
			// "Plain body" in the delivered message shows.
			b.Submit(new Dictionary<string, string>
			{
				{ "txtTo", "demo@example.com" }, { "txtSubject", subject }, { "chkPlainText", "on" }, { "txtPlainText", "Plain body" }
			}, "lnkSend");

			// A successful send answers with a script that replaces the window location with
			// SuccessMsg.aspx; the captured group is that relative URL, which is loaded at the end
			// to check the sent-message text.
			Match success = Regex.Match(b.Html, @"location\.replace\('(SuccessMsg\.aspx\?closewindow=\w+)'\)");
			Assert.True(success.Success, b.Html);
			// The message is addressed to the signed-in account itself, so it arrives in that
			// account's Main folder. Delivery does not happen within the request, hence the wait.
			// The attachment is checked in its Base64 form, as it is written in the message file.
			string inbox = WaitForMessage("Main", subject);
			Assert.Contains("filename=note.txt", inbox);
			Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("attached text")), inbox);
			Assert.Contains("Plain body", inbox);
			Assert.NotNull(FindMessage("Sent", subject));
			b.Get(success.Groups[1].Value);
			Assert.Equal(ResourceText.GetString("lblSentMessage"), Browser.Text(b.Html, "lblSentMessage"));
		}

		[Fact]
		public void InvalidAddressGetsTheAlertAndSendsNothing()
		{
			Browser b = SignedIn();
			b.Get("composemessage.aspx?prior=home");
			string subject = Unique("Invalid");
			// An address without '@' fails validation before anything is sent.
			b.Submit(new Dictionary<string, string> { { "txtTo", "demo.example.com" }, { "txtSubject", subject }, { "txtMessage", "x" } }, "lnkSend");
			// The alert text is the invalidAddressSpec resource with <token> replaced by the
			// rejected address.
			Assert.Contains("alert('" + ResourceText.GetString("invalidAddressSpec").Replace("<token>", "demo.example.com") + "')", b.Html);
			Assert.DoesNotContain("SuccessMsg.aspx", b.Html);
			Assert.Null(FindMessage("Main", subject));
			Assert.Null(FindMessage("Sent", subject));
		}

		[Fact]
		public void SaveDraftStoresItAndActionDraftReopensIt()
		{
			Browser b = SignedIn();
			b.Get("composemessage.aspx?prior=home");
			string subject = Unique("Draft");
			b.Submit(new Dictionary<string, string>
			{
				{ "txtTo", "Ann Other <ann@elsewhere.test>" }, { "txtCC", "demo@example.com" }, { "txtSubject", subject }, { "txtMessage", "<b>draft</b> body" }
			}, "lnkSaveDraft");
			// Drafts are found the same way as sent mail, by the unique subject in the file's
			// text.
			string file = FindMessage("Drafts", subject);
			Assert.NotNull(file);
			// Message file names are a numeric uid, '_', then more characters; for a saved draft
			// that second part must contain 'D'.
			Assert.Contains("D", Path.GetFileNameWithoutExtension(file).Split('_')[1]);

			// Reopening the draft by its sequence number fills the form again; the To display name
			// comes back wrapped in double quotes.
			b.Get("composemessage.aspx?Action=draft&Folder=Drafts&Seqnum=" + Seqnum("Drafts", file));
			Assert.Equal("\"Ann Other\" <ann@elsewhere.test>", Browser.Field(b.Html, "txtTo"));
			Assert.Equal("demo@example.com", Browser.Field(b.Html, "txtCC"));
			Assert.Equal(subject, Browser.Field(b.Html, "txtSubject"));
			Assert.Contains("<b>draft</b> body", Browser.Text(b.Html, "txtMessage"));

			// Saving it again fails on a subject its charset cannot carry: the stored draft stays.
			b.Submit(new Dictionary<string, string> { { "txtSubject", "\u03a9 " + subject }, { "drpMessageCharset", "ISO-8859-15" } }, "lnkSaveDraft");
			// Omega has no code in ISO-8859-15, so the page shows the emailInvalidCharsetDraft
			// message.
			Assert.Contains(ResourceText.GetString("emailInvalidCharsetDraft"), b.Html);
			Assert.True(File.Exists(file));
		}

		[Fact]
		public void CancelInANewWindowClosesItAndTheFormStaysUsable()
		{
			Browser b = SignedIn();
			b.Get("composemessage.aspx?CloseWindow=true");
			// CloseWindow=true makes Cancel a link that calls window.close() in the browser; its
			// postback must still leave a working form, as the upload after it shows.
			Assert.Matches("<a [^>]*id=\"lnkCancel\"[^>]*window\\.close\\(\\)", b.Html);
			b.Submit(null, "lnkCancel");
			b.Upload(new Dictionary<string, string> { { "lbAddFile", "Attach" } }, "htmlInputFile", "after.txt", Encoding.ASCII.GetBytes("1"));
			Assert.Contains("after.txt", Browser.Field(b.Html, "hdnAttachLabel"));
		}

		[Fact]
		public void ReplyToPlainTextKeepsItsLinesAndSendsToTheQuotedSender()
		{
			// The original is sent straight to the host's SMTP port with a sender display name, so
			// the reply's To can be checked for the quoted name, and its body has a "<b>" that
			// must stay plain text.
			string subject = Unique("Original");
			using (SmtpClient smtp = new SmtpClient("127.0.0.1", host.SmtpPort))
			{
				smtp.Send(new MailMessage(new MailAddress("demo@example.com", "Alice Able"), new MailAddress("demo@example.com"))
				{
					Subject = subject, Body = "line one\r\nline two <b>\r\nline three"
				});
			}
			// Passing true returns the file path, which Seqnum turns into the message's position
			// in the folder.
			string seqnum = Seqnum("Main", WaitForMessage("Main", subject, true));
			Browser b = SignedIn();

			// The page's INBOX folder is the Main directory on disk.
			b.Get("composemessage.aspx?Action=reply&Folder=INBOX&Seqnum=" + seqnum);
			string to = Browser.Field(b.Html, "hdnTo");
			Assert.Equal("\"Alice Able\" <demo@example.com>", to);
			string reply = ResourceText.GetString("SubjectPrefixReply") + " " + subject;
			Assert.Equal(reply, Browser.Field(b.Html, "hdnSubject"));
			Assert.Equal("true", Browser.Field(b.Html, "hdnAnswered"));
			// Line breaks in the textarea text can come back as CRLF, CR or LF; all three are
			// turned into CRLF before comparing and resending.
			string plain = Regex.Replace(Browser.Text(b.Html, "txtPlainText"), "\r\n?|\n", "\r\n");
			Assert.Contains("line one\r\nline two <b>\r\nline three", plain);
			b.Submit(new Dictionary<string, string> { { "txtTo", to }, { "txtSubject", reply }, { "chkPlainText", "on" }, { "txtPlainText", plain } }, "lnkSend");
			// Sent back to the same account, the reply must keep the markup as literal text.
			Assert.Contains("line two <b>", WaitForMessage("Main", reply));

			// Forwarding the same message leaves To empty and uses the forward prefix in place of
			// the reply prefix.
			b.Get("composemessage.aspx?Action=forward&Folder=INBOX&Seqnum=" + seqnum);
			Assert.Equal("", Browser.Field(b.Html, "hdnTo"));
			Assert.Equal(ResourceText.GetString("SubjectPrefixForward") + " " + subject, Browser.Field(b.Html, "hdnSubject"));
		}

		[Fact]
		public void RemovingAnAddedAttachmentTakesItOffTheList()
		{
			Browser b = SignedIn();
			b.Get("composemessage.aspx?prior=home");
			b.Upload(new Dictionary<string, string> { { "lbAddFile", "Attach" } }, "htmlInputFile", "first.txt", Encoding.ASCII.GetBytes("1"));
			b.Upload(new Dictionary<string, string> { { "lbAddFile", "Attach" } }, "htmlInputFile", "second.txt", Encoding.ASCII.GetBytes("2"));
			// The event argument "0" picks the first entry of the list, the first file added; only
			// that one is removed.
			b.Submit(null, "lbRemoveFile", "0");
			string list = Browser.Field(b.Html, "hdnAttachLabel");
			Assert.DoesNotContain("first.txt", list);
			Assert.Contains("second.txt", list);
		}

		[Fact]
		public void ReplyToMissingMessageEndsOnErrorPage()
		{
			Browser b = SignedIn();
			// No message has sequence number 99999, so the page redirects to error.aspx, whose
			// lblError names ComposeMessageCE.Reply.
			b.Get("composemessage.aspx?Action=reply&Folder=INBOX&Seqnum=99999");
			Assert.EndsWith("/error.aspx", b.Url.AbsolutePath);
			Assert.Contains("ComposeMessageCE.Reply", Browser.Text(b.Html, "lblError"));
		}

		[Fact]
		public void SpellCheckerStopsOnMisspelledWordAndReplaceFixesIt()
		{
			// The spell checker works without signing in.
			Browser b = new Browser(host.BaseUrl);
			b.Get("SpellCheck.aspx");
			Assert.Equal("load", Browser.Field(b.Html, "SpellMode"));
			// SpellMode moves from load to start, which checks CurrentText from WordIndex 0; the
			// page then stops on the first unknown word with SpellMode suggest and offers
			// suggestions as options.
			b.Submit(new Dictionary<string, string> { { "CurrentText", "This sentence is mispelled." }, { "SpellMode", "start" }, { "WordIndex", "0" } });
			Assert.Equal("mispelled", Browser.Text(b.Html, "CurrentWord"));
			Assert.Contains("<option value=\"misspelled\">", b.Html);
			Assert.Equal("suggest", Browser.Field(b.Html, "SpellMode"));

			// Replace puts the chosen word in place; no other word in the text is misspelled, so
			// SpellMode becomes end.
			b.Submit(new Dictionary<string, string> { { "ReplacementWord", "misspelled" }, { "ReplaceButton", "Replace" } });
			Assert.Equal("This sentence is misspelled.", Browser.Field(b.Html, "CurrentText"));
			Assert.Equal("end", Browser.Field(b.Html, "SpellMode"));
		}

		/// <summary>Signed in, with the folder pane loaded as the frameset loads it (it opens the mail source the compose page uses).</summary>
		private Browser SignedIn()
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn();
			b.Get("FolderList.aspx");
			return b;
		}

		private static string Unique(string what)
		{
			// Eight hex digits of a new Guid keep subjects apart between tests and between runs.
			return what + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		private string Folder(string name)
		{
			// The demo account's folders are directories under MailRoot/example.com/demo, holding
			// one .eml file per message.
			return Path.Combine(host.MailRoot, "example.com", "demo", name);
		}

		/// <summary>The file of the message in the account's folder whose text holds marker, or null.</summary>
		private string FindMessage(string folder, string marker)
		{
			// Reads each .eml file of the folder in full and returns the first, in the order
			// GetFiles gives, whose text contains marker.
			return Directory.GetFiles(Folder(folder), "*.eml").FirstOrDefault(f => File.ReadAllText(f).Contains(marker));
		}

		/// <summary>The message's text (or file name), once the SMTP stand-in has delivered it.</summary>
		private string WaitForMessage(string folder, string marker, bool fileName = false)
		{
			// Polls up to 50 times at 200 ms, about 10 seconds, then throws so the failure names
			// the folder and marker.
			for (int i = 0; i < 50; i++)
			{
				string file = FindMessage(folder, marker);
				if (file != null)
				{
					return fileName ? file : File.ReadAllText(file);
				}
				Thread.Sleep(200);
			}
			throw new InvalidOperationException("no message " + marker + " in " + folder);
		}

		/// <summary>The sequence number of a message file: its position (from 1) in uid order.</summary>
		private string Seqnum(string folder, string file)
		{
			// File names start with a numeric uid before the first '_'. Sorting parses it as a
			// number, so 3_x, 7_z and 10_y sort as 3, 7, 10 and 10_y gets sequence number 3.
			List<string> uids = Directory.GetFiles(Folder(folder), "*.eml")
				.OrderBy(f => int.Parse(Path.GetFileName(f).Split('_')[0])).ToList();
			// A file not in the folder gives IndexOf -1, so "0".
			return (uids.IndexOf(file) + 1).ToString();
		}
	}
}
