/*
 * User control for the Site tab of a site editor. It shows a site's name, culture and aliases,
 * lets the user add and remove aliases, and returns the edited values through read-only
 * properties. The host must call InitializeTabPage with the site on every request. On the first
 * request it fills the culture list before loading the site, so the site's culture can be
 * selected. Between postbacks, alias edits exist only in the list box, and the Alias property
 * builds a new collection from it each time it is read.
 */
namespace GarlaZa.Core.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using GarlaZa.Core.Globalization;
	using GarlaZa.Core.Modules;

	public class EditSiteTabPageSettings : System.Web.UI.UserControl
	{
		// "Site" tabpage
		protected System.Web.UI.WebControls.Panel panelSite;
		protected System.Web.UI.WebControls.Label labelSiteName;
		protected System.Web.UI.WebControls.TextBox textBoxSiteName;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorSiteName;
		protected System.Web.UI.WebControls.Label labelSiteCulture;
		protected System.Web.UI.WebControls.DropDownList dropDownListCulture;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorSiteCulture;
		protected System.Web.UI.WebControls.Label labelAlias;
		protected System.Web.UI.WebControls.TextBox textBoxAddAlias;
		protected System.Web.UI.WebControls.Button buttonAddAlias;
		protected System.Web.UI.WebControls.ListBox listBoxAlias;
		protected System.Web.UI.WebControls.LinkButton linkButtonRemoveAlias;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnAccessDeniedPageId;

		// private members
		private Site m_site;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
				InitializeGlobalization();
		}

		/// <summary>
		/// Lists every culture the framework knows, sorted by English name through ObjectComparer.
		/// Each item's value is the culture name, which SiteCulture later turns back into a
		/// CultureInfo.
		/// </summary>
		private void BindCultures()
		{
			System.Globalization.CultureInfo[] cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);
			Array.Sort(cultures, new ObjectComparer(new string[] {"EnglishName"}));
			this.dropDownListCulture.DataTextField = "EnglishName";
			this.dropDownListCulture.DataValueField = "Name";
			this.dropDownListCulture.DataSource = cultures;
			this.dropDownListCulture.DataBind();
		}

		private void InitializeGlobalization()
		{
			this.labelSiteName.Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.labelSiteName");
			this.labelSiteCulture.Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.labelSiteCulture");
			this.labelAlias.Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.labelAlias");
			this.buttonAddAlias.Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.buttonAddAlias");
		}

		public void InitializeTabPage(Site site)
		{
			this.m_site = site;
			if (!IsPostBack)
			{
				// Cultures must be bound first, because LoadSite selects the site's culture by
				// finding its name among these items.
				this.BindCultures();
				LoadSite(site);
			}
		}

		private void LoadSite(Site site)
		{
			string strDocumentNone = GlobalizationHandler.GetTranslation("GarlaZa.Site.DocumentNone");
			this.textBoxSiteName.Text = site.Name;
			this.listBoxAlias.DataTextField = "DomainAddress";
			this.listBoxAlias.DataValueField = "DomainAddress";
			this.listBoxAlias.DataSource = site.Alias;
			this.listBoxAlias.DataBind();
			// If the site's culture name is not among the items, nothing is marked selected and
			// the drop-down keeps its default selection.
			if (this.dropDownListCulture.Items.FindByValue(site.Culture.Name) != null)
				this.dropDownListCulture.Items.FindByValue(site.Culture.Name).Selected = true;
		}
		#region public properties

		public string SiteName
		{
			get {return this.textBoxSiteName.Text;}
		}

		public System.Globalization.CultureInfo SiteCulture
		{
			get 
			{
				// Returns null only when the list has no items. Otherwise the value is a culture
				// name that BindCultures put there.
				if (this.dropDownListCulture.SelectedItem != null)
					return new System.Globalization.CultureInfo(this.dropDownListCulture.SelectedItem.Value);
				else
					return null;
			}
		}

		public SiteAliasCollection Alias
		{
			get
			{
				// A new collection is built on every read, so changes to the returned object do
				// not reach the list box.
				SiteAliasCollection aliasList = new SiteAliasCollection();
				foreach (ListItem li in this.listBoxAlias.Items)
					aliasList.Add(new SiteAlias(li.Value));
				return aliasList;
			}
		}

		#endregion
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		protected void buttonAddAlias_Click(object sender, System.EventArgs e)
		{
			// The alias is trimmed and lower-cased before the duplicate check, so " ABC " and
			// "abc" count as one entry. An empty entry is ignored, and the text box is cleared in
			// every case.
			string alias = this.textBoxAddAlias.Text.Trim().ToLower();
			if (alias != "" && this.listBoxAlias.Items.FindByValue(alias) == null)
				this.listBoxAlias.Items.Add(alias);
			this.textBoxAddAlias.Text = "";
		}

		protected void linkButtonRemoveAlias_Click(object sender, System.EventArgs e)
		{
			if (this.listBoxAlias.SelectedItem != null)
				this.listBoxAlias.Items.Remove(this.listBoxAlias.SelectedItem);
		}
	}
}
