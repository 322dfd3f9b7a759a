using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using IMailAPI_NET;
using Xunit;

namespace Priveren.Web.Tests.MailServer
{
	// The mail server stand-in (stubs/IMailAPI_NET) over a fresh copy of the sample mail root.
	public class MailServerTests : IDisposable
	{
		private readonly string data = Path.Combine(Path.GetTempPath(), "priveren-mailserver-" + Guid.NewGuid().ToString("N"));
		private readonly string mailRoot;
		private readonly string account;

		public MailServerTests()
		{
			mailRoot = Path.Combine(data, "mail");
			account = Path.Combine(mailRoot, "example.com", "demo");
			Environment.SetEnvironmentVariable("PRIVEREN_DATA", data);
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/IMailAPI_NET/sample/lay.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			Process lay = Process.Start("bash", "\"" + Path.Combine(dir, "stubs/IMailAPI_NET/sample/lay.sh") + "\" \"" + mailRoot + "\"");
			lay.WaitForExit();
			Assert.Equal(0, lay.ExitCode);
		}

		public void Dispose()
		{
			Directory.Delete(data, true);
		}

		[Fact]
		public void RulesKeepTheirOrderAndConditionsThroughMoveAndRemove()
		{
			RulesCollection rules = new RulesCollection("demo@example.com", "example.com");
			foreach (string name in new[] { "a", "b", "c" })
			{
				IMailAPI_NET.Rules rule = rules[rules.AddRule()];
				rule.Name = name;
				rule.Action = "Move";
				rule.Destination = "main";
				RuleElement from = (RuleElement)rule.ElementArray[rule.AddElement()];
				from.From = true;
				from.SearchText = "x" + name;
				rule.AddANDElement();
				RuleElement subject = (RuleElement)rule.ElementArray[rule.AddElement()];
				subject.Subject = true;
				subject.Contains = false;
				subject.SearchText = "y";
			}
			rules.SaveRules();

			rules = new RulesCollection("demo", "example.com");
			rules.MoveDown(0);   // b a c
			rules.MoveUp(0);     // first stays first
			rules.MoveDown(2);   // last stays last
			rules.Remove(1);     // b c
			rules.SaveRules();

			rules = new RulesCollection("demo", "example.com");
			Assert.Equal(2, rules.RulesCount);
			Assert.Equal("b", rules[0].Name);
			Assert.Equal("c", rules[1].Name);
			Assert.Null(rules[2]);
			Assert.Equal("From contains \"xb\" AND Subject does not contain \"y\"", rules[0].ConditionString);
			Assert.True(((RuleElement)rules[0].ElementArray[1]).AND);
			Assert.Equal("S", ((RuleElement)rules[0].ElementArray[2]).SearchLocation);
		}

		[Fact]
		public void AccountsSignInByNameOrAddressWithTheirPassword()
		{
			DomainData domain = new DomainData("localhost");
			Assert.Equal("example.com", domain.HostName);
			Assert.True(domain.IsAuthorizedUser("demo", "demo"));
			Assert.True(domain.IsAuthorizedUser("Demo@example.com", "demo"));
			Assert.False(domain.IsAuthorizedUser("demo", "wrong"));
			Assert.False(domain.IsAuthorizedUser("nobody", "demo"));
		}

		[Fact]
		public void PreferencesPasswordAndAutoRespondersPerFolderAreSaved()
		{
			UserData user = new UserData("example.com", "demo@example.com");
			Assert.Equal("", user.Signature);
			user.ComposeStyle = 1;
			user.DeleteOptions = 1;
			user.ShowPreviewMessage = false;
			user.SaveXMLPreferences();
			user.Signature = "Regards,\r\nDemo";
			user.Password = "secret";
			user.SaveUser();
			user.EnableInfoMgr("INBOX", true);
			user.SetInfoMgr("INBOX", "Away\r\nback soon");
			user.SetInfoMgrForward("INBOX/Work", "boss@example.org");

			UserData again = new UserData("example.com", "demo");
			Assert.Equal(account, again.TopDirectory);
			Assert.Equal(1, again.ComposeStyle);
			Assert.Equal(1, again.DeleteOptions);
			Assert.False(again.ShowPreviewMessage);
			Assert.Equal("Regards,\r\nDemo", again.Signature);
			Assert.True(new DomainData("example.com").IsAuthorizedUser("demo", "secret"));
			Assert.True(again.IsInfoMgr("INBOX"));
			Assert.Equal("Away\r\nback soon", again.GetInfoMgr("INBOX"));
			Assert.Equal("", again.GetInfoMgrForward("INBOX"));
			Assert.False(again.IsInfoMgr("INBOX/Work"));
			Assert.Equal("boss@example.org", again.GetInfoMgrForward("INBOX/Work"));
		}

		[Fact]
		public void MailboxesCountMessagesUnreadAndSizeRecursively()
		{
			Directory.CreateDirectory(Path.Combine(account, "Main", "Work"));
			File.WriteAllText(Path.Combine(account, "Main", "1_.eml"), new string('a', 10));
			File.WriteAllText(Path.Combine(account, "Main", "2_S.eml"), new string('a', 20));
			File.WriteAllText(Path.Combine(account, "Main", "notes.txt"), "not a message");
			File.WriteAllText(Path.Combine(account, "Main", "Work", "1_SA.eml"), new string('a', 5));
			File.WriteAllText(Path.Combine(account, "Main", "Work", "3_D.eml"), new string('a', 7));
			File.WriteAllText(Path.Combine(account, "Sent", "1_S.eml"), new string('a', 4));

			MailboxCollection boxes = new MailboxCollection("demo", "example.com");
			Assert.Equal(new[] { "Main", "Main\\Work", "Deleted", "Drafts", "Sent" },
				Enumerable.Range(0, boxes.Count).Select(i => ((Mailbox)boxes[i]).RelativePath));
			Mailbox main = boxes[0], work = boxes[1];
			Assert.Equal(new[] { 2, 1, 30 }, new[] { main.MessageCount, main.UnreadCount, (int)main.Size });
			Assert.Equal("Work", work.Name);
			Assert.Equal(new[] { 2, 1, 12 }, new[] { work.MessageCount, work.UnreadCount, (int)work.Size });
			Assert.Equal(46m, boxes.TotalSize());
		}

		[Fact]
		public void SmtpListenerDeliversToLocalAccountsOnlyUnread()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmtpListener.exe") + "\" \"" + mailRoot + "\" " + port + " example.com");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process listener = Process.Start(start))
			{
				try
				{
					Assert.Contains("127.0.0.1:" + port, listener.StandardOutput.ReadLine());
					MailMessage message = new MailMessage("sender@example.org", "demo@example.com", "Stand-in test", "Hello\r\n.dot line\r\n");
					message.To.Add("nobody@example.com");
					message.To.Add("demo@elsewhere.org");
					using (SmtpClient client = new SmtpClient("localhost", port))
						client.Send(message);
				}
				finally
				{
					listener.Kill();
				}
			}

			string[] stored = Directory.GetFiles(mailRoot, "*.eml", SearchOption.AllDirectories);
			Assert.Equal(new[] { Path.Combine(account, "Main", "1_.eml") }, stored);
			string text = File.ReadAllText(stored[0]);
			Assert.Contains("Subject: Stand-in test", text);
			Assert.Contains("\r\n.dot line\r\n", text);
		}
	}
}
