using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IMailAPI_NET;
using Priveren.Web.Common;
using Priveren.Web.Mail;
using Xunit;

namespace Priveren.Web.Tests.Mail
{
	// Priveren.Web.Mail's folders and messages over a fresh copy of the sample mail root.
	public class MailTests : IDisposable
	{
		private readonly string data = Path.Combine(Path.GetTempPath(), "priveren-mail-" + Guid.NewGuid().ToString("N"));
		private readonly string account;
		private readonly UserData user;
		private readonly IMailSource source;

		public MailTests()
		{
			string mailRoot = Path.Combine(data, "mail");
			account = Path.Combine(mailRoot, "example.com", "demo");
			Environment.SetEnvironmentVariable("PRIVEREN_DATA", data);
			Process lay = Process.Start("bash", "\"" + Path.Combine(RepoRoot(), "stubs/IMailAPI_NET/sample/lay.sh") + "\" \"" + mailRoot + "\"");
			lay.WaitForExit();
			Assert.Equal(0, lay.ExitCode);
			user = new UserData("localhost", "demo");
			source = MailSourceHelper.GetMailSource(user);
		}

		public void Dispose()
		{
			Directory.Delete(data, true);
		}

		private static string RepoRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/IMailAPI_NET/sample/lay.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		private static string[] Names(ArrayList folders)
		{
			return folders.Cast<IMailFolder>().Select(f => f.Name).ToArray();
		}

		private static string[] Subjects(IMailFolder folder)
		{
			return folder.GetMessagesAsDataSet("").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[1]).ToArray();
		}

		private static byte[] Raw(string subject)
		{
			NimMessage message = new NimMessage();
			message.From = new NimAddress("", "sender@example.org", null);
			message.Subject = subject;
			message.Body = "<p>" + subject + "</p>";
			return message.Content;
		}

		[Fact]
		public void FoldersAreCreatedRenamedAndDeleted()
		{
			source.CreateFolder("INBOX/Work");
			source.CreateFolder("INBOX/&AOk-t&AOk-");
			source.CreateFolder("Projects");
			source.RenameFolder("Projects", "Archive");
			source.CreateFolder("Archive/Old");
			source.DeleteFolder("Archive/Old");

			Assert.Equal(new[] { "Archive", "Deleted", "Drafts", "INBOX", "Sent" }, Names(source.Folders));
			IMailFolder inbox = (IMailFolder)source.Folders[3];
			Assert.Equal(new[] { "INBOX/&AOk-t&AOk-", "INBOX/Work" }, Names(inbox.SubFolders));
			Assert.Equal("INBOX/été", ((IMailFolder)inbox.SubFolders[0]).DisplayName);
			Assert.True(Directory.Exists(Path.Combine(account, "Main", "Work")));
			Assert.Equal("INBOX/Work", source.GetFolder("INBOX/Work").Name);
			Assert.Null(source.GetFolder("Projects"));
			Assert.Empty(((IMailFolder)source.Folders[0]).SubFolders);
		}

		[Fact]
		public void MessageWithAttachmentIsAppendedAndReadBack()
		{
			byte[] file = { 0, 1, 2, 255, 13, 10 };
			NimMessage message = new NimMessage();
			message.CharSet = "ISO-8859-15";
			message.From = NimAddress.BuildFromAddress(user, message.CharSet);
			foreach (NimAddress address in NimAddress.ParseAddressList("Bob <bob@example.org>", message.CharSet))
				message.AddToAddress(address);
			message.AddBccAddress(new NimAddress("", "hidden@example.org", null));
			message.Subject = "Größe";
			message.Body = "<p>Grüße</p>";
			message.PlainText = "Grüße";
			IAttachment attachment = new NimAttachment("daten.bin", "application/octet-stream", "", "");
			attachment.Content = file;
			message.AddAttachment(attachment);
			source.GetFolder("Drafts").AppendMessage("SEEN,DRAFT", null, message.Content);

			IMailFolder drafts = source.GetFolder("Drafts");
			Assert.Equal(new[] { "1_SD.eml" }, Directory.GetFiles(Path.Combine(account, "Drafts")).Select(Path.GetFileName).ToArray());
			Assert.Equal(0, drafts.UnreadCount);
			Assert.Equal(new[] { "Größe" }, Subjects(drafts));
			IMessage read = drafts.GetMessage(1);
			Assert.Equal("\"Demo User\" <demo@example.com>", read.From.ToString());
			Assert.Equal("Bob", ((IAddress)read.To[0]).DisplayName);
			Assert.Equal("hidden@example.org", ((IAddress)read.Bcc[0]).EmailAddress);
			Assert.Equal("<p>Grüße</p>", read.Body);
			Assert.False(read.IsPlainText);
			Assert.Equal("iso-8859-15", read.CharSet.ToLowerInvariant());
			IAttachment readAttachment = (IAttachment)read.Attachments.Cast<IAttachment>().Single();
			Assert.Equal("daten.bin", readAttachment.FileName);
			Assert.Equal("2", readAttachment.PartReference);
			Assert.Equal(file, ((NimAttachment)read.GetAttachment("2")).Content);
			Assert.Equal(file, NimMessage.GetRawMessageBodyPart(user, "Drafts", 1, "2", "base64"));
			Assert.Empty(NimMessage.GetRawMessageBodyPart(user, "Drafts", 1, "9", "base64"));
		}

