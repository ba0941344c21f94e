// Stand-in for the vendor's GarlaZa.Core.ComponentArt.Web.UI.TreeView and TreeViewNode
// (MenuControl.ascx): a tree of links (nested lists), each opening in DefaultTarget.
using System.Collections.Generic;
using System.Web.UI;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	public class TreeView : BaseNavigator
	{
		private readonly List<TreeViewNode> m_nodes = new List<TreeViewNode>();

		public List<TreeViewNode> Nodes
		{
			get { return m_nodes; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, m_nodes);
		}

		private void RenderNodes(HtmlTextWriter writer, List<TreeViewNode> nodes)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (TreeViewNode node in nodes)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (node.Nodes.Count > 0)
				{
					if (node.Expanded)
						writer.AddAttribute("open", "open");
					writer.RenderBeginTag("details");
					writer.RenderBeginTag("summary");
					RenderLink(writer, node.Text, node.NavigateUrl, DefaultTarget, node.ImageUrl);
					writer.RenderEndTag();
					RenderNodes(writer, node.Nodes);
					writer.RenderEndTag();
				}
				else
					RenderLink(writer, node.Text, node.NavigateUrl, DefaultTarget, node.ImageUrl);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}

	public class TreeViewNode
	{
		private readonly List<TreeViewNode> m_nodes = new List<TreeViewNode>();

		public string Text { get; set; }
		public string NavigateUrl { get; set; }
		public string ImageUrl { get; set; }
		public bool Expanded { get; set; }

		public List<TreeViewNode> Nodes
		{
			get { return m_nodes; }
		}
	}
}
