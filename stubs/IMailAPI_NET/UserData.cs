// Stand-in for the mail server's .NET API (IMailAPI_NET): not the real server's code.
// An account: the folder <MailRoot>/<domain>/<user>/, its properties and preferences in user.xml
// (one element per property) and its auto-responders per mail folder in infomgr.xml.
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace IMailAPI_NET
{
	public class UserData
	{
		private readonly XmlDocument doc;
		private readonly string domain;
		private readonly string topDirectory;
		private string name;

		// userName is "name" or "name@domain"; the account is "name" in the domain of hostName.
		public UserData(string hostName, string userName)
		{
			domain = MailStore.ResolveDomain(hostName);
			name = userName.ToLowerInvariant();
			topDirectory = MailStore.AccountFolder(MailStore.MailRoot, domain, userName);
			doc = new XmlDocument();
			doc.Load(UserFile);
		}

		private string UserFile
		{
			get { return Path.Combine(topDirectory, "user.xml"); }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Domain
		{
			get { return domain; }
		}

		public string TopDirectory
		{
			get { return topDirectory; }
		}

		public string Password
		{
			set { Set("Password", value); }
		}

		// Quota in bytes; 0 = no account quota.
		public double MaxSize
		{
			get { return Convert.ToDouble(Get("MaxSize", "0"), CultureInfo.InvariantCulture); }
		}

		public bool WebAccess { get { return GetBool("WebAccess", true); } }
		public bool EnableWebCalendaring { get { return GetBool("EnableWebCalendaring", true); } }
		public bool DisablePasswordChange { get { return GetBool("DisablePasswordChange", false); } }

		public string FullName { get { return Get("FullName", ""); } set { Set("FullName", value); } }
		public string MailAddress { get { return Get("MailAddress", MailStore.LocalPart(name) + "@" + domain); } set { Set("MailAddress", value); } }
		public string Forward { get { return Get("Forward", ""); } set { Set("Forward", value); } }
		public string Signature { get { return Get("Signature", ""); } set { Set("Signature", value); } }
		public bool VacationEnabled { get { return GetBool("VacationEnabled", false); } set { SetBool("VacationEnabled", value); } }
		public string VacationMessage { get { return Get("VacationMessage", ""); } set { Set("VacationMessage", value); } }

		public string MessageCharSet { get { return Get("MessageCharSet", ""); } set { Set("MessageCharSet", value); } }
		public bool ShowPreviewMessage { get { return GetBool("ShowPreviewMessage", true); } set { SetBool("ShowPreviewMessage", value); } }
		// 0 = new window, 1 = same window
		public int ComposeIn { get { return GetInt("ComposeIn", 0); } set { SetInt("ComposeIn", value); } }
		// 0 = HTML, 1 = plain text
		public int ComposeStyle { get { return GetInt("ComposeStyle", 0); } set { SetInt("ComposeStyle", value); } }
		public bool IncludeAttachments { get { return GetBool("IncludeAttachments", true); } set { SetBool("IncludeAttachments", value); } }
		public bool IncludeOriginalForward { get { return GetBool("IncludeOriginalForward", true); } set { SetBool("IncludeOriginalForward", value); } }
		public bool OriginalReply { get { return GetBool("OriginalReply", true); } set { SetBool("OriginalReply", value); } }
		public bool SaveToSent { get { return GetBool("SaveToSent", true); } set { SetBool("SaveToSent", value); } }
		public bool AddRecipsAsContacts { get { return GetBool("AddRecipsAsContacts", false); } set { SetBool("AddRecipsAsContacts", value); } }
		public bool EnableAutoSuggest { get { return GetBool("EnableAutoSuggest", true); } set { SetBool("EnableAutoSuggest", value); } }
		public bool EnableUsageBar { get { return GetBool("EnableUsageBar", true); } set { SetBool("EnableUsageBar", value); } }
		// 0 = move to Deleted, 1 = purge
		public int DeleteOptions { get { return GetInt("DeleteOptions", 0); } set { SetInt("DeleteOptions", value); } }
		public bool ConfirmDelete { get { return GetBool("ConfirmDelete", true); } set { SetBool("ConfirmDelete", value); } }

		public void SetLastLogInTime()
		{
			Set("LastLogin", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
			MailStore.Save(doc, UserFile);
		}

		public void SaveUser()
		{
			MailStore.Save(doc, UserFile);
		}

		public void SaveXMLPreferences()
		{
			MailStore.Save(doc, UserFile);
		}

		// The auto-responder of a mail folder (IMailFolder names: "INBOX", "INBOX/Work").
		public void EnableInfoMgr(string folder, bool on)
		{
			SetInfoMgrValue(folder, "Enabled", on.ToString());
		}

		public bool IsInfoMgr(string folder)
		{
			string enabled = GetInfoMgrValue(folder, "Enabled");
			return enabled.Length > 0 && Convert.ToBoolean(enabled);
		}

		public void SetInfoMgr(string folder, string message)
		{
			SetInfoMgrValue(folder, "Message", message);
		}

		public string GetInfoMgr(string folder)
		{
			return GetInfoMgrValue(folder, "Message");
		}

		public void SetInfoMgrForward(string folder, string address)
		{
			SetInfoMgrValue(folder, "Forward", address);
		}

		public string GetInfoMgrForward(string folder)
		{
			return GetInfoMgrValue(folder, "Forward");
		}

		private string InfoMgrFile
		{
			get { return Path.Combine(topDirectory, "infomgr.xml"); }
		}

		private static XmlElement FolderElement(XmlDocument infoMgr, string folder, bool create)
		{
			foreach (XmlElement element in infoMgr.DocumentElement.GetElementsByTagName("folder"))
			{
				if (element.GetAttribute("name") == folder)
					return element;
			}
			if (!create)
				return null;
			XmlElement added = (XmlElement)infoMgr.DocumentElement.AppendChild(infoMgr.CreateElement("folder"));
			added.SetAttribute("name", folder);
			return added;
		}

		private string GetInfoMgrValue(string folder, string key)
		{
			XmlElement element = FolderElement(MailStore.Load(InfoMgrFile, "infomgr"), folder, false);
			return element == null ? "" : MailStore.Child(element, key) ?? "";
		}

		private void SetInfoMgrValue(string folder, string key, string value)
		{
			XmlDocument infoMgr = MailStore.Load(InfoMgrFile, "infomgr");
			MailStore.SetChild(FolderElement(infoMgr, folder, true), key, value);
			MailStore.Save(infoMgr, InfoMgrFile);
		}

		private string Get(string key, string fallback)
		{
			return MailStore.Child(doc.DocumentElement, key) ?? fallback;
		}

		private bool GetBool(string key, bool fallback)
		{
			return Convert.ToBoolean(Get(key, fallback.ToString()));
		}

		private int GetInt(string key, int fallback)
		{
			return Convert.ToInt32(Get(key, fallback.ToString()), CultureInfo.InvariantCulture);
		}

		private void Set(string key, string value)
		{
			MailStore.SetChild(doc.DocumentElement, key, value ?? "");
		}

		private void SetBool(string key, bool value)
		{
			Set(key, value.ToString());
		}

		private void SetInt(string key, int value)
		{
			Set(key, value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
