/*
 * Admin page showing the active license: the holder, issue and expiry dates, site and user limits,
 * IP restrictions and licensed products. A limit is shown as a number, or as an unlimited label
 * when it is zero or less. Cells get the licenseWarning class when usage goes above 90% or an
 * expiry falls within a week. Product entries are filled by the ItemDataBound handler attached in
 * InitializeComponent, which runs during OnInit, before Page_Load binds the list.
 */
namespace GarlaZa.Core.Web.Torletia.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using GarlaZa.Core.Licensing;
	using GarlaZa.Core.Modules;
	using GarlaZa.Security;
	using Settings = GarlaZa.Core.Settings;
	using GarlaZa.Core.Modules.Security;

	public class ActiveLicense : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label labelIssuedTo;
		protected System.Web.UI.WebControls.Label labelIssued;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdMaxSites;
		protected System.Web.UI.WebControls.Label labelMaxNumSites;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdMaxUsers;
		protected System.Web.UI.WebControls.Label labelMaxNumUsers;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdExpires;
		protected System.Web.UI.WebControls.Label labelExpires;
		protected System.Web.UI.WebControls.Label labelIPs;
		protected System.Web.UI.WebControls.DataList dataListLicensedProducts;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.labelIssuedTo.Text = LicenseProvider.ActiveLicense.IssuedTo;
			this.labelIssued.Text = LicenseProvider.ActiveLicense.Issued.ToShortDateString();
			// DateTime.MinValue marks a license that never expires.
			if (LicenseProvider.ActiveLicense.Expires != System.DateTime.MinValue)
				this.labelExpires.Text = LicenseProvider.ActiveLicense.Expires.ToShortDateString();
			else
				this.labelExpires.Text = Globalization.GlobalizationHandler.GetTranslation("GarlaZa.Licensing.Never");

			if (LicenseProvider.ActiveLicense.MaxNumSites > 0)
			{
				this.labelMaxNumSites.Text = LicenseProvider.ActiveLicense.MaxNumSites.ToString();
				int siteCount = SiteHandler.GetSiteList().Count;
				if (siteCount > 0)
				{
					// The float cast keeps the division from being integer division. With a limit
					// of 10, 10 sites give 100 and the cell is flagged, while 9 sites give 90,
					// which is not above 90, so the cell is not flagged.
					float useFactor = (float)siteCount / LicenseProvider.ActiveLicense.MaxNumSites * 100;
					if (useFactor > 90)
						this.tdMaxSites.Attributes.Add("class", "td licenseWarning");
				}
			}
			else
				this.labelMaxNumSites.Text = Globalization.GlobalizationHandler.GetTranslation("GarlaZa.Licensing.Unlimited");

			if (LicenseProvider.ActiveLicense.MaxNumUsers > 0)
			{
				this.labelMaxNumUsers.Text = LicenseProvider.ActiveLicense.MaxNumUsers.ToString();
				if (Settings.DefaultSecurity.UserCount > 0)
				{
					float useFactor = (float)Settings.DefaultSecurity.UserCount / LicenseProvider.ActiveLicense.MaxNumUsers * 100;
					if (useFactor > 90)
						this.tdMaxUsers.Attributes.Add("class", "td licenseWarning");
				}
			}
			else
				this.labelMaxNumUsers.Text = Globalization.GlobalizationHandler.GetTranslation("GarlaZa.Licensing.Unlimited");

			if (LicenseProvider.ActiveLicense.Expires != System.DateTime.MinValue)
			{
				// Flagged when expiry is earlier than seven days from today, which also covers
				// licenses that have already expired.
				if (LicenseProvider.ActiveLicense.Expires < System.DateTime.Today.AddDays(7))
					this.tdExpires.Attributes.Add("class", "td licenseWarning");
			}
			if (LicenseProvider.ActiveLicense.IPRestrictions.Length > 0)
				this.labelIPs.Text = string.Join(", ", LicenseProvider.ActiveLicense.IPRestrictions);
			else
				this.labelIPs.Text = Globalization.GlobalizationHandler.GetTranslation("GarlaZa.Licensing.None");

			ProductLicense[] products = LicenseProvider.ActiveLicense.Products;
			// A single product is shown at half width instead of taking the full width.
			if (products.Length == 1)
				this.dataListLicensedProducts.Width = Unit.Percentage(50);
			this.dataListLicensedProducts.DataSource = products;
			this.dataListLicensedProducts.DataBind();
		}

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
			dataListLicensedProducts.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(DataListLicensedProducts_ItemDataBound);
		}
		#endregion

		/// <summary>
		/// A product takes its title and large icon from the module's administration node when a
		/// module with the license's name is loaded. Otherwise it shows the raw name and a blank
		/// image. Expiry dates are added to the product and assembly text. The product table is
		/// flagged when the product or any of its assemblies expires within seven days. Assembly
		/// entries use the assembly name as both text and value.
		/// </summary>
		private void DataListLicensedProducts_ItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
		{
			// Header, footer and separator items carry no ProductLicense and are skipped.
			if (e.Item.DataItem is ProductLicense)
			{
				ProductLicense productLicense = (ProductLicense)e.Item.DataItem;
				Image imageProductLogo = (Image)e.Item.FindControl("imageProductLogo");
				Label labelProductName = (Label)e.Item.FindControl("labelProductName");
				ListBox listBoxAssemblies = (ListBox)e.Item.FindControl("listBoxAssemblies");
				HtmlTable tblProduct = (HtmlTable)e.Item.FindControl("tblProduct");
				IModule module = Settings.ModuleContext.GetModule(productLicense.Name);
				if (module != null)
				{
					ModuleTreeNode node = module.AdministrationNode;
					labelProductName.Text = node.Title;
					imageProductLogo.ImageUrl = node.LargeIconUrl;
				}
				else
				{
					labelProductName.Text = productLicense.Name;
					imageProductLogo.ImageUrl = "../images/pixel.gif";
				}

				if (productLicense.Expires != System.DateTime.MinValue)
				{
					labelProductName.Text +=  " (" + productLicense.Expires.ToShortDateString() + ")";
					if (productLicense.Expires < System.DateTime.Today.AddDays(7))
						tblProduct.Attributes.Add("class", "table licenseWarning");
				}

				foreach (LicensedAssembly la in productLicense.LicensedAssemblies)
				{
					ListItem li = new ListItem(la.AssemblyName, la.AssemblyName);
					if (la.Expires != System.DateTime.MinValue)
					{
						li.Text += " (" + la.Expires.ToShortDateString() + ")";
						if (la.Expires < System.DateTime.Today.AddDays(7))
							tblProduct.Attributes.Add("class", "table licenseWarning");
					}
					listBoxAssemblies.Items.Add(li);
				}
			}
		}
	}
}
