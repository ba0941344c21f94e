/*
 * Admin page with two tabs, one for finding translations and one for adding keys, and both depend
 * on the current user's system-settings rights. On every load it checks access first and only then
 * sets the tab captions from the translation table, so a denied user never reaches the caption
 * code.
 */
namespace GarlaZa.Core.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using GarlaZa.Core.Globalization;
	using GarlaZa.Core.ComponentArt.Web.UI;
	using GarlaZa.Core.Modules.Security;

	public class EditGlobalization : System.Web.UI.Page
	{
		protected string m_currentKey;
		protected System.Web.UI.HtmlControls.HtmlForm Globalization;
		protected ComponentArt.Web.UI.TabStrip tabStripTabs;
		protected ComponentArt.Web.UI.TabStripTab tabstripTabFindTranslation;
		protected ComponentArt.Web.UI.TabStripTab tabstripTabAddKey;
		protected ComponentArt.Web.UI.MultiPage multiPageTabs;
		protected ComponentArt.Web.UI.PageView pageViewFindTranslation;
		protected ComponentArt.Web.UI.PageView pageViewAddKey;

	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			CheckAccess();
			this.tabstripTabAddKey.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.headerAddKey");
			this.tabstripTabFindTranslation.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.headerFindTranslation");		
		}

		private void CheckAccess()
		{
			IUser u = Settings.DefaultSecurity.CurrentUser;
			// Read access is needed to see the page at all. A null user is treated the same as a
			// user without that right, and the thrown exception ends the request.
			if (u == null || !u.TotalAdministrativeAccessRights.SystemSettings.Read)
				throw new GarlaZa.Security.AccessDeniedException();
			// A user who can read but not change system settings still sees the page, but the
			// add-key tab is disabled.
			this.tabstripTabAddKey.Enabled = u.TotalAdministrativeAccessRights.SystemSettings.Change;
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

		}
		#endregion
	}
}
