/*
 * Builds outgoing messages and reads stored ones with MimeKit, and sends them with MailKit's SMTP
 * client. To write a message, the caller sets the fields and then reads Content or calls Send.
 * Both go through Write, which builds a new MimeMessage from the current fields each time, so the
 * object can be changed and written again. To read, FromMime turns a parsed message into a
 * NimMessage and GetRawMessageBodyPart loads one part from a folder; both use Parts, which numbers
 * the leaf parts. Text that cannot be written in the chosen charset raises CharsetException
 * instead of being altered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IMailAPI_NET;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Priveren.Web.Mail
{
	/// <summary>
	/// A mail message: set its parts and take Content (to save it) or Send it, or read one from a
	/// mail folder (MailFolder.GetMessage). Parts are numbered as in IMAP: the children of a
	/// multipart 1, 2, ..., their children 2.1, 2.2 ...; a message that is not multipart is part 1.
	/// </summary>
	public class NimMessage : IMessage
	{
		private IAddress from;
		private IAddress replyTo;
		private ArrayList to = new ArrayList();
		private ArrayList cc = new ArrayList();
		private ArrayList bcc = new ArrayList();
		private ArrayList attachments = new ArrayList();
		private string subject = "";
		/// <summary>
		/// The date starts as the local time at which the object was made; Write turns it into a
		/// DateTimeOffset with the local offset.
		/// </summary>
		private DateTime date = DateTime.Now;
		private string charSet = "UTF-8";
		private bool isPlainText;
		private string body = "";
		/// <summary>
		/// Used only as the plain alternative of an HTML body; when it is empty, the HTML is
		/// written without one.
		/// </summary>
		private string plainText = "";

		public IAddress From
		{
			get { return from; }
			set { from = value; }
		}

		public IAddress ReplyTo
		{
			get { return replyTo; }
		}

		public ArrayList To
		{
			get { return to; }
		}

		public ArrayList Cc
		{
			get { return cc; }
		}

		public ArrayList Bcc
		{
			get { return bcc; }
		}

		public string Subject
		{
			get { return subject; }
			set { subject = value ?? ""; }
		}

		public DateTime Date
		{
			get { return date; }
			set { date = value; }
		}

		public string CharSet
		{
			get { return charSet; }
			set { charSet = value; }
		}

		public bool IsPlainText
		{
			get { return isPlainText; }
			set { isPlainText = value; }
		}

		public string Body
		{
			get { return body; }
			set { body = value ?? ""; }
		}

		public string PlainText
		{
			set { plainText = value ?? ""; }
		}

		public ArrayList Attachments
		{
			get { return attachments; }
		}

		public byte[] Content
		{
			get
			{
				MimeMessage message;
				// Content keeps the Bcc addresses in the headers, unlike the bytes Send returns.
				return Write(true, out message);
			}
		}

		public void AddToAddress(IAddress address)
		{
			to.Add(address);
		}

		public void AddCcAddress(IAddress address)
		{
			cc.Add(address);
		}

		public void AddBccAddress(IAddress address)
		{
			bcc.Add(address);
		}

		public void AddAttachment(IAttachment attachment)
		{
			attachments.Add(attachment);
		}

		public IAttachment GetAttachment(string partReference)
		{
			foreach (IAttachment attachment in attachments)
			{
				if (attachment.PartReference == partReference)
				{
					return attachment;
				}
			}
			return null;
		}

		/// <summary>
		/// Sends to every To, Cc and Bcc address through the SMTP server of the settings SmtpHost and
		/// SmtpPort, from the account's address. Returns the message as sent.
		/// </summary>
		public byte[] Send(UserData user)
		{
			MimeMessage message;
			// The message is written without a Bcc header; Bcc addresses reach the server only as
			// envelope recipients below.
			byte[] raw = Write(false, out message);
			List<MailboxAddress> recipients = new List<MailboxAddress>();
			foreach (ArrayList list in new ArrayList[] { to, cc, bcc })
			{
				foreach (IAddress address in list)
				{
					// Envelope recipients carry only the address, without the display name.
					recipients.Add(new MailboxAddress("", address.EmailAddress));
				}
			}
			// The envelope sender is the account's mail address, whatever the From field holds.
			MailboxAddress sender = new MailboxAddress("", NimAddress.BuildFromAddress(user, charSet).EmailAddress);
			using (SmtpClient client = new SmtpClient())
			{
				// SecureSocketOptions.None connects without TLS. SmtpPort must parse as an
				// integer, or int.Parse throws before any connection is made.
				client.Connect(AppSettings.GetSetting("SmtpHost"), int.Parse(AppSettings.GetSetting("SmtpPort")), SecureSocketOptions.None);
				client.Send(message, sender, recipients);
				client.Disconnect(true);
			}
			// raw holds the same bytes as the message the client sent; they were written before
			// connecting.
			return raw;
		}

		/// <summary>The decoded bytes of one part of a message in a folder of the account; empty when there is no such part.</summary>
		/// <param name="encoding">The part's Content-Transfer-Encoding (base64, quoted-printable; others are taken as they are).</param>
		public static byte[] GetRawMessageBodyPart(UserData user, string mailbox, uint sequence, string partReference, string encoding)
		{
			// GetFolder gives null for a folder that does not exist, and LoadMessage gives null
			// for an out-of-range number; in both cases the result is an empty array.
			MailFolder folder = (MailFolder)MailSourceHelper.GetMailSource(user).GetFolder(mailbox);
			MimeMessage message = folder == null ? null : folder.LoadMessage(sequence);
			if (message == null)
			{
				return new byte[0];
			}
			foreach (KeyValuePair<string, MimeEntity> part in Parts(message))
			{
				if (part.Key == partReference)
				{
					MimePart mimePart = part.Value as MimePart;
					if (mimePart == null)
					{
						// A leaf that is not a MimePart, such as an attached message, is returned
						// whole as EntityBytes writes it.
						return EntityBytes(part.Value);
					}
					// The caller's encoding name is compared in lower case, so "BASE64" selects
					// base64. Any other name leaves ContentEncoding.Default, and the stored bytes
					// are copied unchanged.
					ContentEncoding contentEncoding = ContentEncoding.Default;
					switch ((encoding ?? "").ToLowerInvariant())
					{
						case "base64":
							contentEncoding = ContentEncoding.Base64;
							break;
						case "quoted-printable":
							contentEncoding = ContentEncoding.QuotedPrintable;
							break;
					}
					Stream stream = mimePart.Content.Stream;
					// Rewinding makes decoding start at the first stored byte of the part.
					stream.Position = 0;
					MemoryStream decoded = new MemoryStream();
					new MimeContent(stream, contentEncoding).DecodeTo(decoded);
					return decoded.ToArray();
				}
			}
			return new byte[0];
		}

		/// <summary>
		/// A message read from a folder: its addresses, subject, date, body and attachments. The body is HTML: the
		/// message's HTML part, or else its text HTML-encoded with CRLF line ends inside &lt;pre&gt; (as the compose page reads it).
		/// </summary>
		internal static NimMessage FromMime(MimeMessage message)
		{
			NimMessage result = new NimMessage();
			result.from = FirstAddress(message.From);
			result.replyTo = FirstAddress(message.ReplyTo);
			AddAddresses(result.to, message.To);
			AddAddresses(result.cc, message.Cc);
			AddAddresses(result.bcc, message.Bcc);
			result.subject = message.Subject ?? "";
			result.date = message.Date.LocalDateTime;
			TextPart html = null;
			TextPart text = null;
			foreach (KeyValuePair<string, MimeEntity> part in Parts(message))
			{
				MimePart mimePart = part.Value as MimePart;
				TextPart textPart = part.Value as TextPart;
				// Text parts not marked as attachments are body candidates. Only the first HTML
				// part and the first plain part are kept; later ones of the same kind are dropped
				// and are not added as attachments either.
				if (textPart != null && !textPart.IsAttachment && (textPart.IsHtml || textPart.IsPlain))
				{
					if (textPart.IsHtml && html == null)
					{
						html = textPart;
					}
					else if (textPart.IsPlain && text == null)
					{
						text = textPart;
					}
					continue;
				}
				// A MimePart supplies its own file name. Other parts fall back to the
				// Content-Disposition file name, and the name is "" when there is none.
				string fileName = mimePart != null ? mimePart.FileName : part.Value.ContentDisposition != null ? part.Value.ContentDisposition.FileName : null;
				// The part number becomes PartReference, which is how GetAttachment finds the
				// attachment again.
				NimAttachment attachment = new NimAttachment(fileName ?? "", part.Value.ContentType.MimeType, part.Key, "");
				if (mimePart != null)
				{
					MemoryStream decoded = new MemoryStream();
					mimePart.Content.DecodeTo(decoded);
					attachment.Content = decoded.ToArray();
				}
				else
				{
					attachment.Content = EntityBytes(part.Value);
				}
				result.attachments.Add(attachment);
			}
			// HTML is preferred over plain text; a plain body is turned into HTML by
			// PreformattedHtml.
			TextPart bodyPart = html ?? text;
			// isPlainText is true whenever no HTML part was found. That includes a body built from
			// plain text, which now holds <pre> HTML, and a message with no body at all.
			result.isPlainText = html == null;
			result.body = bodyPart == null ? "" : html != null ? bodyPart.Text : PreformattedHtml(bodyPart.Text);
			// The body part's declared charset replaces the default; without one the message keeps
			// UTF-8.
			if (bodyPart != null && bodyPart.ContentType.Charset != null)
			{
				result.charSet = bodyPart.ContentType.Charset;
			}
			return result;
		}

		private static string PreformattedHtml(string text)
		{
			// Line ends are first made LF and then CRLF, so mixed input ends up all CRLF. Example:
			// "a\nb\r\nc" becomes "a\r\nb\r\nc".
			text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
			// & is escaped first so the entities made for < and > are not escaped again. Example:
			// "x<y&z" becomes "x&lt;y&amp;z".
			return "<pre>" + text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</pre>";
		}

		// The leaf parts of a message with their part numbers.
		private static List<KeyValuePair<string, MimeEntity>> Parts(MimeMessage message)
		{
			List<KeyValuePair<string, MimeEntity>> parts = new List<KeyValuePair<string, MimeEntity>>();
			if (message.Body != null)
			{
				AddParts(message.Body, "", parts);
			}
			return parts;
		}

		private static void AddParts(MimeEntity entity, string partReference, List<KeyValuePair<string, MimeEntity>> parts)
		{
			Multipart multipart = entity as Multipart;
			if (multipart == null)
			{
				parts.Add(new KeyValuePair<string, MimeEntity>(partReference.Length == 0 ? "1" : partReference, entity));
				return;
			}
			for (int i = 0; i < multipart.Count; i++)
			{
				// Children are numbered from 1, with dots between levels. Example: a mixed part
				// holding an alternative part (plain and HTML) and then a PDF gives 1.1, 1.2 and
				// 2.
				AddParts(multipart[i], (partReference.Length == 0 ? "" : partReference + ".") + (i + 1), parts);
			}
		}

		private static IAddress FirstAddress(InternetAddressList list)
		{
			ArrayList addresses = new ArrayList();
			AddAddresses(addresses, list);
			// null when the header holds no mailbox.
			return addresses.Count == 0 ? null : (IAddress)addresses[0];
		}

		private static void AddAddresses(ArrayList target, InternetAddressList list)
		{
			foreach (MailboxAddress mailbox in list.Mailboxes)
			{
				// A null charset makes the address use the message's charset if it is written
				// again.
				target.Add(new NimAddress(mailbox.Name, mailbox.Address, null));
			}
		}

		// A part as it is in the message; an attached message as a message of its own.
		private static byte[] EntityBytes(MimeEntity entity)
		{
			MessagePart messagePart = entity as MessagePart;
			if (messagePart != null)
			{
				// An attached message is written as a message of its own, without the headers of
				// the part that holds it.
				return MessageBytes(messagePart.Message);
			}
			MemoryStream stream = new MemoryStream();
			entity.WriteTo(Crlf(), stream);
			return stream.ToArray();
		}

		private static byte[] MessageBytes(MimeMessage message)
		{
			MemoryStream stream = new MemoryStream();
			message.WriteTo(Crlf(), stream);
			return stream.ToArray();
		}

		// Raw MIME ends its lines with CR LF, in a folder as on the wire.
		private static FormatOptions Crlf()
		{
			// The options are cloned so the shared default options are left unchanged.
			FormatOptions options = FormatOptions.Default.Clone();
			options.NewLineFormat = NewLineFormat.Dos;
			return options;
		}

		// The MIME message and its bytes; texts are written in CharSet (CharsetException when one cannot be).
		private byte[] Write(bool withBcc, out MimeMessage message)
		{
			// An unknown charset name makes GetEncoding throw ArgumentException here, before the
			// try, so it is not turned into CharsetException.
			Encoding encoding = GetEncoding(charSet);
			try
			{
				message = new MimeMessage();
				message.Date = new DateTimeOffset(date);
				AddMailbox(message.From, from, encoding);
				foreach (IAddress address in to)
				{
					AddMailbox(message.To, address, encoding);
				}
				foreach (IAddress address in cc)
				{
					AddMailbox(message.Cc, address, encoding);
				}
				if (withBcc)
				{
					foreach (IAddress address in bcc)
					{
						AddMailbox(message.Bcc, address, encoding);
					}
				}
				// The result is discarded. The call throws EncoderFallbackException when the
				// subject has a character the charset cannot encode, and the catch below turns
				// that into CharsetException.
				encoding.GetBytes(subject);
				message.Headers.Replace(HeaderId.Subject, encoding, subject);

				MimeEntity content;
				if (isPlainText)
				{
					// A plain-text message is a single text/plain part, and plainText is ignored.
					content = TextBody("plain", body, encoding);
				}
				else if (plainText.Length > 0)
				{
					// The plain alternative comes before the HTML, because in
					// multipart/alternative the preferred form goes last.
					content = new MultipartAlternative { TextBody("plain", plainText, encoding), TextBody("html", body, encoding) };
				}
				else
				{
					content = TextBody("html", body, encoding);
				}
				if (attachments.Count > 0)
				{
					// With attachments, the text part or alternative part is the first child of
					// multipart/mixed and the files follow it. This order decides the part numbers
					// FromMime later gives them.
					Multipart mixed = new Multipart("mixed");
					mixed.Add(content);
					foreach (IAttachment attachment in attachments)
					{
						mixed.Add(AttachmentPart((NimAttachment)attachment, encoding));
					}
					content = mixed;
				}
				message.Body = content;
				// Prepare chooses transfer encodings so that every part fits in 7-bit data.
				message.Prepare(EncodingConstraint.SevenBit);
				return MessageBytes(message);
			}
			catch (EncoderFallbackException ex)
			{
				throw new CharsetException("The text cannot be written in " + charSet + ": " + ex.Message, ex);
			}
		}

		private static void AddMailbox(InternetAddressList list, IAddress address, Encoding encoding)
		{
			NimAddress nimAddress = address as NimAddress;
			if (nimAddress != null && nimAddress.CharSet != null)
			{
				// An address with its own charset uses it for its display name only; the other
				// texts keep the message's charset.
				encoding = GetEncoding(nimAddress.CharSet);
			}
			// The result is discarded. The call fails early with EncoderFallbackException when the
			// display name cannot be encoded.
			encoding.GetBytes(address.DisplayName);
			list.Add(new MailboxAddress(encoding, address.DisplayName, address.EmailAddress));
		}

		private static TextPart TextBody(string subtype, string text, Encoding encoding)
		{
			TextPart part = new TextPart(subtype);
			part.SetText(encoding, text);
			return part;
		}

		private static MimePart AttachmentPart(NimAttachment attachment, Encoding encoding)
		{
			// The same early check, for the file name.
			encoding.GetBytes(attachment.FileName);
			MimePart part = new MimePart(ContentType.Parse(attachment.ContentType));
			part.Content = new MimeContent(new MemoryStream(attachment.Content));
			part.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
			part.ContentDisposition.Parameters.Add(encoding, "filename", attachment.FileName);
			// Attachment bytes are always written as base64.
			part.ContentTransferEncoding = ContentEncoding.Base64;
			return part;
		}

		// The charset's encoding, failing on characters it has no code for.
		private static Encoding GetEncoding(string name)
		{
			// Encoding throws on a character the charset lacks instead of writing a substitute,
			// while decoding replaces bad bytes.
			return Encoding.GetEncoding(name, EncoderFallback.ExceptionFallback, DecoderFallback.ReplacementFallback);
		}
	}
}
