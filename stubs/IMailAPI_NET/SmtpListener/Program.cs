// Stand-in for the mail server's SMTP service: not the real server. It delivers each message, unread,
// into the inbox (Main) of every recipient that is a local account of the mail root and drops the
// others. It applies no rules, forwarding or auto-replies, and offers no authentication or TLS.
// Usage: mono SmtpListener.exe <mailRoot> <port> [defaultDomain]   (listens on 127.0.0.1 only;
// a recipient without a domain is looked up in defaultDomain)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IMailAPI_NET;

namespace SmtpListener
{
	internal static class Program
	{
		private static string mailRoot;
		private static string defaultDomain;

		private static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: SmtpListener.exe <mailRoot> <port> [defaultDomain]");
				Environment.Exit(2);
			}
			mailRoot = args[0];
			defaultDomain = args.Length > 2 ? args[2] : null;
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
			listener.Start();
			Console.WriteLine("SMTP listener on 127.0.0.1:" + args[1] + ", mail root " + mailRoot);
			Console.Out.Flush();
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread thread = new Thread(delegate() { Serve(client); });
				thread.IsBackground = true;
				thread.Start();
			}
		}

		private static void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					Stream stream = new BufferedStream(client.GetStream());
					Session(stream);
				}
			}
			catch (IOException)
			{
				// the client went away
			}
		}

		private static void Session(Stream stream)
		{
			List<string> recipients = new List<string>();
			Reply(stream, "220 localhost SMTP stand-in ready");
			while (true)
			{
				byte[] line = ReadLine(stream);
				if (line == null)
					return;
				string command = Encoding.ASCII.GetString(line);
				string verb = command.Split(' ')[0].ToUpperInvariant();
				switch (verb)
				{
					case "EHLO":
						Reply(stream, "250-localhost\r\n250 8BITMIME");
						break;
					case "MAIL":
						recipients.Clear();
						Reply(stream, "250 OK");
						break;
					case "RCPT":
						recipients.Add(Address(command));
						Reply(stream, "250 OK");
						break;
					case "DATA":
						Reply(stream, "354 End data with <CR><LF>.<CR><LF>");
						byte[] message = ReadData(stream);
						if (message == null)
							return;
						Deliver(recipients, message);
						recipients.Clear();
						Reply(stream, "250 OK");
						break;
					case "QUIT":
						Reply(stream, "221 Bye");
						return;
					default:
						Reply(stream, "502 Command not implemented");
						break;
				}
			}
		}

		// "RCPT TO:<a@b> ..." -> "a@b"
		private static string Address(string command)
		{
			int start = command.IndexOf('<');
			return command.Substring(start + 1, command.IndexOf('>', start + 1) - start - 1);
		}

		// Each local account gets the message once, in its Main folder, and its folder's access time is set to
		// now; other recipients are dropped.
		private static void Deliver(List<string> recipients, byte[] message)
		{
			HashSet<string> accounts = new HashSet<string>();
			foreach (string recipient in recipients)
			{
				int at = recipient.LastIndexOf('@');
				string domain = at >= 0 ? recipient.Substring(at + 1) : defaultDomain;
				if (string.IsNullOrEmpty(domain))
					continue;
				string account = MailStore.AccountFolder(mailRoot, domain.ToLowerInvariant(), recipient);
				if (File.Exists(Path.Combine(account, "user.xml")) && accounts.Add(account))
				{
					MailStore.Deliver(Path.Combine(account, "Main"), message);
					// The web client's new-mail check reads the account folder's last access time.
					Directory.SetLastAccessTime(account, DateTime.Now);
				}
			}
		}

		// The message after DATA up to the line ".", lines ending in CRLF, leading dots unstuffed.
		private static byte[] ReadData(Stream stream)
		{
			MemoryStream message = new MemoryStream();
			while (true)
			{
				byte[] line = ReadLine(stream);
				if (line == null)
					return null;
				if (line.Length == 1 && line[0] == '.')
					return message.ToArray();
				int skip = line.Length > 0 && line[0] == '.' ? 1 : 0;
				message.Write(line, skip, line.Length - skip);
				message.WriteByte((byte)'\r');
				message.WriteByte((byte)'\n');
			}
		}

		// One line without its CRLF (or LF); null at the end of the stream.
		private static byte[] ReadLine(Stream stream)
		{
			MemoryStream line = new MemoryStream();
			while (true)
			{
				int b = stream.ReadByte();
				if (b < 0)
					return line.Length > 0 ? line.ToArray() : null;
				if (b == '\n')
					break;
				line.WriteByte((byte)b);
			}
			byte[] bytes = line.ToArray();
			if (bytes.Length > 0 && bytes[bytes.Length - 1] == '\r')
				Array.Resize(ref bytes, bytes.Length - 1);
			return bytes;
		}

		private static void Reply(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text + "\r\n");
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}
	}
}
