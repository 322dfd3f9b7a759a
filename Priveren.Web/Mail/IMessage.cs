using System;
using System.Collections;
using IMailAPI_NET;

namespace Priveren.Web.Mail
{
	/// <summary>A mail message: built to be sent or saved, or read from a mail folder.</summary>
	public interface IMessage
	{
		IAddress From { get; set; }

		IAddress ReplyTo { get; }

		/// <summary>Recipients (IAddress).</summary>
		ArrayList To { get; }

		ArrayList Cc { get; }

		ArrayList Bcc { get; }

		string Subject { get; set; }

		DateTime Date { get; set; }

		/// <summary>The charset of the texts and header words ("UTF-8", "ISO-8859-15" ...).</summary>
		string CharSet { get; set; }

		/// <summary>True when Body is plain text, false when it is HTML.</summary>
		bool IsPlainText { get; set; }

		string Body { get; set; }

		/// <summary>The plain-text alternative of an HTML Body.</summary>
		string PlainText { set; }

		/// <summary>The attachments (IAttachment).</summary>
		ArrayList Attachments { get; }

		/// <summary>The MIME message, Bcc included (as saved to a folder).</summary>
		byte[] Content { get; }

		void AddToAddress(IAddress address);

		void AddCcAddress(IAddress address);

		void AddBccAddress(IAddress address);

		void AddAttachment(IAttachment attachment);

		/// <summary>The attachment with that part reference, with its content; null when none.</summary>
		IAttachment GetAttachment(string partReference);

		/// <summary>Sends the message over SMTP and returns the bytes sent (no Bcc header).</summary>
		byte[] Send(UserData user);
	}

	public interface IAddress
	{
		/// <summary>The display name; "" when there is none.</summary>
		string DisplayName { get; }

		string EmailAddress { get; }
	}

	public interface IAttachment
	{
		/// <summary>The MIME part number in a read message ("2", "1.2"); "" for a new attachment.</summary>
		string PartReference { get; }

		string FileName { get; }

		byte[] Content { set; }
	}
}
