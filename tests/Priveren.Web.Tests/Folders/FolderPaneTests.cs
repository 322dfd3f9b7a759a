// The folder pane's AJAX actions (FolderAction, MsgListAction), FoldersXML, the message list
// frameset (msglistwpreview.aspx) and DownLoad, through the started host. Each test signs in to an
// account of its own, laid into the host's mail root, so that no test sees another's folders or mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using Priveren.Web.Resources;
using Priveren.Web.Tests.Pages;
using Xunit;

namespace Priveren.Web.Tests.Folders
{
	[Collection(HostCollection.Name)]
	public class FolderPaneTests
	{
		private readonly HostFixture host;
		private string name;
		private string account;

		public FolderPaneTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void AddedFolderIsInTheTreeAndDuplicateOrDotDotNamesAreRefused()
		{
			Browser b = SignInNewAccount();
			string reply = Folder(b, "addnew", "email/", "Projects");
			Assert.Equal("success", Tag(reply, "result"));
			string tree = b.Get("FoldersXML.aspx");
			Assert.Contains("id=\"email/Projects\"", tree);

			Assert.Equal(ResourceText.GetString("DuplicateFolderName"), Tag(Folder(b, "addnew", "email/", "Projects"), "result"));
			Assert.Equal("Error: Invalid Folder", Tag(Folder(b, "addnew", "email/INBOX", "../escaped"), "result"));
			Assert.False(Directory.Exists(Path.Combine(account, "escaped")));

			reply = Folder(b, "addnew", "email/INBOX", "Bücher");
			Assert.Equal("B&APw-cher", Tag(reply, "newid"));
			Assert.True(Directory.Exists(Path.Combine(account, "Main", "B&APw-cher")));
			Assert.Contains("id=\"email/INBOX/B&amp;APw-cher\" text=\"Bücher\"", b.Get("FoldersXML.aspx"));

			// An "&" that opens no encoded run is kept as it is, and the tree still loads.
			Assert.Equal("success", Tag(Folder(b, "addnew", "email/", "R&D"), "result"));
			tree = b.Get("FoldersXML.aspx");
			Assert.Contains("id=\"email/R&amp;D\" text=\"R&amp;amp;D\"", tree);
			Assert.Contains("id=\"email/Projects\"", tree);
		}

		[Fact]
		public void RenameMovesTheFolderWithItsChildrenAndDeleteRemovesIt()
		{
			Browser b = SignInNewAccount();
			Folder(b, "addnew", "email/", "Projects");
			Folder(b, "addnew", "email/Projects", "Kids");

			Assert.Equal(ResourceText.GetString("DuplicateFolderName"), Tag(Folder(b, "rename", "email/Projects", "Sent"), "result"));
			string reply = Folder(b, "rename", "email/Projects", "Archive");
			Assert.Equal("Archive", Tag(reply, "newid"));
			string tree = b.Get("FoldersXML.aspx");
			Assert.Contains("id=\"email/Archive/Kids\"", tree);
			Assert.DoesNotContain("Projects", tree);

			Assert.Equal("success", Tag(Folder(b, "delete", "email/Archive"), "result"));
			Assert.DoesNotContain("email/Archive", b.Get("FoldersXML.aspx"));
			Assert.False(Directory.Exists(Path.Combine(account, "Archive")));
		}

		[Fact]
		public void WrongSectokenOrRefererChangesNothing()
		{
			Browser b = SignInNewAccount();
			Put("Main", 1, "S");
			Assert.Equal("", b.Ajax("FolderAction.aspx", "folderlist.aspx", Fields("action", "addnew", "folder", "email/", "newname", "X", "sectoken", Guid.NewGuid().ToString())));
			Assert.Equal("", b.Ajax("FolderAction.aspx", "Home.aspx", Fields("action", "addnew", "folder", "email/", "newname", "X")));
			Assert.Equal("", b.Ajax("MsgListAction.aspx", "msglist.aspx", Fields("action", "deleteselected", "folder", "INBOX", "ID", "1,", "sectoken", "wrong")));
			Assert.False(Directory.Exists(Path.Combine(account, "X")));
			Assert.Equal(1, Count("Main"));
		}

		[Fact]
		public void CheckNewMailCountsMailArrivingThroughSmtp()
		{
			Browser b = SignInNewAccount();
			Assert.Equal("0", Tag(Folder(b, "checknewmail", "email/INBOX"), "count"));
			// Long unread (relatime then leaves the access time alone), so only a delivery makes it new.
			Directory.SetLastWriteTime(account, DateTime.Now.AddHours(-2));
			Directory.SetLastAccessTime(account, DateTime.Now.AddHours(-1));
			Assert.Equal("nothing has changed", Tag(Messages(b, "newmessagesavailable", "", ""), "result"));
			using (SmtpClient smtp = new SmtpClient("127.0.0.1", host.SmtpPort))
			{
				smtp.Send("someone@elsewhere.test", name + "@example.com", "New", "Just arrived.");
			}
			for (int i = 0; i < 50 && Count("Main") == 0; i++)
			{
				Thread.Sleep(200);
			}
			Assert.Equal("success", Tag(Messages(b, "newmessagesavailable", "", ""), "result"));
			string reply = Folder(b, "checknewmail", "email/INBOX");
			Assert.Equal("1", Tag(reply, "count"));
			Assert.Contains("(1)", Tag(reply, "counttext"));
			Assert.Contains("folderUnreadMsgCount\">(1)", WebUtility.HtmlDecode(b.Get("FoldersXML.aspx")));
		}

