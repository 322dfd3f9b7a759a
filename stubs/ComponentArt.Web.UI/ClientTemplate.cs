// Stand-in for ComponentArt.Web.UI.ClientTemplate, the outside UI suite's client-side template.
// The pages only declare them (LoadingFeedbackTemplate, SliderTemplate_Client, ScrollPopupTemplate):
// the control keeps its markup content as child controls and renders nothing.
using System.Web.UI;

namespace ComponentArt.Web.UI
{
	[ParseChildren(false)]
	public class ClientTemplate : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
		}
	}
}
