// The mail rule pages (Rules.aspx, RulesAdd.aspx, RulesAction.aspx) through the started host.
// A save posts XMLRule as RulesAdd.aspx's BuildXML writes it; moves and deletes post to RulesAction.aspx
// as the Rules page's CallActionPage does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using Priveren.Web.Resources;
using Priveren.Web.Tests.Pages;
using Xunit;

namespace Priveren.Web.Tests.RulePages
{
	[Collection(HostCollection.Name)]
	public class RulePageTests
	{
		private readonly HostFixture host;

		public RulePageTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void NewRuleIsListedWithItsConditionsAndCanBeEdited()
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn();
			Save(b, "RulesAdd.aspx", RuleXml(-1, "0", "Archive", "Bills & <more>",
				Condition("RulesSubjectText", true, false, "invoice"), "AND", Condition("RulesFromAddress", false, true, "a&amp;b")));
			Assert.EndsWith("/Rules.aspx", b.Url.AbsolutePath);
			// The name reaches the page as text, not markup.
			KeyValuePair<string, string[]> rule = Rows(b.Html).Single(r => r.Value[1] == "Bills &amp; &lt;more&gt;");
			Assert.Equal(new[] { ResourceText.GetString("RulesActionOption0"), "Archive" }, new[] { rule.Value[2], rule.Value[4] });
			Assert.Equal("Subject contains \"invoice\" AND From does not contain \"a&b\" (match case)", Decoded(rule.Value[3]));

			// The edit page shows the rule; the text comes back as it was stored.
			string edit = "RulesAdd.aspx?id=" + rule.Key;
			b.Get(edit);
			Assert.Equal("Bills & <more>", Browser.Field(b.Html, "txtRuleName"));
			Assert.Equal(new[] { "1", "", "", "AND", "" }, Rows(b.Html)[1].Value);
			Assert.Equal("a&b", WebUtility.HtmlDecode(Rows(b.Html)[2].Value[3]));
			Save(b, edit, RuleXml(int.Parse(rule.Key), "0", "Inbox", "Bills", Condition("RulesBody", true, false, "a&amp;b"), "OR", Condition("RulesToAddress", true, false, "me")));
			rule = Rows(b.Html).Single(r => r.Key == rule.Key);
			Assert.Equal(new[] { "Bills", "Body contains \"a&b\" OR To contains \"me\"", "main" },
				new[] { rule.Value[1], Decoded(rule.Value[3]), rule.Value[4] });
		}

		[Fact]
		public void RulesMoveUpAndDownAndAreDeleted()
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn();
			Save(b, "RulesAdd.aspx", RuleXml(-1, "2", "", "First", Condition("RulesSender", true, false, "x")));
			Save(b, "RulesAdd.aspx", RuleXml(-1, "1", "you@example.com", "Second", Condition("RulesSender", true, false, "y")));
			int second = Names(b).IndexOf("Second");
			Assert.Equal("First", Names(b)[second - 1]);

			Assert.Equal("<xml><result>success</result></xml>", Action(b, "moveup", second));
			Assert.Equal(new[] { "Second", "First" }, Names(b).Skip(second - 1).Take(2));
			Assert.Equal("", b.Ajax("RulesAction.aspx", "Rules.aspx", new Dictionary<string, string> { { "action", "movedown" }, { "id", (second - 1).ToString() }, { "sectoken", "wrong" } }));
			Assert.Equal(new[] { "Second", "First" }, Names(b).Skip(second - 1).Take(2));
			Action(b, "movedown", second - 1);
			Assert.Equal(new[] { "First", "Second" }, Names(b).Skip(second - 1).Take(2));

