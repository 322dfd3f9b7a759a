using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using IMailAPI_NET;

namespace Priveren.Web.Mail
{
	/// <summary>A mailbox address: a display name (maybe "") and an address.</summary>
	public class NimAddress : IAddress
	{
		private static readonly Regex AddrSpec = new Regex(
			@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)*$");
		private static readonly char[] Specials = "()<>[]:;@\\,.\"".ToCharArray();

		private string displayName;
		private string emailAddress;
		private string charSet;

		/// <param name="charSet">The charset for the display name in a message header; null for the message's.</param>
		public NimAddress(string displayName, string emailAddress, string charSet)
		{
			this.displayName = displayName ?? "";
			this.emailAddress = emailAddress ?? "";
			this.charSet = charSet;
		}

		public string DisplayName
		{
			get { return displayName; }
		}

		public string EmailAddress
		{
			get { return emailAddress; }
		}

		public string CharSet
		{
			get { return charSet; }
		}

		/// <summary>"Name &lt;addr&gt;" (the name quoted when it holds specials or a space), or the address alone.</summary>
		public override string ToString()
		{
			if (displayName.Length == 0)
			{
				return emailAddress;
			}
			string name = displayName;
			if (name.IndexOfAny(Specials) >= 0 || name.IndexOf(' ') >= 0)
			{
				name = "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			}
			return name + " <" + emailAddress + ">";
		}

		/// <summary>The account's sender address: its full name and mail address.</summary>
		public static NimAddress BuildFromAddress(UserData user, string charSet)
		{
			return new NimAddress(user.FullName, user.MailAddress, charSet);
		}

		/// <summary>
		/// Splits a list of addresses ("a@b.c, Name &lt;d@e.f&gt;; \"Last, First\" &lt;g@h.i&gt;") on commas
		/// and semicolons outside quotes. Nothing is checked: an entry that is not an address comes back
		/// as a NimAddress whose EmailAddress is the entry's text (see ValidateAddressSpec).
		/// </summary>
		public static ArrayList ParseAddressList(string list, string charSet)
		{
			ArrayList result = new ArrayList();
			StringBuilder item = new StringBuilder();
			bool quoted = false;
			foreach (char c in list + ",")
			{
				if (c == '"')
				{
					quoted = !quoted;
				}
				if ((c == ',' || c == ';') && !quoted)
				{
					string entry = item.ToString().Trim();
					item.Length = 0;
					if (entry.Length > 0)
					{
						result.Add(ParseAddress(entry, charSet));
					}
					continue;
				}
				item.Append(c);
			}
			return result;
		}

		private static NimAddress ParseAddress(string entry, string charSet)
		{
			int open = entry.LastIndexOf('<');
			if (open < 0 || !entry.EndsWith(">"))
			{
				return new NimAddress("", entry, charSet);
			}
			string name = entry.Substring(0, open).Trim();
			if (name.Length >= 2 && name.StartsWith("\"") && name.EndsWith("\""))
			{
				name = Regex.Replace(name.Substring(1, name.Length - 2), @"\\(.)", "$1");
			}
			return new NimAddress(name, entry.Substring(open + 1, entry.Length - open - 2).Trim(), charSet);
		}

		/// <summary>True when the text is a plain address (local-part@domain, dot-atoms).</summary>
		public static bool ValidateAddressSpec(string address)
		{
			return address != null && AddrSpec.IsMatch(address);
		}
	}
}