		[Fact]
		public void DiskUsageIsTheSizeOfTheMessagesAndTheBarShowsItAgainstTheQuota()
		{
			Browser b = SignInNewAccount("<MaxSize>1048576</MaxSize>");
			long size = new FileInfo(Put("Main", 1, "S")).Length + new FileInfo(Put("Sent", 1, "S")).Length;
			Assert.Equal(size.ToString(), Tag(Folder(b, "updatediskspaceindicator", null), "size"));

			string pane = b.Get("FolderList.aspx");
			Assert.Equal(size.ToString(), Browser.Field(pane, "hdnTotalUsage"));
			Assert.Contains("document.getElementById(\"UsageBarRow\").style.display=\"\"", pane);
			string text = string.Join(" ", ResourceText.GetString("UsageAmtUsed"), size, ResourceText.GetString("b"), ResourceText.GetString("UsageLimit"), 1, ResourceText.GetString("mb"));
			Assert.Contains("title=\"" + WebUtility.HtmlEncode(text) + "\"", pane);
		}

		[Fact]
		public void DeleteSelectedMovesToDeletedAndPurgesInDeleted()
		{
			Browser b = SignInNewAccount();
			Put("Main", 1, "S");
			Put("Main", 2, "");
			Assert.Equal("<xml><result>success</result></xml>", Messages(b, "deleteselected", "INBOX", "1,"));
			Assert.Equal(1, Count("Main"));
			Assert.Equal(1, Count("Deleted"));
			Assert.Equal("true", Tag(Messages(b, "deleteselected", "Deleted", "1,"), "purged"));
			Assert.Equal(0, Count("Deleted"));
		}

		[Fact]
		public void DeleteSelectedPurgesWhenTheAccountDeleteOptionIsPurge()
		{
			Browser b = SignInNewAccount("<DeleteOptions>1</DeleteOptions>");
			Put("Main", 1, "S");
			Assert.Equal("true", Tag(Messages(b, "deleteselected", "INBOX", "1,"), "purged"));
			Assert.Equal(0, Count("Main"));
			Assert.Equal(0, Count("Deleted"));
		}

		[Fact]
		public void MoveAndCopyMessagesBetweenFolders()
		{
			Browser b = SignInNewAccount();
			Put("Main", 1, "S", "A");
			Put("Main", 2, "", "B");
			Put("Main", 3, "S", "C");
			Folder(b, "addnew", "email/", "Work");
			Assert.Equal("success", Tag(Messages(b, "copyselected", "INBOX", "1,3,", "Work"), "result"));
			Assert.Equal(3, Count("Main"));
			Assert.Equal("success", Tag(Messages(b, "moveselected", "INBOX", "2,", "Work"), "result"));
			Assert.Equal(new[] { "A", "C" }, Subjects("Main"));
			Assert.Equal(new[] { "A", "C", "B" }, Subjects("Work"));
		}

		[Fact]
		public void MessageCountsFollowPageSizeAndMarkUnread()
		{
			Browser b = SignInNewAccount();
			Put("Main", 1, "S");
			Put("Main", 2, "");
			Put("Drafts", 1, "SD");
			string reply = Messages(b, "getmessagecounts", "email/INBOX", null);
			Assert.Equal(new[] { "email/INBOX", "1", "2", "10" }, new[] { Tag(reply, "folder"), Tag(reply, "unread"), Tag(reply, "total"), Tag(reply, "itemsperpage") });
			Assert.Equal("1", Tag(Messages(b, "getmessagecounts", "email/Drafts", null), "unread"));

			b.Ajax("MsgListAction.aspx", "msglist.aspx", Fields("action", "setserversidevalues", "pageSize", "25"));
			Messages(b, "markunread", "INBOX", "1");
			reply = Messages(b, "getmessagecounts", "email/INBOX", null);
			Assert.Equal("25", Tag(reply, "itemsperpage"));
			Assert.Equal("2", Tag(reply, "unread"));
			Assert.True(File.Exists(Path.Combine(account, "Main", "1_.eml")));
		}

