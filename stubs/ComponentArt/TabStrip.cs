// Stand-in for the vendor's GarlaZa.Core.ComponentArt.Web.UI.TabStrip, TabStripTab, MultiPage and
// PageView (EditSite.aspx, EditGlobalization.aspx). Markup:
//   <ca:TabStrip ID="tabStripTabs" runat="server" MultiPageId="multiPageTabs">
//     <ca:TabStripTab ID="tab1" runat="server" PageViewId="pageView1" /> ...</ca:TabStrip>
//   <ca:MultiPage ID="multiPageTabs" runat="server">
//     <ca:PageView ID="pageView1" runat="server">...</ca:PageView> ...</ca:MultiPage>
// A tab shows its page view and hides the others in the browser; every page view is in the form.
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	/// <summary>The tabs written inside it, in a row.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class TabStrip : WebControl
	{
		public TabStrip() : base(HtmlTextWriterTag.Div) { }

		public string MultiPageId { get; set; }

		public List<TabStripTab> Tabs
		{
			get { return ChildrenOf<TabStripTab>(this); }
		}

		/// <summary>The child controls of the given type, in their order.</summary>
		internal static List<T> ChildrenOf<T>(Control parent) where T : Control
		{
			List<T> children = new List<T>();
			foreach (Control control in parent.Controls)
				if (control is T)
					children.Add((T)control);
			return children;
		}
	}

	/// <summary>A link that shows the page view named by PageViewId; plain text when disabled.</summary>
	public class TabStripTab : WebControl
	{
		public TabStripTab() : base(HtmlTextWriterTag.Span) { }

		/// <summary>In view state: EditSite sets it on the first request only.</summary>
		public string Text
		{
			get { return (string)ViewState["Text"]; }
			set { ViewState["Text"] = value; }
		}

		public string PageViewId { get; set; }

		protected override void RenderContents(HtmlTextWriter writer)
		{
			TabStrip strip = (TabStrip)Parent;
			MultiPage multiPage = strip.NamingContainer.FindControl(strip.MultiPageId) as MultiPage;
			PageView pageView = NamingContainer.FindControl(PageViewId) as PageView;
			if (!Enabled || multiPage == null || pageView == null)
			{
				writer.WriteEncodedText(Text);
				return;
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "var m=document.getElementById('" + multiPage.ClientID
				+ "');for(var v=m.firstChild;v;v=v.nextSibling)if(v.style)v.style.display=(v.id=='" + pageView.ClientID + "'?'':'none');"
				+ "document.getElementsByName('" + multiPage.UniqueID + "')[0].value=" + multiPage.PageViews.IndexOf(pageView) + ";return false;");
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.WriteEncodedText(Text);
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// The page views written inside it; the one at SelectedIndex shows first. A hidden field named
	/// after it keeps the one shown over a postback.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class MultiPage : WebControl
	{
		public MultiPage() : base(HtmlTextWriterTag.Div) { }

		public int SelectedIndex { get; set; }

		internal List<PageView> PageViews
		{
			get { return TabStrip.ChildrenOf<PageView>(this); }
		}

		protected override void OnLoad(System.EventArgs e)
		{
			int posted;
			if (int.TryParse(Page.Request.Form[UniqueID], out posted))
				SelectedIndex = posted;
			base.OnLoad(e);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedIndex.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			List<PageView> pageViews = PageViews;
			for (int index = 0; index < pageViews.Count; index++)
			{
				if (index != SelectedIndex)
					pageViews[index].Style["display"] = "none";
				pageViews[index].RenderControl(writer);
			}
		}
	}

	/// <summary>One page: its markup in a div.</summary>
	public class PageView : Panel
	{
	}
}
