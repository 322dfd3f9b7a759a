using System;

namespace Priveren.Web.Mail
{
	/// <summary>A file attached to a message.</summary>
	public class NimAttachment : IAttachment
	{
		private string fileName;
		private string contentType;
		private string partReference;
		private byte[] content = new byte[0];

		/// <param name="partReference">The part number in a read message; "" for a new attachment.</param>
		/// <param name="encoding">Not used.</param>
		public NimAttachment(string fileName, string contentType, string partReference, string encoding)
		{
			this.fileName = fileName;
			this.contentType = contentType;
			this.partReference = partReference;
		}

		public string FileName
		{
			get { return fileName; }
		}

		public string ContentType
		{
			get { return contentType; }
		}

		public string PartReference
		{
			get { return partReference; }
		}

		/// <summary>The decoded bytes.</summary>
		public byte[] Content
		{
			get { return content; }
			set { content = value; }
		}
	}
}
