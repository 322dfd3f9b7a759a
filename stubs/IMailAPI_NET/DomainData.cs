// Stand-in for the mail server's .NET API (IMailAPI_NET): not the real server's code.
// A mail domain: the folder <MailRoot>/<domain>/ with its settings in domain.xml.
using System;
using System.IO;
using System.Xml;

namespace IMailAPI_NET
{
	public class DomainData
	{
		private readonly string folder;
		private readonly string hostName;
		private readonly double maxSize;

		// The domain of that name in the mail root, else the DefaultDomain setting.
		public DomainData(string hostName)
		{
			this.hostName = MailStore.ResolveDomain(hostName);
			folder = Path.Combine(MailStore.MailRoot, this.hostName);
			XmlDocument doc = MailStore.Load(Path.Combine(folder, "domain.xml"), "domain");
			string size = MailStore.Child(doc.DocumentElement, "MaxSize");
			maxSize = string.IsNullOrEmpty(size) ? 0 : Convert.ToDouble(size, System.Globalization.CultureInfo.InvariantCulture);
		}

		public string HostName
		{
			get { return hostName; }
		}

		// Quota in bytes; 0 = no limit.
		public double MaxSize
		{
			get { return maxSize; }
		}

		// "name" or "name@domain" with the account's stored password.
		public bool IsAuthorizedUser(string user, string password)
		{
			string file = Path.Combine(MailStore.AccountFolder(MailStore.MailRoot, hostName, user), "user.xml");
			if (!File.Exists(file))
				return false;
			XmlDocument doc = MailStore.Load(file, "user");
			return string.Equals(MailStore.Child(doc.DocumentElement, "Password") ?? "", password, StringComparison.Ordinal);
		}
	}
}