		[Fact]
		public void MsgListWPreviewPutsTheRequestedPagesIntoTheFramesAndRefusesScriptPages()
		{
			Browser b = SignInNewAccount();
			string frames = b.Get("msglistwpreview.aspx?toppage=Home.aspx&bottompage=Contacts.aspx%3Fcf%3D1&bottomname=pv");
			Assert.Contains("rows=\"275,*\"", frames);
			Assert.Contains("<frame name=\"home\" src=\"Home.aspx\">", frames);
			Assert.Contains("<frame name=\"pv\" src=\"Contacts.aspx?cf=1\">", frames);

			frames = b.Get("MsgListWPreview.aspx?toppage=javascript:alert(1)&bottompage=JavaScript:alert(2)");
			Assert.Contains("src=\"waiting.htm\"", frames);
			Assert.Contains("src=\"previewmsg.aspx\"", frames);

			b.Ajax("MsgListAction.aspx", "msglist.aspx", Fields("action", "setserversidevalues", "frameHeight", "300"));
			frames = b.Get("msglistwpreview.aspx?folder=INBOX");
			Assert.Contains("rows=\"300,*\"", frames);
			Assert.Contains("<frame name=\"MsgList\" src=\"MsgList.aspx?folder=INBOX\">", frames);

			b.Cookies.SetCookies(host.BaseUrl, name + "_iMsgListSize=tall");
			Assert.Contains("rows=\"275,*\"", b.Get("msglistwpreview.aspx?folder=INBOX"));
		}

		[Fact]
		public void DownLoadReturnsTheAttachmentBytesWithItsFileName()
		{
			Browser b = SignInNewAccount();
			byte[] data = { 0, 1, 2, 255, 128, 10 };
			File.WriteAllText(Path.Combine(account, "Main", "1_S.eml"),
				"Subject: report\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nSee attached.\r\n" +
				"--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"report.bin\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
				Convert.ToBase64String(data) + "\r\n--b--\r\n");
			using (HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = b.Cookies }))
			using (HttpResponseMessage response = client.GetAsync(new Uri(host.BaseUrl, "DownLoad.aspx?MailboxName=INBOX&SequenceNumber=1&FileName=report.bin&PartReference=2&Encoding=base64")).Result)
			{
				Assert.Equal(data, response.Content.ReadAsByteArrayAsync().Result);
				Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
				Assert.Equal("report.bin", response.Content.Headers.ContentDisposition.FileName);
			}
		}

		/// <summary>Lays a new account (password "pw"; more user.xml elements may be given) and signs in to it.</summary>
		private Browser SignInNewAccount(string userXml = "")
		{
			name = "pane" + Guid.NewGuid().ToString("N").Substring(0, 8);
			account = Path.Combine(host.MailRoot, "example.com", name);
			foreach (string folder in new[] { "Main", "Drafts", "Sent", "Deleted" })
			{
				Directory.CreateDirectory(Path.Combine(account, folder));
			}
			File.WriteAllText(Path.Combine(account, "user.xml"), "<user><Password>pw</Password>" + userXml + "</user>");
			Browser b = new Browser(host.BaseUrl);
			b.SignIn(name, "pw");
			return b;
		}

		/// <summary>Writes a message file into a folder of the account; returns its path.</summary>
		private string Put(string folder, int uid, string flags, string subject = "Hello")
		{
			string path = Path.Combine(account, folder, uid + "_" + flags + ".eml");
			File.WriteAllText(path, "From: a@example.org\r\nSubject: " + subject + "\r\n\r\nText.\r\n");
			return path;
		}

		private int Count(string folder)
		{
			return Directory.GetFiles(Path.Combine(account, folder), "*.eml").Length;
		}

		private string[] Subjects(string folder)
		{
			return Directory.GetFiles(Path.Combine(account, folder), "*.eml")
				.OrderBy(f => int.Parse(Path.GetFileName(f).Split('_')[0]))
				.Select(f => Regex.Match(File.ReadAllText(f), @"Subject: (\w+)").Groups[1].Value).ToArray();
		}

		private static string Folder(Browser b, string action, string folder, string newName = null)
		{
			return b.Ajax("FolderAction.aspx", "folderlist.aspx", Fields("action", action, "folder", folder, "newname", newName));
		}

		private static string Messages(Browser b, string action, string folder, string ids, string destFolder = null)
		{
			return b.Ajax("MsgListAction.aspx", "msglist.aspx", Fields("action", action, "folder", folder, "ID", ids, "destfolder", destFolder));
		}

		/// <summary>Form fields from name/value pairs; a null value leaves the field out.</summary>
		private static Dictionary<string, string> Fields(params string[] pairs)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				if (pairs[i + 1] != null)
				{
					fields[pairs[i]] = pairs[i + 1];
				}
			}
			return fields;
		}

		/// <summary>The decoded text of an element of an AJAX reply, or null.</summary>
		private static string Tag(string xml, string tag)
		{
			Match m = Regex.Match(xml, "<" + tag + ">(.*?)</" + tag + ">");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}
	}
}
