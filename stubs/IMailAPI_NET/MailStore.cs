// Stand-in for the mail server's .NET API (IMailAPI_NET): not the real server's code.
// Shared plumbing: the settings and the folder tree under the mail root (README.md "The mail root").
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

[assembly: InternalsVisibleTo("SmtpListener")]

namespace IMailAPI_NET
{
	internal static class MailStore
	{
		// An appSettings value with its %ENV% variables expanded; null when the key is missing.
		internal static string Setting(string key)
		{
			string value = ConfigurationManager.AppSettings[key];
			return value == null ? null : Environment.ExpandEnvironmentVariables(value);
		}

		internal static string MailRoot
		{
			get { return Setting("MailRoot"); }
		}

		// The domain folder's name for a host name: the folder of that name when the tree has one,
		// else the DefaultDomain setting (for host names such as localhost).
		internal static string ResolveDomain(string hostName)
		{
			string name = (hostName ?? "").ToLowerInvariant();
			if (name.Length > 0 && Directory.Exists(Path.Combine(MailRoot, name)))
				return name;
			string defaultDomain = Setting("DefaultDomain");
			return string.IsNullOrEmpty(defaultDomain) ? name : defaultDomain.ToLowerInvariant();
		}

		// "name" or "name@domain" -> "name", lower case: the account folder's name.
		internal static string LocalPart(string user)
		{
			int at = user.IndexOf('@');
			return (at >= 0 ? user.Substring(0, at) : user).ToLowerInvariant();
		}

		internal static string AccountFolder(string mailRoot, string domain, string user)
		{
			return Path.Combine(Path.Combine(mailRoot, domain), LocalPart(user));
		}

		internal static string AccountFolder(string user, string domain)
		{
			return AccountFolder(MailRoot, ResolveDomain(domain), user);
		}

		// A file's XML document, or an empty one with the given root element when the file is missing.
		internal static XmlDocument Load(string path, string rootName)
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(path))
				doc.Load(path);
			else
				doc.AppendChild(doc.CreateElement(rootName));
			return doc;
		}

		// Line breaks are written as character references so that texts read back unchanged.
		internal static void Save(XmlDocument doc, string path)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.NewLineHandling = NewLineHandling.Entitize;
			using (XmlWriter writer = XmlWriter.Create(path, settings))
				doc.Save(writer);
		}

		// The text of a child element, or null when it is missing.
		internal static string Child(XmlElement parent, string name)
		{
			XmlElement child = parent[name];
			return child == null ? null : child.InnerText;
		}

		internal static void SetChild(XmlElement parent, string name, string value)
		{
			XmlElement child = parent[name];
			if (child == null)
				child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
			child.InnerText = value;
		}

		// A message file is "<uid>_<flags>.eml". Returns the uid, or -1 for any other file.
		internal static long MessageUid(string fileName, out string flags)
		{
			flags = "";
			long uid;
			string name = Path.GetFileNameWithoutExtension(fileName);
			int sep = name.IndexOf('_');
			if (!fileName.EndsWith(".eml", StringComparison.OrdinalIgnoreCase) || sep <= 0 || !long.TryParse(name.Substring(0, sep), out uid))
				return -1;
			flags = name.Substring(sep + 1);
			return uid;
		}

		// Stores a message as the next uid of the folder, unread (no flags).
		internal static string Deliver(string folder, byte[] content)
		{
			Directory.CreateDirectory(folder);
			long uid = 0;
			string flags;
			foreach (string file in Directory.GetFiles(folder, "*.eml"))
				uid = Math.Max(uid, MessageUid(Path.GetFileName(file), out flags));
			while (true)
			{
				string path = Path.Combine(folder, (++uid) + "_.eml");
				try
				{
					using (FileStream fs = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
						fs.Write(content, 0, content.Length);
					return path;
				}
				catch (IOException) when (File.Exists(path))
				{
					// another writer took this uid: try the next one
				}
			}
		}
	}
}
