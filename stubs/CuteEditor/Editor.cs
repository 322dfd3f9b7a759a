// Stand-in for CuteEditor.Editor, the outside rich-text (HTML) editor control. Written from its caller
// (ComposeMessageCE): a <textarea> that holds the HTML in Text and posts it back; PlainText is Text
// without its tags, with <br> and <p> turned into line breaks and entities decoded.
// CustomCulture, ShowTagSelector, ConfigurationPath and BreakElement are accepted and kept.
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CuteEditor
{
	public class Editor : WebControl, IPostBackDataHandler
	{
		public Editor() : base(HtmlTextWriterTag.Textarea)
		{
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		public string PlainText
		{
			get
			{
				string text = Regex.Replace(Text, @"<br\s*/?>|<p(\s[^>]*)?>", "\r\n", RegexOptions.IgnoreCase);
				text = Regex.Replace(text, @"<[^>]*>", string.Empty);
				return HttpUtility.HtmlDecode(text);
			}
		}

		public string CustomCulture { get; set; }

		public bool ShowTagSelector { get; set; }

		public string ConfigurationPath { get; set; }

		public BreakElement BreakElement { get; set; }

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// A browser drops one newline right after <textarea>: write one so a leading newline in Text survives.
			writer.Write("\r\n");
			writer.Write(HttpUtility.HtmlEncode(Text));
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null || posted == Text)
			{
				return false;
			}
			Text = posted;
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
		}
	}

	/// <summary>The element the editor puts in for a line break.</summary>
	public enum BreakElement
	{
		BR,
		P
	}
}
