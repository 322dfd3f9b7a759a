// Stand-in for the mail server's .NET API (IMailAPI_NET): not the real server's code.
// The account's mail rules, kept in rules.xml in the account folder. Only stored and edited here:
// the stand-in applies no rules to incoming mail.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace IMailAPI_NET
{
	public class RulesCollection
	{
		private readonly string file;
		private readonly ArrayList rules = new ArrayList();

		public RulesCollection(string user, string domain)
		{
			file = Path.Combine(MailStore.AccountFolder(user, domain), "rules.xml");
			XmlDocument doc = MailStore.Load(file, "rules");
			foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("rule"))
				rules.Add(new Rules(element));
		}

		public int RulesCount
		{
			get { return rules.Count; }
		}

		// The rule at that position, or null.
		public Rules this[int index]
		{
			get { return index >= 0 && index < rules.Count ? (Rules)rules[index] : null; }
		}

		// Appends an empty rule and returns its position.
		public int AddRule()
		{
			return rules.Add(new Rules(null));
		}

		public void Remove(int index)
		{
			rules.RemoveAt(index);
		}

		// Moving the first rule up or the last one down leaves the order as it is.
		public void MoveUp(int index)
		{
			if (index > 0)
				Swap(index - 1, index);
		}

		public void MoveDown(int index)
		{
			if (index < rules.Count - 1)
				Swap(index, index + 1);
		}

		private void Swap(int a, int b)
		{
			object rule = rules[a];
			rules[a] = rules[b];
			rules[b] = rule;
		}

		public void SaveRules()
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("rules"));
			foreach (Rules rule in rules)
				rule.Write(doc.DocumentElement);
			MailStore.Save(doc, file);
		}
	}

	// One rule: its elements in order, conditions with AND or OR elements between them.
	public class Rules
	{
		private readonly ArrayList elements = new ArrayList();
		private string name = "";
		private string action = "";
		private string destination = "";

		internal Rules(XmlElement element)
		{
			if (element == null)
				return;
			name = element.GetAttribute("name");
			action = element.GetAttribute("action");
			destination = element.GetAttribute("destination");
			foreach (XmlElement child in element.GetElementsByTagName("element"))
				elements.Add(new RuleElement(child));
		}

		internal void Write(XmlElement parent)
		{
			XmlElement element = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("rule"));
			element.SetAttribute("name", name);
			element.SetAttribute("action", action);
			element.SetAttribute("destination", destination);
			foreach (RuleElement ruleElement in elements)
				ruleElement.Write(element);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		// Move, Forward, Delete, Copy or Bounce
		public string Action
		{
			get { return action; }
			set { action = value; }
		}

		// A mail folder ("main" is the inbox) or an address.
		public string Destination
		{
			get { return destination; }
			set { destination = value; }
		}

		public ArrayList ElementArray
		{
			get { return elements; }
		}

		public int ElementCount
		{
			get { return elements.Count; }
		}

		// A condition; returns its index in ElementArray.
		public int AddElement()
		{
			return elements.Add(new RuleElement(null));
		}

		public int AddANDElement()
		{
			RuleElement element = new RuleElement(null);
			element.and = true;
			return elements.Add(element);
		}

		public int AddORElement()
		{
			RuleElement element = new RuleElement(null);
			element.or = true;
			return elements.Add(element);
		}

		// The elements in words, e.g. From contains "x" AND Subject does not contain "y".
		public string ConditionString
		{
			get
			{
				StringBuilder text = new StringBuilder();
				foreach (RuleElement element in elements)
				{
					if (text.Length > 0)
						text.Append(' ');
					if (element.AND)
						text.Append("AND");
					else if (element.OR)
						text.Append("OR");
					else
					{
						text.Append(LocationName(element.SearchLocation));
						text.Append(element.Contains ? " contains \"" : " does not contain \"");
						text.Append(element.SearchText);
						text.Append('"');
						if (element.MatchCase)
							text.Append(" (match case)");
					}
				}
				return text.ToString();
			}
		}

		private static string LocationName(string location)
		{
			switch (location)
			{
				case "F": return "From";
				case "S": return "Subject";
				case "N": return "Sender";
				case "T": return "To";
				case "B": return "Body";
				case "H": return "Header";
				default: return location;
			}
		}
	}

	// A condition (where to search, what for) or an AND / OR between two conditions.
	public class RuleElement
	{
		internal bool and;
		internal bool or;
		private string location = "";
		private bool contains = true;
		private bool matchCase;
		private string searchText = "";

		internal RuleElement(XmlElement element)
		{
			if (element == null)
				return;
			and = element.GetAttribute("and") == bool.TrueString;
			or = element.GetAttribute("or") == bool.TrueString;
			location = element.GetAttribute("location");
			contains = element.GetAttribute("contains") == bool.TrueString;
			matchCase = element.GetAttribute("matchcase") == bool.TrueString;
			searchText = element.GetAttribute("text");
		}

		internal void Write(XmlElement parent)
		{
			XmlElement element = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("element"));
			element.SetAttribute("and", and.ToString());
			element.SetAttribute("or", or.ToString());
			element.SetAttribute("location", location);
			element.SetAttribute("contains", contains.ToString());
			element.SetAttribute("matchcase", matchCase.ToString());
			element.SetAttribute("text", searchText);
		}

		public bool AND
		{
			get { return and; }
		}

		public bool OR
		{
			get { return or; }
		}

		// "F" from, "S" subject, "N" sender, "T" to, "B" body, "H" header
		public string SearchLocation
		{
			get { return location; }
		}

		public bool From { set { SetLocation("F", value); } }
		public bool Subject { set { SetLocation("S", value); } }
		public bool Sender { set { SetLocation("N", value); } }
		public bool To { set { SetLocation("T", value); } }
		public bool Body { set { SetLocation("B", value); } }
		public bool Header { set { SetLocation("H", value); } }

		private void SetLocation(string code, bool on)
		{
			if (on)
				location = code;
		}

		public bool Contains
		{
			get { return contains; }
			set { contains = value; }
		}

		public bool MatchCase
		{
			get { return matchCase; }
			set { matchCase = value; }
		}

		public string SearchText
		{
			get { return searchText; }
			set { searchText = value; }
		}
	}
}
