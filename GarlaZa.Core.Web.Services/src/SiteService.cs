/*
 * A web service for sites; here it only provides ConvertSite, which turns a module ISite into the
 * serializable Site.
 */
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using GarlaZa.Core.Modules;

namespace GarlaZa.Core.Web.Services {
	[WebService(Namespace="http://vendor.example/GarlaZa/Security")]
	public class SiteService : System.Web.Services.WebService {

		public SiteService() {
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
				
		private void InitializeComponent() {
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		/// <summary>
		/// Converts from GarlaZa.Core.Modules.ISite to GarlaZa.Core.Web.Services.Site.
		/// </summary>
		public static Site ConvertSite(GarlaZa.Core.Modules.ISite site) {
			if (site == null) {
				return null;
			}
			// The array is sized to the alias count and filled in the same order, keeping only
			// each alias's DomainAddress, so a site with no aliases gets an empty array rather
			// than null.
			string[] aliases = new string[site.Alias.Count];
			for (int i=0; i<site.Alias.Count; i++) {
				aliases[i] = site.Alias[i].DomainAddress;
			}
			return new Site(site.ID, site.Name, site.Culture.Name,  aliases);
		}
	}
}
