/*
 * Builds the administration side menu for the signed-in user. Page_Load first sets the thread
 * cultures from the user's culture. It then adds one NavBar item for each module the user may read
 * that is marked for the menu, plus a system-settings item when the user may read system settings.
 * Items whose content must be built on the server carry a ServerTemplateId; those templates call
 * LoadModuleMenuControl and LoadSettingsMenuTree, which fill a placeholder or a tree view and
 * return an empty string for the inline markup. A cookie holding the last selected item's ID
 * decides which top-level item starts expanded.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using GarlaZa.Security;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Core;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.ComponentArt.Web.UI;
using System.Threading;
using System.Globalization;

namespace GarlaZa.Core.Web
{
	public class MenuControl : System.Web.UI.UserControl
	{
		protected NavBar navBarMenu;
		protected NavigationCustomTemplate SettingsTreeTemplate;
		protected NavigationCustomTemplate ControlTemplate;

		protected void Page_Load( object sender, System.EventArgs e )
		{
			// Set some culture specific settings
			CultureInfo UserCulture = null;
			if (Settings.DefaultSecurity.CurrentUser != null)
				UserCulture = Settings.DefaultSecurity.CurrentUser.Culture;
			
			if ( UserCulture != null )
			{
				// Formatting needs a specific culture, so a neutral one such as "de" is swapped
				// for the first specific culture whose parent it is, while the UI culture keeps
				// the user's culture unchanged.
				Thread.CurrentThread.CurrentCulture = GetSpecificCulture(UserCulture);
				Thread.CurrentThread.CurrentUICulture = UserCulture;
			}

			// The GarlaZaMenu cookie holds the ID of a top-level item; without the cookie no ID
			// matches, and every item starts collapsed.
			string selectedUniqueName = ( Request.Cookies["GarlaZaMenu"] != null ) ? Request.Cookies["GarlaZaMenu"].Value : null;
			string windowTarget = Attributes["Target"];

			// This may be null, for instance if the current session has expired and the user has not logged
			// into the system again, so a new login is required.
			IUser currentUser = Settings.DefaultSecurity.CurrentUser;
			if ( currentUser == null ) return;

			// Render all module administration nodes
			foreach ( IModule module in Settings.ModuleContext.Modules )
			{
				// Show module in menu if the current user has read access and the module wants to be displayed
				// in the menu
				if ( currentUser.GetTotalModuleAccessRights( module.UniqueName ).Read && DisplayInMenu( module ) )
				{
					ModuleTreeNode node = module.AdministrationNode;

					NavBarItem item = new NavBarItem();
					// The administration node's unique name becomes the item ID, which is the
					// value compared with the cookie and passed to the client-side select command.
					item.ID = node.UniqueName;
					item.Target = windowTarget;
					item.Expanded = ( item.ID == selectedUniqueName );
					item.ClientSideCommand = "ss_MenuItemSelect('" + item.ID + "');";
					// User controls cannot be requested directly, so ".ascx" targets are routed
					// through ControlWrapper.aspx, which loads the named control; any other
					// non-null URL is used as it is, and a null URL leaves the item without a
					// link.
					if ( node.NavigateUrl != null && node.NavigateUrl.EndsWith( ".ascx" ) )
						item.NavigateUrl = ResolveUrl( "ControlWrapper.aspx?control=" + node.NavigateUrl );
					else if ( node.NavigateUrl != null )
						item.NavigateUrl = node.NavigateUrl;
				
					// If the module has a menu control render it, otherwise render
					// the children of the administration node
					if ( module.AdministrationNode.MenuControl != null )
					{
						NavBarItem subitem = new NavBarItem();
						subitem.Value = module.UniqueName;
						subitem.ServerTemplateId = "ControlTemplate";
						item.Items.Add( subitem );
					}
					else if ( module.AdministrationNode.Children != null && module.AdministrationNode.Children.Count > 0 )
					{
						foreach ( ModuleTreeNode childNode in module.AdministrationNode.Children )
						{
							NavBarItem subitem = new NavBarItem();
							subitem.Text = childNode.Title;

							if ( childNode.NavigateUrl != null && childNode.NavigateUrl.EndsWith( ".ascx" ) )
								subitem.NavigateUrl = ResolveUrl( "ControlWrapper.aspx?control=" + childNode.NavigateUrl );
							else if ( childNode.NavigateUrl != null ) subitem.NavigateUrl = childNode.NavigateUrl;

							subitem.Target = windowTarget;
							subitem.LookId = "Level2ItemLook";
						
							item.Items.Add( subitem );
						}
					}
					else 
						item.Items.Add( new NavBarItem() );

					// EmptyLook applies to subitems that set no LookId of their own; child links
					// override it with Level2ItemLook.
					item.DefaultSubItemLookId = "EmptyLook";
					item.Look.LeftIconUrl = module.AdministrationNode.LargeIconUrl;
					item.Text = module.AdministrationNode.Title;
					navBarMenu.Items.Add( item );
				}
			}

			// The settings item holds one template subitem whose content LoadSettingsMenuTree
			// builds; its fixed ID "GarlaZaSettings" takes part in the same cookie-driven
			// expansion as the module items.
			if ( currentUser.TotalAdministrativeAccessRights.SystemSettings.Read)
			{
				NavBarItem item = new NavBarItem();
				NavBarItem subitem = new NavBarItem();

				subitem.ServerTemplateId = "SettingsTreeTemplate";
				item.DefaultSubItemLookId = "EmptyLook";
				item.Look.LeftIconUrl = ResolveUrl( "images/menu/top_settings.gif" );
				item.Text = GlobalizationHandler.GetTranslation( "GarlaZa.MenuCategories.SystemSettings" );
				item.ID = "GarlaZaSettings";
				item.Expanded = ( item.ID == selectedUniqueName );
				item.ClientSideCommand = "ss_MenuItemSelect('" + item.ID + "');";
				item.Items.Add(subitem);
				
				navBarMenu.Items.Add( item );
			}
		}

		/// <summary>
		/// Fills the ControlTemplate for one module item and returns an empty string, so nothing is
		/// written inline; the real output is the control added to the template's
		/// "placeHolderControl". A template without a data item, an unknown module name or a module
		/// without a menu control adds nothing.
		/// </summary>
		protected string LoadModuleMenuControl( NavigationTemplateContainer container )
		{
			if ( container.DataItem == null ) return "";

			IModule module = Settings.ModuleContext.GetModule( ((NavBarItem)container.DataItem).Value );
			if ( module != null && module.AdministrationNode.MenuControl != null )
				container.FindControl( "placeHolderControl" ).Controls.Add( LoadControl( module.AdministrationNode.MenuControl ) );

			return "";
		}

		/// <summary>
		/// Fills the "treeViewSettings" control inside SettingsTreeTemplate with fixed groups for
		/// security, administrative access rights, module access rights, sites, globalization and
		/// licensing, all collapsed. If the template holds no such tree view, nothing is built.
		/// Every link opens in the same Target as the menu, and page and image paths are resolved
		/// relative to this control.
		/// </summary>
		protected string LoadSettingsMenuTree( NavigationTemplateContainer container )
		{
			TreeView treeViewSettings = (TreeView)container.FindControl( "treeViewSettings" );
			if ( treeViewSettings != null )
			{
				treeViewSettings.DefaultTarget = Attributes["Target"];

				////
				// Security management
				////
				TreeViewNode groupsUsersNode = new TreeViewNode();
				groupsUsersNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.labelGroupsUsersTitle" );
				groupsUsersNode.Expanded = false;
				treeViewSettings.Nodes.Add( groupsUsersNode );

				TreeViewNode addUserNode = new TreeViewNode();
				addUserNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.linkAddUser" );
				addUserNode.NavigateUrl = ResolveUrl( "Security/EditUser.aspx?task=new" );
				addUserNode.ImageUrl = ResolveUrl( "images/security/add_user_small.gif" );
				groupsUsersNode.Nodes.Add( addUserNode );

				TreeViewNode addGroupNode = new TreeViewNode();
				addGroupNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.linkAddGroup" );
				addGroupNode.NavigateUrl = ResolveUrl( "Security/EditGroup.aspx?task=new" );
				addGroupNode.ImageUrl = ResolveUrl( "images/security/add_group_small.gif" );
				groupsUsersNode.Nodes.Add( addGroupNode );

				TreeViewNode searchNode = new TreeViewNode();
				searchNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.linkSearchGroupsAndUsers" );
				searchNode.NavigateUrl = ResolveUrl( "Security/SearchGroupsAndUsers.aspx" );
				searchNode.ImageUrl = ResolveUrl( "images/security/search_groups_users_small.gif" );
				groupsUsersNode.Nodes.Add( searchNode );

				////
				// Administrative access rights
				////
				TreeViewNode adminRightsNode = new TreeViewNode();
				adminRightsNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.labelAdministrativeAccessRightsTitle" );
				adminRightsNode.Expanded = false;
				treeViewSettings.Nodes.Add( adminRightsNode );

				// Select the securityhandler with most admin sections
				ISecurityHandler securityHandler = Settings.DefaultSecurity;
				foreach ( string name in Settings.Security.UniqueNames )
				{
					if ( Settings.Security[ name ].AdminSections.Length > securityHandler.AdminSections.Length )
						securityHandler = Settings.Security[ name ];
				}

				foreach ( int sectionID in securityHandler.AdminSections )
				{
					TreeViewNode adminNode = new TreeViewNode();
					// Link text is looked up under "GarlaZa.SystemSettingsMenu.link" followed by
					// the name of the section's access-right type, and the target page receives
					// both the section ID and the chosen handler's unique name.
					adminNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.link" + securityHandler.GetAdminstrativeAccessRightType( sectionID ).Name );
					adminNode.ImageUrl = ResolveUrl( "images/security/administrative_access_rights_small.gif" );
					adminNode.NavigateUrl = ResolveUrl( "Security/AdministrativeAccessRights.aspx?accessRightSectionId=" + sectionID + "&securityHandler=" + securityHandler.UniqueName );
					adminRightsNode.Nodes.Add( adminNode );
				}

				TreeViewNode moduleRightsNode = new TreeViewNode();
				moduleRightsNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.linkModuleAccessRights" );
				moduleRightsNode.Expanded = false;
				treeViewSettings.Nodes.Add( moduleRightsNode );

				// Look through the module administration tree for modules
				foreach ( IModule m in Settings.ModuleContext.Modules )
				{
					if ( DisplayInAccessRights( m ) )
						RenderModuleNode( moduleRightsNode, m.AdministrationNode );
				}

				////
				// Site administration
				////
				TreeViewNode sitesNode = new TreeViewNode();
				sitesNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.labelSitesTitle" );
				sitesNode.Expanded = false;
				treeViewSettings.Nodes.Add( sitesNode );
			
				TreeViewNode newSiteNode = new TreeViewNode();
				newSiteNode.Text = GlobalizationHandler.GetTranslation( "GarlaZa.SystemSettingsMenu.linkSiteNew" );
				newSiteNode.NavigateUrl = ResolveUrl("Sites/EditSite.aspx?task=new");
				newSiteNode.ImageUrl = ResolveUrl("images/sites/newsite.gif");
				sitesNode.Nodes.Add( newSiteNode );

				// After the fixed new-site link, one link is added for each site from
				// SiteHandler.GetSiteList, opening that site in the editor by its ID.
				foreach(Site theSite in SiteHandler.GetSiteList() )
				{
					TreeViewNode siteNode = new TreeViewNode();
					siteNode.Text = theSite.Name;
					siteNode.ImageUrl = ResolveUrl("images/sites/site.gif");
					siteNode.NavigateUrl = ResolveUrl("Sites/EditSite.aspx?task=load&siteId=" + theSite.ID);
					sitesNode.Nodes.Add( siteNode );
				}

				////
				// Globalization
				////
				TreeViewNode globalizationNode = new TreeViewNode();
				globalizationNode.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.title");
				globalizationNode.Expanded = false;
				treeViewSettings.Nodes.Add( globalizationNode );

				TreeViewNode editGlobalizationNode = new TreeViewNode();
				editGlobalizationNode.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.subTitle");
				editGlobalizationNode.NavigateUrl = ResolveUrl("Globalization/EditGlobalization.aspx");
				editGlobalizationNode.ImageUrl = ResolveUrl( "images/globalization/globe.gif" );
				globalizationNode.Nodes.Add( editGlobalizationNode );

				////
				// Licensing
				////
				TreeViewNode licensingNode = new TreeViewNode();
				licensingNode.Text = GlobalizationHandler.GetTranslation("GarlaZa.Licensing.Licensing");
				licensingNode.Expanded = false;
				treeViewSettings.Nodes.Add( licensingNode );

				TreeViewNode activeLicenseNode = new TreeViewNode();
				activeLicenseNode.Text = GlobalizationHandler.GetTranslation("GarlaZa.Licensing.ActiveLicense");
				activeLicenseNode.NavigateUrl = ResolveUrl("Licensing/ActiveLicense.aspx");
				activeLicenseNode.ImageUrl = ResolveUrl( "images/licensing/license.gif" );
				licensingNode.Nodes.Add( activeLicenseNode );
			}

			return "";
		}

		/// <summary>
		/// Recursively mirrors a module administration tree under treeNode. A node with a null
		/// UniqueName is skipped together with its whole subtree, because the recursion happens
		/// only inside that check. The title is URL-encoded for the title parameter, while
		/// UniqueName is appended as it is. Children are attached before the node itself is added,
		/// and null Children counts as none.
		/// </summary>
		private void RenderModuleNode( TreeViewNode treeNode, ModuleTreeNode moduleNode )
		{
			if ( moduleNode.UniqueName != null )
			{
				TreeViewNode node = new TreeViewNode();
				node.Text = moduleNode.Title;
				node.NavigateUrl = ResolveUrl( "Security/ModuleAccessRights.aspx?module=" + moduleNode.UniqueName + "&title=" + HttpUtility.UrlEncode( moduleNode.Title ) );
				node.Expanded = false;

				if ( moduleNode.SmallIconUrl != null )
					node.ImageUrl = moduleNode.SmallIconUrl;
				else
					node.ImageUrl = ResolveUrl( "images/security/administrative_access_rights_small.gif" );

				foreach ( ModuleTreeNode childNode in moduleNode.Children ?? new ModuleTreeNodeCollection() )
				{
					RenderModuleNode( node, childNode );
				}

				treeNode.Nodes.Add( node );
			}
		}

		/// <summary>
		/// Reads ModuleDisplayAttribute from the module's runtime type, inherited ones included;
		/// returns true if any of them sets DisplayInMenu, and false when the type carries none.
		/// </summary>
		private bool DisplayInMenu( IModule module )
		{
			Attribute[] attributes = (Attribute[])module.GetType().GetCustomAttributes( typeof(ModuleDisplayAttribute), true );

			foreach ( Attribute attribute in attributes )
				if ( ((ModuleDisplayAttribute)attribute).DisplayInMenu ) return true;
			
			return false;
		}

		/// <summary>
		/// Same lookup as DisplayInMenu but for DisplayInAccessRights; a module without the
		/// attribute is left out of the module access-rights tree.
		/// </summary>
		private bool DisplayInAccessRights( IModule module )
		{
			Attribute[] attributes = (Attribute[])module.GetType().GetCustomAttributes( typeof(ModuleDisplayAttribute), true );

			foreach ( Attribute attribute in attributes )
				if ( ((ModuleDisplayAttribute)attribute).DisplayInAccessRights ) return true;
			
			return false;
		}

		#region CultureInfo helpers
		/// <summary>
		/// Returns a specific culture unchanged; for a neutral culture, it scans the specific
		/// cultures in the order GetCultures gives them and returns the first whose Parent equals
		/// it, or null when none does.
		/// </summary>
		private static CultureInfo GetSpecificCulture(CultureInfo neutralCulture)
		{
			if (neutralCulture.IsNeutralCulture)
			{
				foreach(CultureInfo specificCulture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
				{
					if (specificCulture.Parent.Equals(neutralCulture))
						return specificCulture;
				}
				return null;
			}
			else
				return neutralCulture;
		}
		#endregion
		override protected void OnInit( EventArgs e )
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
	}
}