		[Fact]
		public void MessagesAreMovedCopiedAndDeletedBySequenceList()
		{
			IMailFolder inbox = source.GetFolder("INBOX");
			foreach (string subject in new[] { "m1", "m2", "m3", "m4", "m5" })
				inbox.AppendMessage("SEEN", null, Raw(subject));

			inbox.CopyMessage("Sent", "1,3");
			inbox.MoveMessage("Deleted", "2,4");
			inbox.DeleteMessage("1");
			Assert.Equal(new[] { "m3", "m5" }, Subjects(inbox));
			Assert.Equal(new[] { "m1", "m3" }, Subjects(source.GetFolder("Sent")));
			Assert.Equal(new[] { "m2", "m4" }, Subjects(source.GetFolder("Deleted")));

			source.DeleteFolder("Deleted");
			Assert.True(inbox.DeleteAllMessages("INBOX", false, source, inbox.GetMessagesAsDataSet("")));
			Assert.Equal(0, inbox.Count);
			Assert.Equal(new[] { "m3", "m5" }, Subjects(source.GetFolder("Deleted")));
			IMailFolder deleted = source.GetFolder("Deleted");
			Assert.True(deleted.DeleteAllMessages("Deleted", false, source, deleted.GetMessagesAsDataSet("")));
			Assert.Equal(0, deleted.Count);
			Assert.Equal(source.GetFolder("Sent").Size, source.TotalSize());
		}

		[Fact]
		public void UnreadFlagIsClearedAndSetAgain()
		{
			IMailFolder inbox = source.GetFolder("INBOX");
			inbox.AppendMessage("SEEN", null, Raw("a"));
			inbox.AppendMessage("", null, Raw("b"));
			Assert.Equal(1, inbox.UnreadCount);

			inbox.UpdateMessage(1, null, "ANSWERED");
			inbox.UpdateMessage(1, "", "UNREAD");
			Assert.Equal(2, inbox.UnreadCount);
			Assert.Equal(new[] { "1_A.eml", "2_.eml" }, Directory.GetFiles(Path.Combine(account, "Main")).Select(Path.GetFileName).OrderBy(n => n).ToArray());
		}

		[Fact]
		public void AddressListKeepsAnInvalidEntryForTheCallerToReport()
		{
			ArrayList list = NimAddress.ParseAddressList("\"Last, First\" <a@example.com>; bob,c@example.com", "UTF-8");

			Assert.Equal(3, list.Count);
			NimAddress first = (NimAddress)list[0];
			Assert.Equal("Last, First", first.DisplayName);
			Assert.Equal("\"Last, First\" <a@example.com>", first.ToString());
			Assert.Equal("bob", ((NimAddress)list[1]).EmailAddress);
			Assert.False(NimAddress.ValidateAddressSpec(((NimAddress)list[1]).EmailAddress));
			Assert.True(NimAddress.ValidateAddressSpec(((NimAddress)list[2]).EmailAddress));
		}

		[Fact]
		public void TextTheCharsetCannotCarryThrowsCharsetException()
		{
			NimMessage message = new NimMessage();
			message.CharSet = "ISO-8859-15";
			message.From = new NimAddress("", "demo@example.com", null);
			message.Subject = "Ω";
			Assert.Throws<CharsetException>(() => message.Content);

			message.Subject = "ok";
			message.Body = "Ω";
			Assert.Throws<CharsetException>(() => message.Content);

			message.CharSet = "UTF-8";
			Assert.Contains("charset=utf-8", Encoding.ASCII.GetString(message.Content));
		}
			[Fact]
		public void SentMessageLandsUnreadInTheInboxWithoutBcc()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Environment.SetEnvironmentVariable("PRIVEREN_SMTP_PORT", port.ToString());
			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmtpListener.exe") + "\" \"" + Path.Combine(data, "mail") + "\" " + port + " example.com");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			byte[] sent;
			using (Process listener = Process.Start(start))
			{
				try
				{
					listener.StandardOutput.ReadLine();
					NimMessage message = new NimMessage();
					message.From = NimAddress.BuildFromAddress(user, "UTF-8");
					message.AddToAddress(new NimAddress("", "demo@example.com", null));
					message.AddBccAddress(new NimAddress("", "hidden@example.org", null));
					message.Subject = "Sent";
					message.IsPlainText = true;
					message.Body = "Hello <you>\nBye";
					sent = message.Send(user);
				}
				finally
				{
					listener.Kill();
				}
			}

			Assert.DoesNotContain("hidden@", Encoding.ASCII.GetString(sent));
			IMailFolder inbox = source.GetFolder("INBOX");
			Assert.Equal(1, inbox.UnreadCount);
			IMessage received = inbox.GetMessage(1);
			Assert.Equal("Sent", received.Subject);
			Assert.True(received.IsPlainText);
			Assert.Equal("<pre>Hello &lt;you&gt;\r\nBye\r\n</pre>", received.Body);
			Assert.Equal(sent, File.ReadAllBytes(Path.Combine(account, "Main", "1_.eml")));
		}
	}
}
