/*
 * Keeps one mail folder as a directory of .eml files whose names carry each message's uid and its
 * flag letters. Each member lists the directory again through Messages, which parses and sorts the
 * file names. Sequence numbers are therefore worked out on every call from uid order, and they
 * shift once a file is added or removed. Flags change by renaming a file, and Store writes a new
 * message with the uid after the highest one in the folder. Copy, move and delete first resolve a
 * whole sequence list through Select, then act on the files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using MimeKit;
using Priveren.Web.Common;

namespace Priveren.Web.Mail
{
	/// <summary>
	/// A mail folder on disk: one file "&lt;uid&gt;_&lt;flags&gt;.eml" per message, flags any of S (seen),
	/// A (answered), D (draft); the sequence number of a message is its position (from 1) in uid order.
	/// </summary>
	internal class MailFolder : IMailFolder
	{
		/// <summary>
		/// The fixed order of flag letters in a file name, so a given set of flags always gives the
		/// same name.
		/// </summary>
		private const string FlagOrder = "SAD";

		private MailSource source;
		private string name;
		private string directory;

		public MailFolder(MailSource source, string name)
		{
			this.source = source;
			this.name = name;
			// The directory path is worked out once from the folder name; whether it exists is not
			// checked here.
			directory = source.PathOf(name);
		}

		public string Name
		{
			get { return name; }
		}

		public string DisplayName
		{
			get { return Utility.DecodeModBase64Text(name); }
		}

		public char Delimiter
		{
			get { return '/'; }
		}

		public int Count
		{
			get { return Messages().Count; }
		}

		public int UnreadCount
		{
			get
			{
				int unread = 0;
				foreach (MessageFile message in Messages())
				{
					// A message counts as unread when its flags lack S.
					if (message.Flags.IndexOf('S') < 0)
					{
						unread++;
					}
				}
				return unread;
			}
		}

		public long Size
		{
			get
			{
				long size = 0;
				foreach (MessageFile message in Messages())
				{
					size += new FileInfo(message.Path).Length;
				}
				return size;
			}
		}

		public ArrayList SubFolders
		{
			get { return source.ChildFolders(directory, name); }
		}

		/// <param name="search">Not used: every message is listed.</param>
		public DataSet GetMessagesAsDataSet(string search)
		{
			DataSet dataSet = new DataSet();
			DataTable table = dataSet.Tables.Add("Messages");
			table.Columns.Add("SeqNo", typeof(int));
			table.Columns.Add("Subject", typeof(string));
			List<MessageFile> messages = Messages();
			for (int i = 0; i < messages.Count; i++)
			{
				// Only the headers are read for the listing. Row number i + 1 is the message's
				// sequence number and matches the numbering LoadMessage and Select use.
				HeaderList headers = HeaderList.Load(messages[i].Path);
				table.Rows.Add(i + 1, headers[HeaderId.Subject] ?? "");
			}
			return dataSet;
		}

		public IMessage GetMessage(uint seq)
		{
			MimeMessage message = LoadMessage(seq);
			return message == null ? null : NimMessage.FromMime(message);
		}

		internal MimeMessage LoadMessage(uint seq)
		{
			List<MessageFile> messages = Messages();
			// Sequence numbers start at 1. A value of 0, or one past the last message, gives null
			// instead of an exception.
			if (seq < 1 || seq > messages.Count)
			{
				return null;
			}
			return MimeMessage.Load(messages[(int)seq - 1].Path);
		}

		/// <param name="date">Not used.</param>
		public void AppendMessage(string flags, DateTime? date, byte[] raw)
		{
			// A new message starts with no letters, so only the named flags are set; flag names
			// AddFlags does not know are dropped.
			Store(AddFlags("", flags), raw);
		}

		public void CopyMessage(string destFolder, string seqList)
		{
			MailFolder destination = new MailFolder(source, destFolder);
			// Select resolves every number against one listing before any file is written. The
			// copies get new uids in the destination but keep their flags.
			foreach (MessageFile message in Select(seqList))
			{
				destination.Store(message.Flags, File.ReadAllBytes(message.Path));
			}
		}

		public void MoveMessage(string destFolder, string seqList)
		{
			MailFolder destination = new MailFolder(source, destFolder);
			foreach (MessageFile message in Select(seqList))
			{
				// The copy is written before the source file is deleted, so a failed write leaves
				// the message in place. Deleting inside the loop does not shift the numbers,
				// because they were all resolved first.
				destination.Store(message.Flags, File.ReadAllBytes(message.Path));
				File.Delete(message.Path);
			}
		}

		public void DeleteMessage(string seqList)
		{
			foreach (MessageFile message in Select(seqList))
			{
				File.Delete(message.Path);
			}
		}

		/// <param name="value">Not used.</param>
		public void UpdateMessage(uint seq, string value, string flag)
		{
			// seq is not range-checked here: 0, or a number past the last message, throws
			// ArgumentOutOfRangeException.
			MessageFile message = Messages()[(int)seq - 1];
			// UNREAD removes S, and any other value is read as flag names to add. Example: flags
			// "S" with "answered" give "SA".
			string flags = string.Equals(flag, "UNREAD", StringComparison.OrdinalIgnoreCase)
				? message.Flags.Replace("S", "")
				: AddFlags(message.Flags, flag);
			// The file is renamed only when the flag set changes. The uid stays the same, so the
			// sequence number does too.
			if (flags != message.Flags)
			{
				File.Move(message.Path, FilePath(message.Uid, flags));
			}
		}

		public bool DeleteAllMessages(string folder, bool purge, IMailSource source, DataSet messages)
		{
			StringBuilder seqList = new StringBuilder();
			foreach (DataRow row in messages.Tables[0].Rows)
			{
				seqList.Append(seqList.Length > 0 ? "," : "").Append(row["SeqNo"]);
			}
			try
			{
				// The Deleted folder is checked and created through the source parameter, not the
				// field. With purge, or when this is the Deleted folder, messages are deleted
				// outright.
				if (purge || string.Equals(folder, "Deleted", StringComparison.OrdinalIgnoreCase))
				{
					DeleteMessage(seqList.ToString());
				}
				else
				{
					if (!source.DoesFolderExist("Deleted"))
					{
						source.CreateFolder("Deleted");
					}
					MoveMessage("Deleted", seqList.ToString());
				}
				return true;
			}
			catch (IOException)
			{
				// Only IOException is turned into false; any other exception reaches the caller.
				return false;
			}
		}

		// Writes a message as the folder's next uid.
		private void Store(string flags, byte[] raw)
		{
			List<MessageFile> messages = Messages();
			// The next uid is one past the highest, or 1 for an empty folder. Example: files 3_S
			// and 7_ give uid 8.
			long uid = messages.Count == 0 ? 1 : messages[messages.Count - 1].Uid + 1;
			File.WriteAllBytes(FilePath(uid, flags), raw);
		}

		private string FilePath(long uid, string flags)
		{
			return Path.Combine(directory, uid + "_" + flags + ".eml");
		}

		// The messages in uid order.
		private List<MessageFile> Messages()
		{
			List<MessageFile> messages = new List<MessageFile>();
			foreach (string path in Directory.GetFiles(directory, "*.eml"))
			{
				string fileName = Path.GetFileNameWithoutExtension(path);
				int separator = fileName.IndexOf('_');
				long uid;
				// Files whose names do not start with a number followed by '_' are skipped.
				if (separator > 0 && long.TryParse(fileName.Substring(0, separator), out uid))
				{
					messages.Add(new MessageFile(uid, fileName.Substring(separator + 1), path));
				}
			}
			// Sorting by the parsed number puts 10_ after 9_, which a text sort of the names would
			// not.
			messages.Sort(delegate(MessageFile a, MessageFile b) { return a.Uid.CompareTo(b.Uid); });
			return messages;
		}

		// The messages of a list of sequence numbers ("3,5,8").
		private List<MessageFile> Select(string seqList)
		{
			List<MessageFile> messages = Messages();
			List<MessageFile> selected = new List<MessageFile>();
			foreach (string seq in seqList.Split(','))
			{
				if (seq.Trim().Length > 0)
				{
					// Empty entries are skipped, so "3,,5" selects the third and fifth messages.
					// An entry that is not an integer, or is out of range, throws.
					selected.Add(messages[int.Parse(seq.Trim()) - 1]);
				}
			}
			return selected;
		}

		// Flag letters plus a list of flag names ("SEEN,DRAFT"), in the order S, A, D.
		private static string AddFlags(string letters, string flagList)
		{
			// A null list adds nothing, and unknown names are ignored.
			foreach (string flag in (flagList ?? "").Split(','))
			{
				switch (flag.Trim().ToUpperInvariant())
				{
					case "SEEN":
						letters += "S";
						break;
					case "ANSWERED":
						letters += "A";
						break;
					case "DRAFT":
						letters += "D";
						break;
				}
			}
			string result = "";
			// Rebuilding the string from FlagOrder removes duplicates and sorts the letters.
			// Example: "D" plus "seen, ANSWERED" gives "DSA", which is returned as "SAD".
			foreach (char letter in FlagOrder)
			{
				if (letters.IndexOf(letter) >= 0)
				{
					result += letter;
				}
			}
			return result;
		}

		private class MessageFile
		{
			public readonly long Uid;
			public readonly string Flags;
			public readonly string Path;

			public MessageFile(long uid, string flags, string path)
			{
				Uid = uid;
				Flags = flags;
				Path = path;
			}
		}
	}
}
