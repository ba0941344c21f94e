/*
 * Shows which groups and users hold administrative access rights for one section of one security
 * handler, and lets an administrator add members found by search, remove members, tick individual
 * rights and save. Page_Load reads the handler and section from the query string. On the first
 * request it loads the current holders into view-state ID lists and dictionaries of access-right
 * objects. On every request it rebuilds the rights table from that view state. The Add and Remove
 * handlers first copy the ticked checkboxes back into view state with SaveAccessRights(false) and
 * then render again. The Save button calls SaveAccessRights(true), which writes removals and
 * updates to the security handler, while the last search is kept in session state.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using GarlaZa.Security;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web
{
	/// <summary>
	/// Administrative access rights
	/// </summary>
	public class AdministrativeAccessRights : System.Web.UI.Page 
	{
		#region Controls
		/// <summary>
		/// Receives the translated section title, set only on the first request and kept afterwards
		/// by view state.
		/// </summary>
		protected Label labelName;

		protected Panel panelAdministrativeAccessRightsMenu;
		protected Button buttonSave;

		protected Panel panelAdministrativeAccessRightsMain;

		protected Panel panelAdministrativeAccessRightsSearch;
		protected Label labelSearchFor;
		protected TextBox textBoxSearchFor;
		protected DropDownList dropDownListSearchBy;
		protected Button buttonSearch;
		protected Panel panelAdministrativeAccessRightsSearchResults;
		protected Repeater repeaterSearchResults;
		protected Panel panelAdministrativeAccessRightsNotFound;
		protected Label labelNotFound;

		protected Panel panelAdministrativeAccessRights;
		protected Table tblAdministrativeAccessRights;
		#endregion

		/// <summary>
		/// Set by LoadGroupRows and LoadUserRows when a search finds nothing, and read by
		/// LoadSearchResults to choose the not-found message; a new page instance per request
		/// starts them at false.
		/// </summary>
		private bool m_isGroupNotFound;
		private bool m_isUserNotFound;

		#region ViewState

		/// <summary>
		/// Gets or sets the access right section id.
		/// </summary>
		/// <value>The access right section id.</value>
		private int ViewStateAccessRightSectionId
		{
			get
			{
				// The cast throws if the key was never stored, but Page_Load always sets it before
				// any read.
				return (int) this.ViewState["accessRightSectionId"];
			}
			set
			{
				this.ViewState["accessRightSectionId"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the security handler.
		/// </summary>
		/// <value>The security handler.</value>
		private string ViewStateSecurityHandler
		{
			get
			{
				return (string) ViewState["securityHandler"];
			}
			set
			{
				ViewState["securityHandler"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the group access rights.
		/// </summary>
		/// <value>The group access rights.</value>
		private Dictionary<int, object> ViewStateGroupAccessRights
		{
			// Maps group ID to that group's access-right object of the ViewStateAccessRightBase
			// type; because it travels in view state, these objects must be serializable by the
			// view state formatter.
			get
			{
				return (Dictionary<int, object>) ViewState["ViewStateGroupAccessRights"];
			}
			set
			{
				ViewState["ViewStateGroupAccessRights"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the user access rights.
		/// </summary>
		/// <value>The user access rights.</value>
		private Dictionary<int, object> ViewStateUserAccessRights
		{
			get
			{
				return (Dictionary<int, object>) ViewState["ViewStateUserAccessRights"];
			}
			set
			{
				ViewState["ViewStateUserAccessRights"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the access right base.
		/// </summary>
		/// <value>The access right base.</value>
		Type ViewStateAccessRightBase
		{
			get
			{
				// Overwritten from the security handler on every request, so the stored value is
				// only read within the same request.
				return (Type) ViewState["accessRightBase"];
			}
			set
			{
				ViewState["accessRightBase"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the users.
		/// </summary>
		/// <value>The users.</value>
		private List<int> ViewStateUserCollection
		{
			get
			{
				// IDs of users currently listed in the table; list order is row order.
				return (List<int>) ViewState["users"];
			}
			set
			{
				ViewState["users"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the removed users.
		/// </summary>
		/// <value>The removed users.</value>
		private List<int> ViewStateRemovedUsers
		{
			get
			{
				// User IDs removed since the last save; SaveAccessRights(true) revokes their
				// rights and then empties the list.
				return (List<int>) ViewState["removedUsers"];
			}
			set
			{
				ViewState["removedUsers"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the groups.
		/// </summary>
		/// <value>The groups.</value>
		private List<int> ViewStateGroupCollection
		{
			get
			{
				// IDs of groups currently listed in the table; list order is row order.
				return (List<int>) ViewState["groups"];
			}
			set
			{
				ViewState["groups"] = value;
			}
		}

			
		/// <summary>
		/// Gets or sets the removed groups.
		/// </summary>
		/// <value>The removed groups.</value>
		private List<int> ViewStateRemovedGroups
		{
			get
			{
				// Group IDs removed since the last save, applied and cleared the same way as the
				// removed users.
				return (List<int>) ViewState["removedGroups"];
			}
			set
			{
				ViewState["removedGroups"] = value;
			}
		}
		#endregion

		#region Session State
		private string SessionSearchFor
		{
			get
			{
				// Session values outlive this page, so the previous search text, option and
				// results come back on the next visit.
				return (string) Session["searchFor"];
			}
			set
			{
				Session["searchFor"] = value;
			}
		}

		private string SessionSearchBy
		{
			get
			{
				return (string) Session["searchBy"];
			}
			set
			{
				Session["searchBy"] = value;
			}
		}

		private DataSet SessionSearchResults
		{
			get
			{
				// Holds the last search DataSet, or null when that search found nothing.
				return (DataSet) Session["searchResults"];
			}
			set
			{
				Session["searchResults"] = value;
			}
		}
		#endregion

		#region General
		/// <summary>
		/// Restore view state
		/// </summary>
		/// <param name="e">Nothing</param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Runs first, so a user without the Read right gets AccessDeniedException before any
			// data is loaded.
			CheckAccess();

			ViewStateSecurityHandler = Request.QueryString["securityHandler"];
			// Read on every request, not only the first; a missing accessRightSectionId becomes 0
			// because Convert.ToInt32 of a null string returns 0.
			ViewStateAccessRightSectionId = Convert.ToInt32(Request.QueryString["accessRightSectionId"]);
			// The returned type decides the table columns: each of its bool properties except
			// HasChanges becomes a checkbox column.
			ViewStateAccessRightBase = Settings.Security[ViewStateSecurityHandler].GetAdminstrativeAccessRightType(ViewStateAccessRightSectionId);

			if(!IsPostBack)
			{
				// Seeded only on the first request; on postbacks these collections come back from
				// view state with the unsaved edits.
				ViewStateRemovedGroups = new List<int>();
				ViewStateRemovedUsers = new List<int>();
				ViewStateGroupCollection = new List<int>();
				ViewStateUserCollection = new List<int>();
				ViewStateUserAccessRights = new Dictionary<int, object>();
				ViewStateGroupAccessRights = new Dictionary<int, object>();

				GroupCollection groups = Settings.DefaultSecurity.GetAdministrativeAccessRightGroups(ViewStateAccessRightSectionId);
				foreach (IGroup group in groups)
				{
					ViewStateGroupCollection.Add(group.ID);
					// Stores the group's current access-right object for this section; Add throws
					// if the same group ID appears twice.
					ViewStateGroupAccessRights.Add(group.ID, group.AdministrativeAccessRights[ViewStateAccessRightSectionId]);
				}

				UserCollection users = Settings.DefaultSecurity.GetAdministrativeAccessRightUsers(ViewStateAccessRightSectionId);
				foreach (IUser user in users)
				{
					ViewStateUserCollection.Add(user.ID);
					ViewStateUserAccessRights.Add(user.ID, user.AdministrativeAccessRights[ViewStateAccessRightSectionId]);
				}
			}

			// Rebuilt on every request, postbacks included, so the dynamic checkboxes and remove
			// buttons exist again with the same IDs and can take their posted values and raise
			// Command events.
			RenderAdministrativeAccessRights(ViewStateAccessRightBase);
			RenderAdministrativeAccessRightsMenu();

			// Header and search controls keep their state in view state; loading the dropdown
			// again would add its items twice.
			if(!Page.IsPostBack)
			{
				RenderAdministrativeAccessRightsHeader(ViewStateAccessRightBase);
				RenderAdministrativeAccessRightsSearch();
				SetSessionSearchState();
			}

			// Command subscriptions are not persisted, so the add buttons in the repeater items
			// rebuilt from view state must be wired again on each request.
			SetFocusOnTextBox();
			BindAddCommand();
		}

		/// <summary>
		/// Checks the access.
		/// </summary>
		private void CheckAccess()
		{
			IUser user = Settings.DefaultSecurity.CurrentUser;

			if (!user.TotalAdministrativeAccessRights.Security.Read)
			{
				throw new AccessDeniedException();
			}
			// Without the Change right the menu holding the Save button is disabled, but the page
			// stays readable.
			if (!user.TotalAdministrativeAccessRights.Security.Change)
			{
				panelAdministrativeAccessRightsMenu.Enabled = false;
			}
		}
		#endregion

		#region Session state methods
		private void SetSessionSearchState()
		{
			// When the stored search set is null, nothing is bound and the results panel is left
			// as it is.
			BindSearchResults(SessionSearchResults);
			foreach (ListItem item in dropDownListSearchBy.Items)
			{
				// If SessionSearchBy matches no item, for example on the first visit when it is
				// null, no option is marked as selected here.
				if (item.Value == SessionSearchBy)
				{
					item.Selected = true;
				}
			}
			textBoxSearchFor.Text = SessionSearchFor;
		}
		#endregion

		#region Rendering code
		/// <summary>
		/// Renders the header
		/// </summary>
		/// <param name="accessRightBase">Type of the access right</param>
		private void RenderAdministrativeAccessRightsHeader(Type accessRightBase)
		{
			// The translation key is built from the access-right type name, so a type named X
			// looks up "GarlaZa.AdministrativeAccessRights.labelAccessRightX".
			labelName.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.labelAccessRight" + accessRightBase.Name);
		}

		/// <summary>
		/// Renders the menu
		/// </summary>
		private void RenderAdministrativeAccessRightsMenu()
		{
			buttonSave.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.itemSave");
		}

		/// <summary>
		/// Renders the search panel
		/// </summary>
		private void RenderAdministrativeAccessRightsSearch()
		{
			labelSearchFor.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.labelSearchFor");
			LoadDropDownListSearchBy();
			buttonSearch.Text = " " + GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonSearch") + " ";
		}

		/// <summary>
		/// Renders the table of groups and users with their access rights.
		/// </summary>
		private void RenderAdministrativeAccessRights(Type accessRightBase)
		{
			// Clears the rows first because this can run more than once per request: in Page_Load
			// and again in the Add or Remove handlers.
			tblAdministrativeAccessRights.Rows.Clear();

			TableRow trHeader = new TableRow();

			//	Cell with heading text
			TableHeaderCell headerName = new TableHeaderCell();
			headerName.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.labelGroupsUsers");
			headerName.CssClass = "td";
			headerName.ColumnSpan = 2;
			headerName.HorizontalAlign = HorizontalAlign.Left;
			trHeader.Cells.Add(headerName);

			// The index into this array becomes the checkbox ID suffix; with properties [Read,
			// HasChanges, Change], all bool, two columns appear and their checkboxes end in _0 and
			// _2.
			PropertyInfo[] properties = accessRightBase.GetProperties();
			TableCell emptyCell;
			TableHeaderCell headerAccessLevel;

			foreach (PropertyInfo pi in properties)
			{
				if (pi.PropertyType == typeof(bool) && pi.Name != "HasChanges")
				{
					emptyCell = EmptyCell(Unit.Pixel(40));
					emptyCell.CssClass = "td";
					trHeader.Cells.Add(emptyCell);

					headerAccessLevel = new TableHeaderCell();
					headerAccessLevel.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.AccessLevel" + pi.Name);
					headerAccessLevel.CssClass = "td";
					headerAccessLevel.Wrap = false;
					headerAccessLevel.HorizontalAlign = HorizontalAlign.Center;
					trHeader.Cells.Add(headerAccessLevel);
				}
			}

			//	Cell with empty space to left of remove option
			TableCell fillHeaderCell = EmptyCell(Unit.Percentage(100));
			// A spacer at 100% width pushes the remove button to the right edge.
			fillHeaderCell.CssClass = "td";
			trHeader.Cells.Add(fillHeaderCell);

			TableCell removeHeaderCell = new TableCell();
			removeHeaderCell.Text = "&nbsp;";
			removeHeaderCell.CssClass = "td";
			removeHeaderCell.Wrap = false;
			trHeader.Cells.Add(removeHeaderCell);

			TableRow trMembers = new TableRow();
			trMembers.CssClass = "thead";
			trMembers.Cells.Add(new TableCell());
			trMembers.Cells[0].CssClass = "td";
			trMembers.Cells[0].Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.Members");
			// The name header spans two columns but counts as one cell, hence the +1; with two
			// rights the header has 7 cells and each member row has 8 (image, name, 2×2, fill,
			// remove), so the span is 8.
			trMembers.Cells[0].ColumnSpan = trHeader.Cells.Count + 1;
			tblAdministrativeAccessRights.Rows.Add(trMembers);

			// The members caption row goes above the column header row.
			tblAdministrativeAccessRights.Rows.Add(trHeader);

			foreach (int groupId in ViewStateGroupCollection)
			{
				// Groups the security store no longer returns are skipped in rendering but stay in
				// ViewStateGroupCollection.
				IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
				if (group != null)
				{
					object accessRight = null;
					// A group added from search has no dictionary entry yet, so its checkboxes
					// start from a fresh instance with that type's default values.
					if (ViewStateGroupAccessRights.ContainsKey(groupId))
					{
						accessRight = ViewStateGroupAccessRights[groupId];
					}
					else
					{
						accessRight = Activator.CreateInstance(accessRightBase);
					}
					//	Row with group information
					TableRow trGroup = new TableRow();

					//	Cell with image
					TableCell tdGroupImage = new TableCell();
					tdGroupImage.CssClass = "td";
					Image groupImage = new Image();
					groupImage.ImageUrl = "../images/security/group_small.png";
					groupImage.Width = 16;
					groupImage.Height = 16;
					tdGroupImage.Controls.Add(groupImage);

					// Tags the row as "group_<id>" in the second control of the first cell;
					// SaveAccessRights finds member rows by that control count and parses the
					// value, while the caption and header rows have no controls there.
					HtmlInputHidden hidden = new HtmlInputHidden();
					hidden.Value = "group_" + group.ID;
					tdGroupImage.Controls.Add(hidden);
						
					trGroup.Cells.Add(tdGroupImage);

					//	Cell with group name and link to EditGroup
					TableCell tdGroupName = new TableCell();
					tdGroupName.Text = "&nbsp;<a href=EditGroup.aspx?task=load&groupId=" + group.ID + ">" + System.Web.HttpUtility.HtmlEncode(group.Name) + "</a>";
					tdGroupName.Wrap = false;
					tdGroupName.CssClass = "td";
					trGroup.Cells.Add(tdGroupName);

					for (int i = 0; i < properties.Length; i++)
					{
						if (properties[i].PropertyType == typeof(bool) && properties[i].Name != "HasChanges")
						{
							TableCell empChange = EmptyCell(Unit.Pixel(40));
							empChange.CssClass = "td";
							trGroup.Cells.Add(empChange);

							TableCell checkCell = new TableCell();
							checkCell.HorizontalAlign = HorizontalAlign.Center;
							CheckBox newCheckBox = new CheckBox();
							// The ID is unique per group and property index and stays the same
							// across postbacks, so the posted checked state maps back to the same
							// box.
							newCheckBox.ID = "access_checkbox_group_" + group.ID + "_" + i;
							// Carries the property name; SaveAccessRights passes it to GetProperty
							// to write the checked state back.
							newCheckBox.Attributes["value"] = properties[i].Name;
							newCheckBox.Checked = Convert.ToBoolean(properties[i].GetValue(accessRight, null));

							checkCell.Controls.Add(newCheckBox);

							checkCell.CssClass = "td";
							trGroup.Cells.Add(checkCell);
						}
					}

					//	Cell with empty space to left of remove option
					TableCell empGroup = EmptyCell(Unit.Percentage(100));
					empGroup.CssClass = "td";
					trGroup.Cells.Add(empGroup);

					//	Cell with the remove option
					trGroup.Cells.Add(RemoveCell("Group", "" + group.ID));

					tblAdministrativeAccessRights.Rows.Add(trGroup);
				}
			}

			// User rows are built like group rows but are tagged "user_<id>" and link to EditUser.
			foreach (int userId in ViewStateUserCollection)
			{
				IUser user = Settings.DefaultSecurity.GetUser(userId);
				if (user != null)
				{
					object accessRight = null;
					if (ViewStateUserAccessRights.ContainsKey(userId))
					{
						accessRight = ViewStateUserAccessRights[userId];
					}
					else
					{
						accessRight = Activator.CreateInstance(accessRightBase);
					}
					//	Row with user information
					TableRow trUser = new TableRow();

					//	Cell with image
					TableCell tdUserImage = new TableCell();
					tdUserImage.CssClass = "td";
					Image userImage = new Image();
					userImage.ImageUrl = "../images/security/user_small.png";
					userImage.Width = 16;
					userImage.Height = 16;
					tdUserImage.Controls.Add(userImage);

					HtmlInputHidden hidden = new HtmlInputHidden();
					hidden.Value = "user_" + user.ID;
					tdUserImage.Controls.Add(hidden);
						
					trUser.Cells.Add(tdUserImage);

					//	Cell with user full name and link to EditUser
					TableCell tdUser = new TableCell();
					string fullName = "";
					// The name shows as "Given Sur (login)" only when both name parts are set;
					// otherwise the login name alone is shown.
					if (user.GivenName != null && user.SurName != null)
					{
						fullName = user.GivenName + " " + user.SurName  + " (" + user.UserName + ")";
					}
					else
					{
						fullName = user.UserName;
					}
					tdUser.Text = "&nbsp;<a href=EditUser.aspx?task=load&userId=" + user.ID + " class=\"editLabel\">" + System.Web.HttpUtility.HtmlEncode(fullName) + "</a>";
					tdUser.Wrap = false;
					tdUser.CssClass = "td";
					trUser.Cells.Add(tdUser);

					for (int i = 0; i < properties.Length; i++)
					{
						if (properties[i].PropertyType == typeof(bool) && properties[i].Name != "HasChanges")
						{
							TableCell empChange = EmptyCell(Unit.Pixel(40));
							empChange.CssClass = "td";
							trUser.Cells.Add(empChange);

							TableCell checkCell = new TableCell();
							checkCell.HorizontalAlign = HorizontalAlign.Center;
							checkCell.CssClass = "td";
							CheckBox newCheckBox = new CheckBox();
							newCheckBox.ID = "access_checkbox_user_" + user.ID + "_" + i;
							newCheckBox.Attributes["value"] = properties[i].Name;
							newCheckBox.Checked = Convert.ToBoolean(properties[i].GetValue(accessRight, null));

							checkCell.Controls.Add(newCheckBox);
							trUser.Cells.Add(checkCell);
						}
					}

					//	Cell with empty space to left of remove option
					TableCell empUser = EmptyCell(Unit.Percentage(100));
					empUser.CssClass = "td";
					trUser.Cells.Add(empUser);

					//	Cell with the remove option
					trUser.Cells.Add(RemoveCell("User", "" + user.ID));

					tblAdministrativeAccessRights.Rows.Add(trUser);
				}
			}
		}

		/// <summary>
		/// Makes an empty cell
		/// </summary>
		/// <param name="width">Width of the cell</param>
		/// <returns>The empty cell</returns>
		private TableCell EmptyCell(Unit width)
		{
			// The 1-pixel-high spacer image keeps the cell at the given width even though the cell
			// has no text.
			TableCell newCell = new TableCell();
			Image newImage = new Image();
			newImage.ImageUrl = "../images/pixel.gif";
			newImage.Height = Unit.Pixel(1);
			newImage.Width = width;
			newCell.Controls.Add(newImage);
			newCell.Width = width;
			return newCell;
		}
		#endregion

		#region Search methods
		/// <summary>
		/// Loads the dropdown list with entities used to search for groups and/or users
		/// </summary>
		private void LoadDropDownListSearchBy()
		{
			//	access keys
			string optionSearchByAll = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByAll");
			string optionSearchByGroups = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByGroups");
			string optionSearchByUsers = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByUsers");

			// These values ("all", "groups", "users") are the keys LoadSearchResults switches on
			// and SetSessionSearchState matches against.
			ListItem searchByAll = new ListItem(optionSearchByAll, "all");
			ListItem searchByGroups = new ListItem(optionSearchByGroups, "groups");
			ListItem searchByUsers = new ListItem(optionSearchByUsers, "users");

			dropDownListSearchBy.Items.Add(searchByAll);
			dropDownListSearchBy.Items.Add(searchByGroups);
			dropDownListSearchBy.Items.Add(searchByUsers);
		}

		/// <summary>
		/// Loads the search results
		/// </summary>
		private DataSet LoadSearchResults()
		{
			// Both panels start hidden; BindSearchResults shows the results panel only when a
			// non-null set comes back.
			panelAdministrativeAccessRightsSearchResults.Visible = false;
			panelAdministrativeAccessRightsNotFound.Visible = false;

			//	Results from the search
			DataSet searchResults = new DataSet();
			DataTable searchResultsTable = new DataTable();
			searchResults.Tables.Add(searchResultsTable);

			// LoadGroupRows and LoadUserRows fill rows by index, so this column order (icon, link,
			// name, add, id) must stay as it is.
			DataColumn searchResultsImage = new DataColumn("icon");
			DataColumn searchResultsLink = new DataColumn("link");
			DataColumn searchResultsName = new DataColumn("name");
			DataColumn searchResultsAdd = new DataColumn("add");
			DataColumn searchResultsId = new DataColumn("id");

			searchResultsTable.Columns.Add(searchResultsImage);
			searchResultsTable.Columns.Add(searchResultsLink);
			searchResultsTable.Columns.Add(searchResultsName);
			searchResultsTable.Columns.Add(searchResultsAdd);
			searchResultsTable.Columns.Add(searchResultsId);

			//	store values locally
			string searchFor = textBoxSearchFor.Text;
			string searchBy = dropDownListSearchBy.SelectedItem.Value;

			switch (searchBy)
			{
				case "all":
					// Both loaders return the same table they were given, so "all" puts group rows
					// first and then user rows in one table.
					searchResultsTable = LoadGroupRows(searchFor, searchResultsTable);
					searchResultsTable = LoadUserRows(searchFor, searchResultsTable);
					break;
				case "groups":
					searchResultsTable = LoadGroupRows(searchFor, searchResultsTable);
					break;
				case "users":
					searchResultsTable = LoadUserRows(searchFor, searchResultsTable);
					break;
				default:
					break;
			}
			//	Display message if no results are found
			if (searchBy.Equals("groups") && m_isGroupNotFound)
			{
				panelAdministrativeAccessRightsNotFound.Visible = true; 
				labelNotFound.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + " - <b>" +
					textBoxSearchFor.Text + "</b> - " + GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringGroups");
			}
			else if (searchBy.Equals("users") && m_isUserNotFound)
			{
				panelAdministrativeAccessRightsNotFound.Visible = true;
				labelNotFound.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + " - <b>" +
					textBoxSearchFor.Text + "</b> - " + GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringUsers");
			}
			else if (searchBy.Equals("all") && m_isGroupNotFound && m_isUserNotFound)
			{
				panelAdministrativeAccessRightsNotFound.Visible = true;
				labelNotFound.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + " - <b>" +
					textBoxSearchFor.Text + "</b> - " + GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringAll");
			}
			else
			{
				return searchResults;
			}
			// Null tells the callers there is nothing to bind, and the session then stores null.
			return null;
		}

		/// <summary>
		/// Load the search results for the groups
		/// </summary>
		/// <param name="searchFor">Text to search for</param>
		/// <param name="dt">Table receiving the results</param>
		/// <returns>The table with the found groups</returns>
		private DataTable LoadGroupRows(string searchFor, DataTable dt)
		{
			// The search runs against the handler named in the query string.
			GroupCollection groups = Settings.Security[ViewStateSecurityHandler].FindGroups(searchFor);

			if (groups.Count > 0)
			{
				foreach (IGroup group in groups)
				{
					DataRow newSearchResultRow = dt.NewRow();
					newSearchResultRow[0] = "../images/security/group_small.png";
					newSearchResultRow[1] = "EditGroup.aspx?task=load&groupId=" + group.ID;
					newSearchResultRow[2] = group.Name;
					// The add column holds the command name that buttonAdd_Command dispatches on,
					// and the id column holds the group ID.
					newSearchResultRow[3] = "AddGroup";
					newSearchResultRow[4] = group.ID;
					dt.Rows.Add(newSearchResultRow);
				}
			}
			else
			{
				m_isGroupNotFound = true;
			}
			return dt;
		}

		/// <summary>
		/// Load the search results for the users
		/// </summary>
		/// <param name="searchFor">Text to search for</param>
		/// <param name="dt">Table receiving the results</param>
		/// <returns>The table with the found users</returns>
		private DataTable LoadUserRows(string searchFor, DataTable dt)
		{
			UserCollection users = Settings.Security[ViewStateSecurityHandler].FindUsers(searchFor);

			if (users.Count > 0)
			{
				foreach (IUser user in users)
				{
					DataRow newSearchResultRow = dt.NewRow();
					string fullName = "";
					if (user.GivenName != null && user.SurName != null)
					{
						fullName = user.GivenName + " " + user.SurName  + " (" + user.UserName + ")";
					}
					else
					{
						fullName = user.UserName;
					}
					newSearchResultRow[0] = "../images/security/user_small.png";
					newSearchResultRow[1] = "EditUser.aspx?task=load&userId=" + user.ID;
					newSearchResultRow[2] = fullName;
					newSearchResultRow[3] = "AddUser";
					newSearchResultRow[4] = user.ID;
					dt.Rows.Add(newSearchResultRow);
				}
			}
			else
			{
				m_isUserNotFound = true;
			}
			return dt;
		}

		/// <summary>
		/// Bind the repeater to the search results
		/// </summary>
		/// <param name="dataSet">search results</param>
		private void BindSearchResults(DataSet dataSet)
		{
			// A null set leaves the results panel hidden and the repeater unchanged.
			if (dataSet != null)
			{
				panelAdministrativeAccessRightsSearchResults.Visible = true;
				repeaterSearchResults.DataSource = dataSet;
				repeaterSearchResults.DataBind();
				// DataBind recreates the repeater items, so handlers attached earlier in Page_Load
				// would not reach the new add buttons.
				BindAddCommand();
			}
		}
		#endregion

		#region Button methods
		/// <summary>
		/// Bind add group/user to the button
		/// </summary>
		private void BindAddCommand()
		{
			foreach (RepeaterItem item in repeaterSearchResults.Items)
			{
				// Every repeater item is expected to contain a buttonAdd; a missing one makes
				// FindControl return null and the next line throw.
				Button addButton = (Button) item.FindControl("buttonAdd");
				addButton.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonAdd");
				addButton.Command += new CommandEventHandler(buttonAdd_Command);
			}
		}

		private void buttonAdd_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			// The command argument is parsed as the numeric ID; any other command name is ignored.
			if (e.CommandName.Equals("AddGroup"))
			{
				AddGroup(Convert.ToInt32(e.CommandArgument));
				return;
			}
			if (e.CommandName.Equals("AddUser"))
			{
				AddUser(Convert.ToInt32(e.CommandArgument));
				return;
			}
		}
		#endregion

		#region Button actions
		private void AddGroup(int groupId)
		{
			// Adding a group that is already listed does nothing.
			foreach (int id in ViewStateGroupCollection)
			{
				if (id == groupId)
				{
					return;
				}
			}

			ViewStateGroupCollection.Add(groupId);
			// Copies the current ticks of the existing rows into view state before the table is
			// rebuilt, so unsaved edits survive; nothing is written to the store.
			SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightSectionId);
			RenderAdministrativeAccessRights(ViewStateAccessRightBase);
		}

		/// <summary>
		/// Works like AddGroup, but for users: a duplicate ID is ignored, the ticks are synced and
		/// the table is rendered again.
		/// </summary>
		private void AddUser(int userId)
		{
			foreach (int id in ViewStateUserCollection)
			{
				if (id == userId)
				{
					return;
				}
			}
			
			ViewStateUserCollection.Add(userId);
			SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightSectionId);
			RenderAdministrativeAccessRights(ViewStateAccessRightBase);
		}
		#endregion

		#region Save methods
		private void SaveAccessRights(bool saveToDb, Type accessRightBase, int sectionId)
		{
			// Removals are applied to the store before the remaining members are updated.
			if(saveToDb)
			{
				foreach (int userId in ViewStateRemovedUsers)
				{
					IUser user = Settings.Security[ViewStateSecurityHandler].GetUser(userId);
					Settings.Security[ViewStateSecurityHandler].RemoveUserAdministrativeAccessRights(sectionId, user);
				}

				foreach(int groupId in ViewStateRemovedGroups)
				{
					IGroup group = Settings.Security[ViewStateSecurityHandler].GetGroup(groupId);
					Settings.Security[ViewStateSecurityHandler].RemoveGroupAdministrativeAccessRights(sectionId, group);
				}
			}

			foreach(TableRow row in tblAdministrativeAccessRights.Rows)
			{
				// Only member rows carry two controls in the first cell (image and hidden tag);
				// the caption and header rows are skipped.
				if (row.Cells[0].Controls.Count == 2)
				{
					// A value such as "group_12" splits into ["group", "12"].
					string[] idName = ((HtmlInputHidden)row.Cells[0].Controls[1]).Value.Split('_');

					object accessRight = null;
					// Check if it's a group og user
					int groupId = -1;
					int userId = -1;
					// Any tag other than "group" is treated as a user.
					if (idName[0] == "group")
					{
						groupId = Convert.ToInt32(idName[1]);
						if (ViewStateGroupAccessRights.ContainsKey(groupId))
						{
							accessRight = ViewStateGroupAccessRights[groupId];
						}
						else
						{
							accessRight = Activator.CreateInstance(accessRightBase);
						}
					}
					else
					{
						userId = Convert.ToInt32(idName[1]);
						if (ViewStateUserAccessRights.ContainsKey(userId))
						{
							accessRight = ViewStateUserAccessRights[userId];
						}
						else
						{
							accessRight = Activator.CreateInstance(accessRightBase);
						}
					}

					if (accessRight != null)
					{

						// Stores the object in the dictionary, which gives newly added members an
						// entry, then copies each checkbox's state onto the property named in its
						// value attribute.
						foreach (TableCell tc in row.Cells)
						{
							if (idName[0] == "group")
							{
								ViewStateGroupAccessRights[groupId] = accessRight;
							}
							else
							{
								ViewStateUserAccessRights[userId] = accessRight;
							}
							foreach (System.Web.UI.Control c in tc.Controls)
							{
								if (c is CheckBox)
								{
									CheckBox currentCheckBox = (CheckBox) c;

									// GetProperty is looked up by the property name the checkbox
									// carried when it was rendered.
									PropertyInfo pi = accessRightBase.GetProperty(currentCheckBox.Attributes["value"]);
									pi.SetValue(accessRight , currentCheckBox.Checked, null);
								}
							}
						}

						if(saveToDb)
						{
							ViewStateUserAccessRights[userId] = accessRight;

							if (idName[0] == "group")
							{
								// The group is fetched through DefaultSecurity, its rights for
								// this section are replaced, and the update goes through the
								// query-string handler.
								IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
								group.AdministrativeAccessRights[ViewStateAccessRightSectionId] = accessRight;			
								Settings.Security[ViewStateSecurityHandler].UpdateGroup(group);
							}
							else
							{
								IUser user = Settings.DefaultSecurity.GetUser(userId);
								user.AdministrativeAccessRights[ViewStateAccessRightSectionId] = accessRight;
								Settings.Security[ViewStateSecurityHandler].UpdateUser(user);
							}
						}
					}
				}
			}

			if(saveToDb)
			{
				// Cleared after a save so the same removals are not applied again.
				ViewStateRemovedGroups.Clear();
				ViewStateRemovedUsers.Clear();
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Sets the focus to searchTextBox
		/// </summary>
		private void SetFocusOnTextBox()
		{
			// Builds a startup script that focuses the search box, using getElementById where the
			// browser has it and document.all otherwise.
			StringBuilder script = new StringBuilder();
			script.Append("<script language=\"javascript\">");
				//	Mozilla-based browsers
			script.Append("if(document.getElementById) {");
			script.Append("var textBox = document.getElementById(\"" + textBoxSearchFor.ClientID + "\");");
			script.Append("if(textBox != null) { textBox.focus(); }}");
				//	IE
			script.Append("else if(document.all) {");
			script.Append("var textBox = document.all[\"" + textBoxSearchFor.ClientID + "\"];");
			script.Append("if(textBox != null) { textBox.focus(); }}");
			script.Append("</script>");

			// The "focus" key ensures the script is registered only once per request.
			if (!IsStartupScriptRegistered("focus"))
			{
				Page.RegisterStartupScript("focus", script.ToString());
			}
		}
		#endregion
	
		#region Web section methods
		#region Add/Remove methods
		private TableCell RemoveCell(string commandName, string commandArgument)
		{
			TableCell cell = new TableCell();
			cell.CssClass = "td";

			Button button = new Button();
			button.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonRemoveAccess");
			// The ID has the form removeButton_Group_12, which stays the same across requests so
			// the rebuilt button can raise its Command on postback.
			button.ID = "removeButton_" + commandName + "_" + commandArgument;
			button.CssClass = "button";
			button.CommandName = commandName;
			button.CommandArgument = commandArgument;
			button.Command += new CommandEventHandler(removeButton_Command);
			cell.Controls.Add(button);

			return cell;
		}

		/// <summary>
		/// The user's dictionary entry is kept, so adding the same user back before saving restores
		/// the rights shown earlier.
		/// </summary>
		private void RemoveUser(int userId)
		{
			if (ViewStateUserCollection.Contains(userId))
			{
				ViewStateUserCollection.Remove(userId);
			}
			// The ID is recorded at most once, so the next save revokes the rights in the store.
			if (!ViewStateRemovedUsers.Contains(userId)) 
			{
				ViewStateRemovedUsers.Add(userId);
			}

			SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightSectionId);
			RenderAdministrativeAccessRights(ViewStateAccessRightBase);
		}

		/// <summary>
		/// Mirrors RemoveUser for groups: the ID leaves the visible list, is queued for removal and
		/// the table is rebuilt.
		/// </summary>
		private void RemoveGroup(int groupId)
		{
			if (ViewStateGroupCollection.Contains(groupId))
			{
				ViewStateGroupCollection.Remove(groupId);
			}
			if (!ViewStateRemovedGroups.Contains(groupId)) 
			{
				ViewStateRemovedGroups.Add(groupId);
			}

			SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightSectionId);
			RenderAdministrativeAccessRights(ViewStateAccessRightBase);
		}
		#endregion

		#region Eventhandling
		private void removeButton_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			// Dispatches on the command name set in RemoveCell; any other name is ignored.
			if (e.CommandName.Equals("Group"))
			{
				RemoveGroup(System.Convert.ToInt32(e.CommandArgument));
				return;
			}
			if (e.CommandName.Equals("User"))
			{
				RemoveUser (System.Convert.ToInt32(e.CommandArgument));
				return;
			}
		}
		#endregion
		#endregion
		
		#region Control events
		/// <summary>
		/// General event handling
		/// </summary>
		/// <param name="e">Nothing</param>
		override protected void OnInit(EventArgs e)
		{
			// Wires the Save handler before base.OnInit, so it is in place before postback events
			// are raised.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Control settings
		/// </summary>
		private void InitializeComponent()
		{
			buttonSave.Click += new EventHandler(ButtonSave_Click);
		}

		/// <summary>
		/// Saves the access rights to database
		/// </summary>
		/// <param name="sender">Control that fired the event</param>
		/// <param name="e">Nothing</param>
		private void ButtonSave_Click(object sender, System.EventArgs e)
		{
			// The Change right is checked again here, so the write path does not depend on
			// CheckAccess having disabled the menu.
			if (!Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Security.Change)
			{
				throw new AccessDeniedException();
			}

			//	Save infromation
			SaveAccessRights(true, ViewStateAccessRightBase, ViewStateAccessRightSectionId);

		}

		/// <summary>
		/// Buttonsearch eventhandling
		/// </summary>
		/// <param name="sender">Control that fired the event</param>
		/// <param name="e">Nothing</param>
		protected void buttonSearch_Click(object sender, EventArgs e)
		{
			// Stored before the search runs, so the next visit restores the text and the option.
			SessionSearchFor = textBoxSearchFor.Text;
			SessionSearchBy = dropDownListSearchBy.SelectedItem.Value;

			DataSet results = LoadSearchResults();
			// Null when nothing was found, which SetSessionSearchState then skips on the next
			// visit.
			SessionSearchResults = results;
			BindSearchResults(results);
		}
		#endregion
	}
}
