// Stand-in for the vendor's GarlaZa.Core.ComponentArt.Web.UI.Splitter and SplitterPaneContent
// (Default.aspx): the panes, side by side, each holding its markup (the shell's frames).
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	/// <summary>The panes written inside it, in a row.</summary>
	public class Splitter : Panel
	{
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			Style.Value = "display:flex;" + Style.Value;
			base.AddAttributesToRender(writer);
		}
	}

	/// <summary>One pane: its markup in a div.</summary>
	public class SplitterPaneContent : Panel
	{
	}
}
