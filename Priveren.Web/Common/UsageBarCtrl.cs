using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Priveren.Web.Common
{
    /// <summary>
    /// A disk-usage bar: a box filled to Amount percent, with Text as its tooltip. The markup is the
    /// same for every browser; Browser keeps the name the page passes.
    /// </summary>
    public class UsageBarCtrl : WebControl
    {
        public UsageBarCtrl() : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>The tooltip text (amount used and limit).</summary>
        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        /// <summary>Percent used.</summary>
        public int Amount
        {
            get { object o = ViewState["Amount"]; return o == null ? 0 : (int)o; }
            set { ViewState["Amount"] = value; }
        }

        /// <summary>The requesting browser's name.</summary>
        public string Browser
        {
            get { return (string)ViewState["Browser"] ?? string.Empty; }
            set { ViewState["Browser"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Text);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.IsEmpty ? "100px" : Width.ToString(CultureInfo.InvariantCulture));
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.IsEmpty ? "8px" : Height.ToString(CultureInfo.InvariantCulture));
            writer.AddStyleAttribute("border", "1px solid #808080");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int fill = Math.Max(0, Math.Min(100, Amount));
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, fill.ToString(CultureInfo.InvariantCulture) + "%");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
            writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#3366cc");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
        }
    }
}
