using System;
using System.Collections;
using System.IO;
using IMailAPI_NET;
using Priveren.Web.Common;

namespace Priveren.Web.Mail
{
	public static class MailSourceHelper
	{
		/// <summary>The mail folders of the account (README.md "The mail root").</summary>
		public static IMailSource GetMailSource(UserData user)
		{
			return new MailSource(user);
		}
	}

	/// <summary>
	/// The account's mail folders: the sub-folders of UserData.TopDirectory. The inbox is the
	/// folder Main on disk and "INBOX" here.
	/// </summary>
	internal class MailSource : IMailSource
	{
		private const string InboxName = "INBOX";
		private const string InboxFolder = "Main";

		private UserData user;

		public MailSource(UserData user)
		{
			this.user = user;
		}

		public UserData User
		{
			get { return user; }
		}

		public ArrayList Folders
		{
			get { return ChildFolders(user.TopDirectory, ""); }
		}

		public long TotalSize()
		{
			long total = 0;
			foreach (string file in Directory.GetFiles(user.TopDirectory, "*.eml", SearchOption.AllDirectories))
			{
				total += new FileInfo(file).Length;
			}
			return total;
		}

		public bool DoesFolderExist(string relPath)
		{
			return Directory.Exists(PathOf(relPath));
		}

		public void CreateFolder(string relPath)
		{
			Directory.CreateDirectory(PathOf(relPath));
		}

		public void RenameFolder(string from, string to)
		{
			Directory.Move(PathOf(from), PathOf(to));
		}

		public void DeleteFolder(string relPath)
		{
			Directory.Delete(PathOf(relPath), true);
		}

		public IMailFolder GetFolder(string relPath)
		{
			if (!DoesFolderExist(relPath))
			{
				return null;
			}
			return new MailFolder(this, string.Join("/", Parts(relPath, InboxName)));
		}

		/// <summary>The folder on disk of a folder name ("INBOX/Work" is Main/Work).</summary>
		internal string PathOf(string relPath)
		{
			return Path.Combine(user.TopDirectory, string.Join(Path.DirectorySeparatorChar.ToString(), Parts(relPath, InboxFolder)));
		}

		/// <summary>The folders (MailFolder) in a folder on disk, by name.</summary>
		internal ArrayList ChildFolders(string directory, string parentName)
		{
			string[] directories = Directory.GetDirectories(directory);
			Array.Sort(directories, StringComparer.Ordinal);
			ArrayList folders = new ArrayList();
			foreach (string child in directories)
			{
				string name = Path.GetFileName(child);
				if (parentName.Length == 0)
				{
					folders.Add(new MailFolder(this, name == InboxFolder ? InboxName : name));
				}
				else
				{
					folders.Add(new MailFolder(this, parentName + "/" + name));
				}
			}
			return folders;
		}

		// The parts of a folder name, the inbox ("INBOX" or "Main", any case) named inbox.
		private static string[] Parts(string relPath, string inbox)
		{
			string[] parts = relPath.Split('/');
			if (string.Equals(parts[0], InboxName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(parts[0], InboxFolder, StringComparison.OrdinalIgnoreCase))
			{
				parts[0] = inbox;
			}
			return parts;
		}
	}
}
