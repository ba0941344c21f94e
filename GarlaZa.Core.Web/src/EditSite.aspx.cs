/*
 * Lets a user create or edit one site. On the first request it reads the site id from the query
 * string and loads that site, or a new untitled one, or shows a not-found panel. The Site object
 * is kept in ViewState, so postbacks work on the same instance. The settings and access-rights tab
 * pages are re-initialized with it on every request. Access rights decide which buttons and tabs
 * are enabled, and the click handlers check the same rights again before saving or removing.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarlaZa.Core;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Security;
using GarlaZa.Core.Globalization;

namespace GarlaZa.Core.Web
{
    /// <summary>
    /// Summary description for EditSite.
    /// </summary>
    public class EditSite : Page
    {
		protected System.Web.UI.WebControls.Panel panelSiteMenu;
		protected System.Web.UI.WebControls.Label labelName;
		protected System.Web.UI.WebControls.Button buttonSave;
		protected System.Web.UI.WebControls.Button buttonRemove;
		protected System.Web.UI.WebControls.Panel panelSite;
		protected ComponentArt.Web.UI.TabStrip tabStripTabs;
		protected ComponentArt.Web.UI.MultiPage multiPageTabs;
		protected System.Web.UI.WebControls.Panel panelNotFound;
		protected System.Web.UI.WebControls.Label labelErrorMessage;	
		protected EditSiteTabPageSettings tabPageSettings;
		protected EditSiteTabPageAccessRights tabPageAccessRights;
		
		/// <summary>
		/// Site being edited. It is set by ParseQuery on every request and is null only after the
		/// not-found path.
		/// </summary>
		protected Site m_site;

        /// <summary>
        /// InitializeGlobalization must run before ParseQuery, because Display404 appends to the
        /// labelErrorMessage text that InitializeGlobalization sets. CheckAccess needs m_site, so
        /// it runs after ParseQuery.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
			if (!IsPostBack)
			{
				InitializeGlobalization();
			}
			
			// The site that we're supposed to edit:
            ParseQuery();

			if (!IsPostBack)
			{
				// Enabled states set here are kept in view state, so this runs only on the first
				// request.
				CheckAccess();
			}
        }

		private void InitializeGlobalization()
		{
            buttonSave.Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.itemSave");
            buttonRemove.Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.itemRemove");
			tabStripTabs.Tabs[0].Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.linkButtonTabPageSettings");
			tabStripTabs.Tabs[1].Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.linkButtonTabPageAccessRights");
			labelErrorMessage.Text = "<strong>" + GlobalizationHandler.GetTranslation("GarlaZa.Error.ErrorOccuredTitle") + "</strong><br>";
		}

		/// <summary>
		/// Checks current user's access to start 'Edit site' page.
		/// </summary>
		private void CheckAccess()
		{
			// When m_site is null the not-found panel is shown, so there is nothing to restrict.
			if (m_site != null)
			{
				// A positive ID marks a stored site; a new, unsaved site has no positive ID.
				bool siteExisted = m_site.ID > 0;
				ISiteAccessRights siteAccessRights = null;

				if (siteExisted)
				{
					siteAccessRights = Settings.DefaultSecurity.CurrentUser.GetTotalSiteAccessRights(m_site);
				}
				else
				{
					// A site that does not exist yet has no rights of its own, so the user's
					// administrative rights over sites apply instead.
					siteAccessRights = Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Sites;
				}

				if (siteExisted && !siteAccessRights.Change)
				{
					buttonSave.Enabled = false;
				}
			
				if (!siteExisted && !siteAccessRights.Create)
				{
					buttonSave.Enabled = false;
				}
			
				if (!siteExisted)
				{
					buttonRemove.Enabled = false;
				}

				if (!siteAccessRights.Administrate)
				{
					// The second tab is the access-rights page; without Administrate it cannot be
					// opened.
					tabStripTabs.Tabs[1].Enabled = false;
				}
			}
		}

		/// <summary>
		/// Reads the id of the site from the query string and loads the matching
		/// Site object, or a new untitled one when no id is given.
		/// </summary>
		private void ParseQuery()
		{
			// Only reload the Site object if not a postback:
			if (IsPostBack)
			{
				m_site = (Site)ViewState["m_site"];
			}
			else
			{
				int id = -1;
				try 
				{
					// A missing siteId gives Convert.ToInt32(null), which is 0. A non-numeric
					// value throws, the throw is swallowed, and id stays -1; for example
					// ?siteId=abc leaves -1.
					id = Convert.ToInt32(Request.QueryString["siteId"]);
				} 
				catch
				{
				}
				m_site = SiteHandler.GetSite(id);
				if (m_site == null)
				{
					// The next portion of the code is dependent on the fact that if
					// we have a valid id, we will have a Site object (implying that the
					// following code will not be executed):
					if (id > 0)
					{
						// Returns before the ViewState store and before InitTabPages, so a
						// not-found request leaves both unset.
						Display404();
						return;
					}
					else
					{
						m_site = new Site("", System.Globalization.CultureInfo.CurrentUICulture,
							new SiteAliasCollection());
						labelName.Text = GlobalizationHandler.GetTranslation("GarlaZa.Site.Untitled");
					}
				}
				else
				{
					// A valid id with a Site object: Initialize the name label:
					labelName.Text = HttpUtility.HtmlEncode(m_site.Name);
				}
				
				// Save the Site object for subsequent postbacks:
				ViewState["m_site"] = m_site;
			}
			
			// Initialize the properties on the smaller user controls (tab pages),
			// important to do this for postbacks too:
			InitTabPages(m_site);
		}

		private void InitTabPages(Site site)
		{
			tabPageSettings.InitializeTabPage(site);
			tabPageAccessRights.InitializeTabPage(site);
		}

		/// <summary>
		/// URL not recognized; inform user and display link to default document.
		/// </summary>
		private void Display404()
		{
			panelSite.Visible = false;
			panelSiteMenu.Visible = false;
			panelNotFound.Visible = true;

			labelErrorMessage.Text += GlobalizationHandler.GetTranslation("GarlaZa.Error.Site404");
		}

		/// <summary>
		/// Saves the information of the current site (properties edited in the tab page(s)),
		/// to the database.
		/// </summary>
		/// <param name="site">The Site object which to save (the one in the ViewState).</param>
		private void SaveSite(Site site)
		{
			// Computed before AddSite runs, because the ID is no longer below 1 once the site has
			// been added.
			bool siteWasNew = site.ID < 1;

			// Save site properties:
			site.Name = tabPageSettings.SiteName;
			site.Alias = tabPageSettings.Alias;
			site.Culture = tabPageSettings.SiteCulture;

			// Save the site itself:
			if (site.ID > 0)
			{
				SiteHandler.UpdateSite(site);
			}
			else
			{
				// The returned site is used below, so SaveAccessRights and the redirect get the
				// stored ID.
				site = SiteHandler.AddSite(site);	
			}

			// Save the access rights related to this site:
			tabPageAccessRights.SaveAccessRights(true, site.ID);

			// If we saved a site which was earlier unsaved, go with the query
			// string parameters:
			if (siteWasNew)
			{
                // Response.Redirect ends the response. The next request is a fresh GET that loads
                // the stored site by id into ViewState.
                Response.Redirect("EditSite.aspx?siteId=" + site.ID);
			}
		}

		/// <summary>
		/// Removes the current site (virtually).
		/// </summary>
		/// <param name="site">Site to remove.</param>
		private void RemoveSite(Site site)
		{
			SiteHandler.RemoveSite(site);	
		}

        #region Eventhandlers
        protected override void OnInit(EventArgs e)
        {
            // Click handlers are attached here, before postback events are raised later in the
            // page life cycle.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
			this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
			this.buttonRemove.Click += new System.EventHandler(this.ButtonRemove_Click);
		}

		private void ButtonSave_Click(object sender, System.EventArgs e)
		{
			bool siteExisted = m_site.ID > 0;
			// Rights are checked again on the server, not only through the button disabled in
			// CheckAccess.
			ISiteAccessRights siteAccessRights = siteExisted
				? Settings.DefaultSecurity.CurrentUser.GetTotalSiteAccessRights(m_site)
				: Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Sites;
			if (siteExisted ? !siteAccessRights.Change : !siteAccessRights.Create)
			{
				throw new AccessDeniedException();
			}

			// Page.IsValid covers the validators inside the tab pages.
			if (Page.IsValid)
			{
				SaveSite(m_site);
			}
		}

		private void ButtonRemove_Click(object sender, System.EventArgs e)
		{
			if (!Settings.DefaultSecurity.CurrentUser.GetTotalSiteAccessRights(m_site).Remove)
			{
				throw new AccessDeniedException();
			}

			RemoveSite(m_site);
			// The removed site can no longer be edited, so the page moves away.
			Response.Redirect("../Blank.aspx");
		}
        #endregion
	}
}
