// Stand-in for the mail server's .NET API (IMailAPI_NET): not the real server's code.
// The account's mail folders: every folder below the account folder (the inbox is "Main"),
// each holding its messages as <uid>_<flags>.eml files.
using System;
using System.Collections;
using System.IO;

namespace IMailAPI_NET
{
	public class MailboxCollection
	{
		private readonly ArrayList mailboxes = new ArrayList();

		public MailboxCollection(string user, string domain)
		{
			Add(new DirectoryInfo(MailStore.AccountFolder(user, domain)), "");
		}

		// Depth first: the inbox first, then the other folders by name, each followed by its children.
		private void Add(DirectoryInfo parent, string parentPath)
		{
			DirectoryInfo[] folders = parent.GetDirectories();
			Array.Sort(folders, delegate(DirectoryInfo a, DirectoryInfo b)
			{
				if (parentPath.Length == 0 && a.Name != b.Name && (a.Name == "Main" || b.Name == "Main"))
					return a.Name == "Main" ? -1 : 1;
				return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
			});
			foreach (DirectoryInfo folder in folders)
			{
				string relativePath = parentPath.Length == 0 ? folder.Name : parentPath + "\\" + folder.Name;
				mailboxes.Add(new Mailbox(folder, relativePath));
				Add(folder, relativePath);
			}
		}

		public int Count
		{
			get { return mailboxes.Count; }
		}

		public Mailbox this[int index]
		{
			get { return (Mailbox)mailboxes[index]; }
		}

		// Bytes of all messages in all folders.
		public long TotalSize()
		{
			long total = 0;
			foreach (Mailbox mailbox in mailboxes)
				total += mailbox.Size;
			return total;
		}
	}

	public class Mailbox
	{
		private readonly string name;
		private readonly string relativePath;
		private readonly long size;
		private readonly int messageCount;
		private readonly int unreadCount;

		internal Mailbox(DirectoryInfo folder, string relativePath)
		{
			name = folder.Name;
			this.relativePath = relativePath;
			foreach (FileInfo file in folder.GetFiles("*.eml"))
			{
				string flags;
				if (MailStore.MessageUid(file.Name, out flags) < 0)
					continue;
				messageCount++;
				size += file.Length;
				if (flags.IndexOf('S') < 0)
					unreadCount++;
			}
		}

		// The folder's name on disk (non-ASCII names modified-base64 encoded); "Main" is the inbox.
		public string Name
		{
			get { return name; }
		}

		// The path below the account folder, parts joined with '\'.
		public string RelativePath
		{
			get { return relativePath; }
		}

		public long Size
		{
			get { return size; }
		}

		public int MessageCount
		{
			get { return messageCount; }
		}

		public int UnreadCount
		{
			get { return unreadCount; }
		}
	}
}
