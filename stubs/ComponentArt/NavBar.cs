// Stand-in for the vendor's GarlaZa.Core.ComponentArt.Web.UI.BaseNavigator, NavBar, NavBarItem,
// NavigationCustomTemplate and NavigationTemplateContainer (MenuControl.ascx): a bar of items, each
// a heading link over its sub-items; a sub-item with a ServerTemplateId shows that server template,
// instantiated in a NavigationTemplateContainer (DataItem = the sub-item) and data-bound.
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	/// <summary>What the navigators share: the window their links open in.</summary>
	public abstract class BaseNavigator : WebControl
	{
		protected BaseNavigator() : base(HtmlTextWriterTag.Div) { }

		public string DefaultTarget { get; set; }

		internal static void RenderLink(HtmlTextWriter writer, string text, string url, string target, string imageUrl)
		{
			if (imageUrl != null)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			if (url != null)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
				if (target != null)
					writer.AddAttribute(HtmlTextWriterAttribute.Target, target);
			}
			writer.RenderBeginTag(url != null ? HtmlTextWriterTag.A : HtmlTextWriterTag.Span);
			writer.WriteEncodedText(text ?? "");
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// Markup: &lt;ca:NavBar ID="x" runat="server"&gt;&lt;ServerTemplates&gt;&lt;ca:NavigationCustomTemplate
	/// ID="T"&gt;&lt;Template&gt;...&lt;/Template&gt;&lt;/ca:NavigationCustomTemplate&gt;&lt;/ServerTemplates&gt;&lt;/ca:NavBar&gt;
	/// </summary>
	public class NavBar : BaseNavigator
	{
		private readonly List<NavBarItem> m_items = new List<NavBarItem>();
		private readonly List<NavigationCustomTemplate> m_serverTemplates = new List<NavigationCustomTemplate>();
		private readonly Dictionary<NavBarItem, NavigationTemplateContainer> m_containers = new Dictionary<NavBarItem, NavigationTemplateContainer>();

		public List<NavBarItem> Items
		{
			get { return m_items; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public List<NavigationCustomTemplate> ServerTemplates
		{
			get { return m_serverTemplates; }
		}

		/// <summary>The items are added in Load, so their templates are instantiated and bound here.</summary>
		protected override void OnPreRender(System.EventArgs e)
		{
			foreach (NavBarItem item in m_items)
				foreach (NavBarItem subitem in item.Items)
				{
					NavigationCustomTemplate template = m_serverTemplates.Find(t => t.ID == subitem.ServerTemplateId);
					if (template == null)
						continue;
					NavigationTemplateContainer container = new NavigationTemplateContainer(subitem);
					template.Template.InstantiateIn(container);
					Controls.Add(container);
					container.DataBind();
					m_containers[subitem] = container;
				}
			base.OnPreRender(e);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (NavBarItem item in m_items)
			{
				if (item.Expanded)
					writer.AddAttribute("open", "open");
				if (item.ID != null)
					writer.AddAttribute(HtmlTextWriterAttribute.Id, item.ID);
				writer.RenderBeginTag("details");
				if (item.ClientSideCommand != null)
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, item.ClientSideCommand);
				writer.RenderBeginTag("summary");
				RenderLink(writer, item.Text, item.NavigateUrl, item.Target ?? DefaultTarget, item.Look.LeftIconUrl);
				writer.RenderEndTag();
				foreach (NavBarItem subitem in item.Items)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, subitem.LookId ?? item.DefaultSubItemLookId);
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					NavigationTemplateContainer container;
					if (m_containers.TryGetValue(subitem, out container))
						container.RenderControl(writer);
					else if (subitem.Text != null)
						RenderLink(writer, subitem.Text, subitem.NavigateUrl, subitem.Target ?? DefaultTarget, subitem.Look.LeftIconUrl);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
		}
	}

	public class NavBarItem
	{
		private readonly List<NavBarItem> m_items = new List<NavBarItem>();
		private readonly ItemLook m_look = new ItemLook();

		public string ID { get; set; }
		public string Text { get; set; }
		public string Target { get; set; }
		public string ClientSideCommand { get; set; }
		public string NavigateUrl { get; set; }
		public string Value { get; set; }
		public string ServerTemplateId { get; set; }
		public string LookId { get; set; }
		public string DefaultSubItemLookId { get; set; }
		public bool Expanded { get; set; }

		public ItemLook Look
		{
			get { return m_look; }
		}

		public List<NavBarItem> Items
		{
			get { return m_items; }
		}
	}

	public class ItemLook
	{
		public string LeftIconUrl { get; set; }
	}

	/// <summary>A named server template of a NavBar.</summary>
	[ParseChildren(true)]
	public class NavigationCustomTemplate : Control
	{
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(NavigationTemplateContainer))]
		public ITemplate Template { get; set; }
	}

	/// <summary>Holds one instance of a server template; DataItem is the item it shows.</summary>
	public class NavigationTemplateContainer : Control, INamingContainer, IDataItemContainer
	{
		private readonly object m_dataItem;

		public NavigationTemplateContainer(object dataItem)
		{
			m_dataItem = dataItem;
		}

		public object DataItem
		{
			get { return m_dataItem; }
		}

		int IDataItemContainer.DataItemIndex
		{
			get { return 0; }
		}

		int IDataItemContainer.DisplayIndex
		{
			get { return 0; }
		}
	}
}
