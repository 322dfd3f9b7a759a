using System.Web.UI.WebControls;

namespace Priveren.Web.Common
{
    /// <summary>The pages' command link (toolbar and dialog buttons): a LinkButton with its Click event.</summary>
    public class ImageLinkButton : LinkButton
    {
    }
}