			Action(b, "delete", second);
			Action(b, "delete", second - 1);
			Assert.DoesNotContain("First", Names(b));
			Assert.DoesNotContain("Second", Names(b));
		}

		[Fact]
		public void SaveChecksAnswerWithTheirMessages()
		{
			Browser b = new Browser(host.BaseUrl);
			b.SignIn();
			int count = Rows(b.Get("Rules.aspx")).Count;
			string[] one = { Condition("RulesSubjectText", true, false, "z") };
			Assert.Equal(ResourceText.GetString("RuleNameError"), Error(b, "lblError1", RuleXml(-1, "0", "Archive", "", one)));
			// The next save on the same page shows its own error only.
			b.Submit(new Dictionary<string, string> { { "XMLRule", RuleXml(-1, "0", "Archive", "x", one[0], "AND") } }, "lnkSave");
			Assert.Equal("", Browser.Text(b.Html, "lblError1"));
			Assert.Equal(ResourceText.GetString("RuleAddAnotherCondition"), Browser.Text(b.Html, "lblError2"));
			Assert.Equal(ResourceText.GetString("RuleMailboxInvalid"), Error(b, "lblError3", RuleXml(-1, "0", "me@example.com", "x", one)));
			Assert.Equal(ResourceText.GetString("RuleEmailBlank"), Error(b, "lblError3", RuleXml(-1, "1", "", "x", one)));
			Assert.Equal(ResourceText.GetString("RuleEmailInvalid"), Error(b, "lblError3", RuleXml(-1, "3", "Archive", "x", one)));
			Assert.Equal(count, Rows(b.Get("Rules.aspx")).Count);
		}

		/// <summary>The Conditions cell's text as the browser shows it.</summary>
		private static string Decoded(string cell)
		{
			return WebUtility.HtmlDecode(cell);
		}

		/// <summary>A condition row as BuildXML writes it: localized field, comparison and match case, and the
		/// search text as the grid cell holds it (HTML-encoded once), URL-encoded.</summary>
		private static string Condition(string fieldKey, bool contains, bool matchCase, string text)
		{
			return string.Format("<row andor=\"0\" field=\"{0}\" compare=\"{1}\" match=\"{2}\" searchtext=\"{3}\"/>",
				Attr(ResourceText.GetString(fieldKey)), Attr(ResourceText.GetString(contains ? "bContainsOption0" : "bContainsOption1")),
				Attr(ResourceText.GetString(matchCase ? "txtYes" : "txtNo")), Attr(Uri.EscapeDataString(text)));
		}

		/// <summary>The XMLRule field; a row that is "AND" or "OR" is a conjunction row.</summary>
		private static string RuleXml(int id, string action, string target, string name, params string[] rows)
		{
			return string.Format("<rule numrows=\"{0}\" id=\"{1}\" action=\"{2}\" target=\"{3}\" name=\"{4}\">", rows.Length, id, action, Attr(target), Attr(Uri.EscapeDataString(name)))
				+ string.Concat(rows.Select(r => r.StartsWith("<") ? r : "<row andor=\"1\" field=\"\" compare=\"\" match=\"\" searchtext=\"" + r + "\"/>")) + "</rule>";
		}

		private static string Attr(string text)
		{
			return WebUtility.HtmlEncode(text);
		}

		private static void Save(Browser b, string page, string xml)
		{
			b.Get(page);
			b.Submit(new Dictionary<string, string> { { "XMLRule", xml } }, "lnkSave");
		}

		/// <summary>Saves a rule that a check refuses; returns the message in the label.</summary>
		private static string Error(Browser b, string label, string xml)
		{
			Save(b, "RulesAdd.aspx", xml);
			Assert.EndsWith("/RulesAdd.aspx", b.Url.AbsolutePath);
			return Browser.Text(b.Html, label);
		}

		/// <summary>Posts an action from the Rules page; returns the reply and leaves the list loaded again.</summary>
		private static string Action(Browser b, string action, int id)
		{
			b.Get("Rules.aspx");
			string reply = b.Ajax("RulesAction.aspx", "Rules.aspx", new Dictionary<string, string> { { "action", action }, { "id", id.ToString() } });
			b.Get("Rules.aspx");
			return reply.Trim();
		}

		private static List<string> Names(Browser b)
		{
			return Rows(b.Get("Rules.aspx")).Select(r => WebUtility.HtmlDecode(r.Value[1])).ToList();
		}

		/// <summary>The grid's rows: data-key and the cells' HTML.</summary>
		private static List<KeyValuePair<string, string[]>> Rows(string html)
		{
			return Regex.Matches(html, "<tr data-key=\"([^\"]*)\">(.*?)</tr>").Cast<Match>()
				.Select(m => new KeyValuePair<string, string[]>(m.Groups[1].Value,
					Regex.Matches(m.Groups[2].Value, "<td[^>]*>(.*?)</td>").Cast<Match>().Select(c => c.Groups[1].Value).ToArray()))
				.ToList();
		}
	}
}
