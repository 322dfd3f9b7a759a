using System;
using System.Collections;
using System.Data;
using IMailAPI_NET;
using Priveren.Web.Mail;

namespace Priveren.Web.Common
{
	/// <summary>
	/// An account's mail folders. Folder paths are relative to the account with "/" between the
	/// parts; the inbox is "INBOX" ("INBOX/Work" for a child of it).
	/// </summary>
	public interface IMailSource
	{
		UserData User { get; }

		/// <summary>The top folders (IMailFolder), each with its SubFolders.</summary>
		ArrayList Folders { get; }

		/// <summary>The size in bytes of all messages in all folders.</summary>
		long TotalSize();

		bool DoesFolderExist(string relPath);

		void CreateFolder(string relPath);

		void RenameFolder(string from, string to);

		/// <summary>Deletes the folder with its messages and child folders.</summary>
		void DeleteFolder(string relPath);

		/// <summary>The folder, or null when it does not exist.</summary>
		IMailFolder GetFolder(string relPath);
	}

	/// <summary>
	/// One mail folder. Messages are addressed by sequence number: their position (from 1) in
	/// uid order; seqList arguments are lists such as "3,5,8".
	/// </summary>
	public interface IMailFolder
	{
		/// <summary>The folder's path ("INBOX", "INBOX/Work", "Drafts").</summary>
		string Name { get; }

		/// <summary>The path with non-ASCII names decoded.</summary>
		string DisplayName { get; }

		char Delimiter { get; }

		int Count { get; }

		int UnreadCount { get; }

		/// <summary>The size in bytes of the folder's messages.</summary>
		long Size { get; }

		ArrayList SubFolders { get; }

		/// <summary>A table with a row per message: SeqNo, Subject.</summary>
		DataSet GetMessagesAsDataSet(string search);

		/// <summary>The message, or null when there is none at that sequence number.</summary>
		IMessage GetMessage(uint seq);

		/// <summary>Stores a raw message; flags is a list of SEEN, ANSWERED, DRAFT ("SEEN,DRAFT").</summary>
		void AppendMessage(string flags, DateTime? date, byte[] raw);

		void CopyMessage(string destFolder, string seqList);

		void MoveMessage(string destFolder, string seqList);

		void DeleteMessage(string seqList);

		/// <summary>Sets a flag on a message: "UNREAD" clears SEEN; SEEN, ANSWERED or DRAFT set it.</summary>
		void UpdateMessage(uint seq, string value, string flag);

		/// <summary>
		/// Deletes the messages listed in the data set (from GetMessagesAsDataSet): purged, or moved
		/// to the Deleted folder of source (purged when folder is Deleted itself).
		/// </summary>
		bool DeleteAllMessages(string folder, bool purge, IMailSource source, DataSet messages);
	}
}
