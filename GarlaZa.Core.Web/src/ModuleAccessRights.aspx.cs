/*
 * Lets an administrator choose which groups and users hold access rights on the module named by
 * the "module" query string, and which boolean rights each one has. On the first request it loads
 * the module's member ids and their current rights objects into view state. On every request it
 * rebuilds the rights table from that state, with one checkbox column per boolean property of the
 * rights type. Add buttons from a session-backed search, and the Remove buttons on each row,
 * change only the view-state lists. Before each redraw they call SaveAccessRights with false, so
 * that checkbox edits are carried over. Only the Save button writes to the security store and
 * applies removals.
 */
namespace GarlaZa.Core.Web {
	
	
	/// <summary>
	/// Page class whose state between postbacks lives in view-state properties (members and rights)
	/// and session properties (last search). Dynamic controls are rebuilt on every request.
	/// </summary>
	public class ModuleAccessRights : System.Web.UI.Page {
		
		/// <summary>
		/// Set by LoadGroupRows when FindGroups returns nothing. LoadSearchResults reads it to
		/// choose the not-found message. A new page instance is made per request, so the flag
		/// starts each request as false.
		/// </summary>
		private bool m_isGroupNotFound;
		
		/// <summary>
		/// Counterpart of the group flag, set by LoadUserRows when FindUsers returns nothing.
		/// </summary>
		private bool m_isUserNotFound;
		
		protected System.Web.UI.WebControls.Label labelName;
		
		/// <summary>
		/// Disabled by CheckAccess when the current user may read but not change security settings.
		/// </summary>
		protected System.Web.UI.WebControls.Panel panelModuleAccessRightsMenu;
		
		protected System.Web.UI.WebControls.Button buttonSave;
		
		protected System.Web.UI.WebControls.Panel panelModuleAccessRightsMain;
		
		protected System.Web.UI.WebControls.Panel panelModuleAccessRightsSearch;
		
		protected System.Web.UI.WebControls.Label labelSearchFor;
		
		protected System.Web.UI.WebControls.TextBox textBoxSearchFor;
		
		protected System.Web.UI.WebControls.DropDownList dropDownListSearchBy;
		
		protected System.Web.UI.WebControls.Button buttonSearch;
		
		protected System.Web.UI.WebControls.Panel panelModuleAccessRightsSearchResults;
		
		/// <summary>
		/// Every item of this repeater must contain a Button with ID "buttonAdd", because
		/// BindAddCommand casts and uses it without a check.
		/// </summary>
		protected System.Web.UI.WebControls.Repeater repeaterSearchResults;
		
		protected System.Web.UI.WebControls.Panel panelModuleAccessRightsNotFound;
		
		protected System.Web.UI.WebControls.Label labelNotFound;
		
		protected System.Web.UI.WebControls.Panel panelModuleAccessRights;
		
		/// <summary>
		/// Cleared and refilled from scratch by RenderModuleAccessRights on every request and after
		/// each add or remove.
		/// </summary>
		protected System.Web.UI.WebControls.Table tblModuleAccessRights;
		
		/// <summary>
		/// Order matters here. Access is checked first, so that a denied user gets the exception
		/// before anything else runs. The rights table is rebuilt on every request, postbacks
		/// included, so its dynamic checkboxes and remove buttons exist again before their posted
		/// values and Command events are handled.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
			this.CheckAccess();
			// Read from the query string on every request, which replaces whatever view state
			// held. Without a "module" value it is null.
			ViewStateAccessRightModuleId = Request.QueryString["module"];
			ViewStateAccessRightBase = typeof(GarlaZa.Security.ModuleAccessRights);
			if ((this.IsPostBack == false)) {
				// The lists and dictionaries are created only on the first request. On postbacks
				// they come back from view state.
				ViewStateRemovedGroups = new System.Collections.Generic.List<int>();
				ViewStateRemovedUsers = new System.Collections.Generic.List<int>();
				ViewStateGroupCollection = new System.Collections.Generic.List<int>();
				ViewStateUserCollection = new System.Collections.Generic.List<int>();
				ViewStateUserAccessRights = new System.Collections.Generic.Dictionary<int, GarlaZa.Core.Modules.Security.IModuleAccessRights>();
				ViewStateGroupAccessRights = new System.Collections.Generic.Dictionary<int, GarlaZa.Core.Modules.Security.IModuleAccessRights>();
				// With no module id, every collection stays empty and the table shows only its two
				// header rows.
				if ((ViewStateAccessRightModuleId != null)) {
					GarlaZa.Core.Modules.Security.GroupCollection groupCollection = Settings.DefaultSecurity.GetModuleGroups(ViewStateAccessRightModuleId);
					foreach (GarlaZa.Core.Modules.Security.IGroup aGroup in groupCollection) {
						ViewStateGroupCollection.Add(aGroup.ID);
						// Dictionary.Add throws if the store returns the same group id twice.
						ViewStateGroupAccessRights.Add(aGroup.ID, aGroup.GetModuleAccessRights(ViewStateAccessRightModuleId));
					}
					GarlaZa.Core.Modules.Security.UserCollection userCollection = Settings.DefaultSecurity.GetModuleUsers(ViewStateAccessRightModuleId);
					foreach (GarlaZa.Core.Modules.Security.IUser aUser in userCollection) {
						ViewStateUserCollection.Add(aUser.ID);
						ViewStateUserAccessRights.Add(aUser.ID, aUser.GetModuleAccessRights(ViewStateAccessRightModuleId));
					}
				}
			}
			// This runs before any postback event handler, so SaveAccessRights later reads the
			// checkboxes that were rebuilt here, carrying the posted checked states.
			RenderModuleAccessRights(ViewStateAccessRightBase);
			this.RenderModuleAccessRightsMenu();
			// Labels, dropdown items and the restored search are set up once. They persist through
			// view state on later postbacks.
			if ((this.Page.IsPostBack == false)) {
				this.labelName.Text = (GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.ModuleAccessRights.labelName") + System.Web.HttpUtility.HtmlEncode(Request.QueryString["title"]));
				this.RenderModuleAccessRightsSearch();
				this.SetSessionSearchState();
			}
			// Repeater items are recreated from view state on each postback, but their event
			// handlers are not stored. Re-attaching here lets an Add click reach
			// buttonAdd_Command.
			this.SetFocusOnTextBox();
			this.BindAddCommand();
		}
		
		/// <summary>
		/// A missing Read right stops the page with AccessDeniedException. A missing Change right
		/// only disables the menu panel, and ButtonSave_Click checks that right again on the
		/// server.
		/// </summary>
		private void CheckAccess() {
			GarlaZa.Core.Modules.Security.IUser currentUser = Settings.DefaultSecurity.CurrentUser;
			if ((currentUser.TotalAdministrativeAccessRights.Security.Read == false)) {
				throw new GarlaZa.Security.AccessDeniedException();
			}
			if ((currentUser.TotalAdministrativeAccessRights.Security.Change == false)) {
				this.panelModuleAccessRightsMenu.Enabled = false;
			}
		}
		
		/// <summary>
		/// Restores the last search of this session. BindSearchResults ignores null, so when there
		/// was no earlier search, or it found nothing, the results panel stays hidden. This must
		/// run after LoadDropDownListSearchBy has added the items it selects from. A null
		/// SessionSearchBy matches no item and leaves the default selection.
		/// </summary>
		private void SetSessionSearchState() {
			this.BindSearchResults(this.SessionSearchResults);
			foreach (System.Web.UI.WebControls.ListItem listItem in this.dropDownListSearchBy.Items) {
				if ((listItem.Value == this.SessionSearchBy)) {
					listItem.Selected = true;
				}
			}
			this.textBoxSearchFor.Text = this.SessionSearchFor;
		}
		
		private void RenderModuleAccessRightsMenu() {
			this.buttonSave.Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.itemSave");
		}
		
		private void RenderModuleAccessRightsSearch() {
			this.labelSearchFor.Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.labelSearchFor");
			this.LoadDropDownListSearchBy();
			// The translated caption is padded with a space on each side.
			this.buttonSearch.Text = (" " + (GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonSearch") + " "));
		}
		
		/// <summary>
		/// Builds two header rows and then one row per group and per user. Each row has an icon
		/// cell and a name cell, then a 40-pixel spacer plus a checkbox for each boolean property,
		/// then a 100% fill cell and a remove-button cell. For a rights type with 3 eligible
		/// properties, a member row has 2 + 6 + 2 = 10 cells.
		/// </summary>
		private void RenderModuleAccessRights(System.Type accessRightBase) {
			this.tblModuleAccessRights.Rows.Clear();
			System.Web.UI.WebControls.TableRow accessRightTableRow = new System.Web.UI.WebControls.TableRow();
			System.Web.UI.WebControls.TableHeaderCell accessRightTableHeaderCell = new System.Web.UI.WebControls.TableHeaderCell();
			accessRightTableHeaderCell.Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.labelGroupsUsers");
			accessRightTableHeaderCell.CssClass = "td";
			accessRightTableHeaderCell.ColumnSpan = 2;
			accessRightTableHeaderCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
			accessRightTableRow.Cells.Add(accessRightTableHeaderCell);
			// The same property array drives the headers and every member row, so columns line up.
			// Checkbox IDs embed each property's index in this array.
			System.Reflection.PropertyInfo[] properties = accessRightBase.GetProperties();
			System.Web.UI.WebControls.TableCell spacerCell;
			foreach (System.Reflection.PropertyInfo propertyInfo in properties) {
				// Only bool properties become columns, and HasChanges is left out.
				if (((propertyInfo.PropertyType == typeof(bool))
							&& (propertyInfo.Name != "HasChanges"))) {
					spacerCell = this.EmptyCell(System.Web.UI.WebControls.Unit.Pixel(40));
					spacerCell.CssClass = "td";
					accessRightTableRow.Cells.Add(spacerCell);
					System.Web.UI.WebControls.TableHeaderCell accessLevelHeaderCell = new System.Web.UI.WebControls.TableHeaderCell();
					accessLevelHeaderCell.Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation(("GarlaZa.AdministrativeAccessRights.AccessLevel" + propertyInfo.Name));
					accessLevelHeaderCell.CssClass = "td";
					accessLevelHeaderCell.Wrap = false;
					accessLevelHeaderCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
					accessRightTableRow.Cells.Add(accessLevelHeaderCell);
				}
			}
			System.Web.UI.WebControls.TableCell fillHeaderCell = this.EmptyCell(System.Web.UI.WebControls.Unit.Percentage(100));
			fillHeaderCell.CssClass = "td";
			accessRightTableRow.Cells.Add(fillHeaderCell);
			System.Web.UI.WebControls.TableCell removeHeaderCell = new System.Web.UI.WebControls.TableCell();
			removeHeaderCell.Text = "&nbsp;";
			removeHeaderCell.CssClass = "td";
			removeHeaderCell.Wrap = false;
			accessRightTableRow.Cells.Add(removeHeaderCell);
			System.Web.UI.WebControls.TableRow memberHeaderTableRow = new System.Web.UI.WebControls.TableRow();
			memberHeaderTableRow.CssClass = "thead";
			memberHeaderTableRow.Cells.Add(new System.Web.UI.WebControls.TableCell());
			memberHeaderTableRow.Cells[0].CssClass = "td";
			memberHeaderTableRow.Cells[0].Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.Members");
			// The column header row has one cell fewer than a member row, because its first cell
			// spans two columns. With 3 properties it has 1 + 6 + 2 = 9 cells, so this span is 10,
			// the full width of a member row.
			memberHeaderTableRow.Cells[0].ColumnSpan = (accessRightTableRow.Cells.Count + 1);
			this.tblModuleAccessRights.Rows.Add(memberHeaderTableRow);
			// The two header rows lack the icon-plus-hidden-field pair in their first cell, so
			// SaveAccessRights passes over them.
			this.tblModuleAccessRights.Rows.Add(accessRightTableRow);
			GarlaZa.Core.Modules.Security.IGroup group;
			GarlaZa.Core.Modules.Security.IModuleAccessRights groupTotalModuleAccessRights;
			foreach (int groupId in ViewStateGroupCollection) {
				// Ids for which GetGroup returns null are skipped when drawing, but they stay in
				// the view-state list.
				group = Settings.DefaultSecurity.GetGroup(groupId);
				if ((group != null)) {
					// A group just added through search has no dictionary entry yet, so it is
					// shown with the defaults of a new ModuleAccessRights.
					if (ViewStateGroupAccessRights.ContainsKey(groupId)) {
						groupTotalModuleAccessRights = ViewStateGroupAccessRights[groupId];
					}
					else {
						groupTotalModuleAccessRights = new GarlaZa.Security.ModuleAccessRights();
					}
					System.Web.UI.WebControls.TableRow groupTableRow = new System.Web.UI.WebControls.TableRow();
					System.Web.UI.WebControls.TableCell groupTableCellIcon = new System.Web.UI.WebControls.TableCell();
					groupTableCellIcon.CssClass = "td";
					System.Web.UI.WebControls.Image groupImageIcon = new System.Web.UI.WebControls.Image();
					groupImageIcon.ImageUrl = "../images/security/group_small.png";
					groupImageIcon.Width = 16;
					groupImageIcon.Height = 16;
					groupTableCellIcon.Controls.Add(groupImageIcon);
					// This hidden field is the second control in the first cell. SaveAccessRights
					// uses that position to recognise member rows, and splits the value on '_';
					// for example, "group_12" gives "group" and "12".
					System.Web.UI.HtmlControls.HtmlInputHidden groupMarker = new System.Web.UI.HtmlControls.HtmlInputHidden();
					groupMarker.Value = ("group_" + group.ID);
					groupTableCellIcon.Controls.Add(groupMarker);
					groupTableRow.Cells.Add(groupTableCellIcon);
					System.Web.UI.WebControls.TableCell groupTableCellText = new System.Web.UI.WebControls.TableCell();
					groupTableCellText.Text = (("&nbsp;<a href=EditGroup.aspx?task=load&groupId=" + group.ID) 
								+ (">" 
								+ (System.Web.HttpUtility.HtmlEncode(group.Name) + "</a>")));
					groupTableCellText.Wrap = false;
					groupTableCellText.CssClass = "td";
					groupTableRow.Cells.Add(groupTableCellText);
					for (int controlIdCounter = 0; (controlIdCounter < properties.Length); controlIdCounter++) {
						if ((properties[controlIdCounter].PropertyType == typeof(bool))
									&& (properties[controlIdCounter].Name != "HasChanges")) {
							System.Web.UI.WebControls.TableCell groupTableCellEmpty = this.EmptyCell(System.Web.UI.WebControls.Unit.Pixel(40));
							groupTableCellEmpty.CssClass = "td";
							groupTableRow.Cells.Add(groupTableCellEmpty);
							System.Web.UI.WebControls.TableCell groupTableCellCheckBox = new System.Web.UI.WebControls.TableCell();
							groupTableCellCheckBox.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
							System.Web.UI.WebControls.CheckBox groupCheckBox = new System.Web.UI.WebControls.CheckBox();
							// The ID joins the group id and the property index, for example
							// access_checkbox_group_12_3. It stays the same across postbacks, so
							// ASP.NET restores the posted checked state into the rebuilt control.
							groupCheckBox.ID = (("access_checkbox_group_" + (group.ID + ("_" + controlIdCounter))));
							// The property name is kept on the checkbox, so SaveAccessRights can
							// set the value by name.
							groupCheckBox.Attributes["value"] = properties[controlIdCounter].Name;
							// Reads the current boolean value of this property from the group's
							// rights object through reflection.
							groupCheckBox.Checked = System.Convert.ToBoolean(properties[controlIdCounter].GetValue(groupTotalModuleAccessRights, null));
							groupTableCellCheckBox.Controls.Add(groupCheckBox);
							groupTableCellCheckBox.CssClass = "td";
							groupTableRow.Cells.Add(groupTableCellCheckBox);
						}
					}
					System.Web.UI.WebControls.TableCell groupTableCellFill = this.EmptyCell(System.Web.UI.WebControls.Unit.Percentage(100));
					groupTableCellFill.CssClass = "td";
					groupTableRow.Cells.Add(groupTableCellFill);
					// The remove button carries command "Group" and the group id, which
					// removeButton_Command dispatches on.
					groupTableRow.Cells.Add(this.RemoveCell("Group", group.ID.ToString()));
					this.tblModuleAccessRights.Rows.Add(groupTableRow);
				}
			}
			GarlaZa.Core.Modules.Security.IUser user;
			GarlaZa.Core.Modules.Security.IModuleAccessRights userTotalModuleAccessRights;
			foreach (int userId in ViewStateUserCollection) {
				user = Settings.DefaultSecurity.GetUser(userId);
				if ((user != null)) {
					if (ViewStateUserAccessRights.ContainsKey(userId)) {
						userTotalModuleAccessRights = ViewStateUserAccessRights[userId];
					}
					else {
						userTotalModuleAccessRights = new GarlaZa.Security.ModuleAccessRights();
					}
					System.Web.UI.WebControls.TableRow userTableRow = new System.Web.UI.WebControls.TableRow();
					System.Web.UI.WebControls.TableCell userTableCellIcon = new System.Web.UI.WebControls.TableCell();
					userTableCellIcon.CssClass = "td";
					System.Web.UI.WebControls.Image userImageIcon = new System.Web.UI.WebControls.Image();
					userImageIcon.ImageUrl = "../images/security/user_small.png";
					userImageIcon.Width = 16;
					userImageIcon.Height = 16;
					userTableCellIcon.Controls.Add(userImageIcon);
					System.Web.UI.HtmlControls.HtmlInputHidden userMarker = new System.Web.UI.HtmlControls.HtmlInputHidden();
					userMarker.Value = ("user_" + user.ID);
					userTableCellIcon.Controls.Add(userMarker);
					userTableRow.Cells.Add(userTableCellIcon);
					System.Web.UI.WebControls.TableCell userTableCellText = new System.Web.UI.WebControls.TableCell();
					// When both given name and surname are set, the label is "Given Sur (login)".
					// Otherwise it is the login name alone. The label is HTML-encoded before it
					// goes into the link.
					string userName = "";
					if (((user.GivenName != null) 
								&& (user.SurName != null))) {
						userName = (user.GivenName 
									+ (" " 
									+ (user.SurName 
									+ (" (" 
									+ (user.UserName + ")")))));
					}
					else {
						userName = user.UserName;
					}
					userTableCellText.Text = (("&nbsp;<a href=EditUser.aspx?task=load&userId=" + user.ID) 
								+ (" class=\"editLabel\">" 
								+ (System.Web.HttpUtility.HtmlEncode(userName) + "</a>")));
					userTableCellText.Wrap = false;
					userTableCellText.CssClass = "td";
					userTableRow.Cells.Add(userTableCellText);
					for (int controlIdCounter = 0; (controlIdCounter < properties.Length); controlIdCounter++) {
						if ((properties[controlIdCounter].PropertyType == typeof(bool))
									&& (properties[controlIdCounter].Name != "HasChanges")) {
							System.Web.UI.WebControls.TableCell userTableCellEmpty = this.EmptyCell(System.Web.UI.WebControls.Unit.Pixel(40));
							userTableCellEmpty.CssClass = "td";
							userTableRow.Cells.Add(userTableCellEmpty);
							System.Web.UI.WebControls.TableCell userTableCellCheckBox = new System.Web.UI.WebControls.TableCell();
							userTableCellCheckBox.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
							userTableCellCheckBox.CssClass = "td";
							System.Web.UI.WebControls.CheckBox userCheckBox = new System.Web.UI.WebControls.CheckBox();
							// Same ID scheme as for groups, with a "user" prefix, for example
							// access_checkbox_user_7_0.
							userCheckBox.ID = (("access_checkbox_user_" + (user.ID + ("_" + controlIdCounter))));
							userCheckBox.Attributes["value"] = properties[controlIdCounter].Name;
							userCheckBox.Checked = System.Convert.ToBoolean(properties[controlIdCounter].GetValue(userTotalModuleAccessRights, null));
							userTableCellCheckBox.Controls.Add(userCheckBox);
							userTableRow.Cells.Add(userTableCellCheckBox);
						}
					}
					System.Web.UI.WebControls.TableCell userTableCellFill = this.EmptyCell(System.Web.UI.WebControls.Unit.Percentage(100));
					userTableCellFill.CssClass = "td";
					userTableRow.Cells.Add(userTableCellFill);
					// The remove button carries command "User" and the user id.
					userTableRow.Cells.Add(this.RemoveCell("User", user.ID.ToString()));
					this.tblModuleAccessRights.Rows.Add(userTableRow);
				}
			}
		}
		
		/// <summary>
		/// Makes a spacer cell: a 1-pixel-high image stretched to the given width, with the cell
		/// set to the same width. A 100% width here pushes the remove column to the right edge.
		/// </summary>
		private System.Web.UI.WebControls.TableCell EmptyCell(System.Web.UI.WebControls.Unit width) {
			System.Web.UI.WebControls.TableCell tempEmptyCell = new System.Web.UI.WebControls.TableCell();
			System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();
			image.ImageUrl = "../images/pixel.gif";
			image.Height = System.Web.UI.WebControls.Unit.Pixel(1);
			image.Width = width;
			tempEmptyCell.Controls.Add(image);
			tempEmptyCell.Width = width;
			return tempEmptyCell;
		}
		
		/// <summary>
		/// The values "all", "groups" and "users" are the keys LoadSearchResults switches on and
		/// SetSessionSearchState matches. It is called only on the first request, and the items
		/// persist through view state.
		/// </summary>
		private void LoadDropDownListSearchBy() {
			string optionSearchByAll = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByAll");
			string optionSearchByGroups = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByGroups");
			string optionSearchByUsers = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByUsers");
			System.Web.UI.WebControls.ListItem itemSearchByAll = new System.Web.UI.WebControls.ListItem(optionSearchByAll, "all");
			System.Web.UI.WebControls.ListItem itemSearchByGroups = new System.Web.UI.WebControls.ListItem(optionSearchByGroups, "groups");
			System.Web.UI.WebControls.ListItem itemSearchByUsers = new System.Web.UI.WebControls.ListItem(optionSearchByUsers, "users");
			this.dropDownListSearchBy.Items.Add(itemSearchByAll);
			this.dropDownListSearchBy.Items.Add(itemSearchByGroups);
			this.dropDownListSearchBy.Items.Add(itemSearchByUsers);
		}
		
		/// <summary>
		/// Hides both result panels, then builds a one-table DataSet with columns icon, link, name,
		/// add and id, in that order. LoadGroupRows and LoadUserRows write by column index, so this
		/// order must not change. It returns null, and shows a not-found message, when the chosen
		/// scope found nothing. A searchBy value outside the three cases returns an empty table.
		/// </summary>
		private System.Data.DataSet LoadSearchResults() {
			this.panelModuleAccessRightsSearchResults.Visible = false;
			this.panelModuleAccessRightsNotFound.Visible = false;
			System.Data.DataSet dataSet = new System.Data.DataSet();
			System.Data.DataTable dataTable = new System.Data.DataTable();
			dataSet.Tables.Add(dataTable);
			System.Data.DataColumn columnIcon = new System.Data.DataColumn("icon");
			System.Data.DataColumn columnLink = new System.Data.DataColumn("link");
			System.Data.DataColumn columnName = new System.Data.DataColumn("name");
			System.Data.DataColumn columnAdd = new System.Data.DataColumn("add");
			System.Data.DataColumn columnId = new System.Data.DataColumn("id");
			dataTable.Columns.Add(columnIcon);
			dataTable.Columns.Add(columnLink);
			dataTable.Columns.Add(columnName);
			dataTable.Columns.Add(columnAdd);
			dataTable.Columns.Add(columnId);
			string searchFor = this.textBoxSearchFor.Text;
			string searchBy = this.dropDownListSearchBy.SelectedItem.Value;
			// Determine what to search for and add rows accordingly
			switch (searchBy) {
				case "all":
					// The same table object is passed through both loaders, so with "all" the
					// group rows come first, then the user rows.
					dataTable = this.LoadGroupRows(searchFor, dataTable);
					dataTable = this.LoadUserRows(searchFor, dataTable);
					break;
				case "groups":
					dataTable = this.LoadGroupRows(searchFor, dataTable);
					break;
				case "users":
					dataTable = this.LoadUserRows(searchFor, dataTable);
					break;
			}
			// Is there not any members or groups with this search string?
			if (((searchBy.Equals("groups")
						&& m_isGroupNotFound)
						|| (searchBy.Equals("users")
						&& m_isUserNotFound))) {
				// The message is two translations around the search text in bold. The second key
				// ends in "Groups" or "Users" to match the scope.
				this.panelModuleAccessRightsNotFound.Visible = true;
				this.labelNotFound.Text = (GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + (" - <b>" + (this.textBoxSearchFor.Text + ("</b> - " + GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation(("GarlaZa.SearchGroupsAndUsers.afterSearchString" + (searchBy.Equals("groups") ? "Groups" : "Users")))))));
				return null;
			}
			else {
				// For "all", the not-found message appears only when both groups and users came
				// back empty. If one side found matches, those rows are returned.
				if ((((searchBy.Equals("all")
								&& m_isGroupNotFound)
								&& m_isUserNotFound) == true)) {
					this.panelModuleAccessRightsNotFound.Visible = true;
					this.labelNotFound.Text = (GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + (" - <b>" + (this.textBoxSearchFor.Text + ("</b> - " + GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringAll")))));
					return null;
				}
			}
			return dataSet;
		}
		
		/// <summary>
		/// Adds one row per matching group: icon path, edit link, name, the command name "AddGroup"
		/// that buttonAdd_Command tests for, and the group id as argument. An empty result adds
		/// nothing and sets the not-found flag.
		/// </summary>
		private System.Data.DataTable LoadGroupRows(string searchFor, System.Data.DataTable dt) {
			GarlaZa.Core.Modules.Security.GroupCollection groups = Settings.DefaultSecurity.FindGroups(searchFor);
			if ((groups.Count > 0)) {
				foreach (GarlaZa.Core.Modules.Security.IGroup group in groups) {
					System.Data.DataRow row = dt.NewRow();
					row[0] = "../images/security/group_small.png";
					row[1] = ("EditGroup.aspx?task=load&groupId=" + group.ID);
					row[2] = group.Name;
					row[3] = "AddGroup";
					row[4] = group.ID;
					dt.Rows.Add(row);
				}
			}
			else {
				this.m_isGroupNotFound = true;
			}
			return dt;
		}
		
		/// <summary>
		/// Same as LoadGroupRows, for users with command "AddUser". The display name follows the
		/// same given-name, surname and login rule as the rights table.
		/// </summary>
		private System.Data.DataTable LoadUserRows(string searchFor, System.Data.DataTable dt) {
			GarlaZa.Core.Modules.Security.UserCollection users = Settings.DefaultSecurity.FindUsers(searchFor);
			if ((users.Count > 0)) {
				foreach (GarlaZa.Core.Modules.Security.IUser user in users) {
					System.Data.DataRow row = dt.NewRow();
					string name = "";
					if (((user.GivenName != null)
								&& (user.SurName != null))) {
						name = (user.GivenName 
									+ (" " 
									+ (user.SurName 
									+ (" (" 
									+ (user.UserName + ")")))));
					}
					else {
						name = user.UserName;
					}
					row[0] = "../images/security/user_small.png";
					row[1] = ("EditUser.aspx?task=load&userId=" + user.ID);
					row[2] = name;
					row[3] = "AddUser";
					row[4] = user.ID;
					dt.Rows.Add(row);
				}
			}
			else {
				this.m_isUserNotFound = true;
			}
			return dt;
		}
		
		/// <summary>
		/// A null DataSet leaves the panels as LoadSearchResults set them. DataBind creates new
		/// repeater items, so their Add buttons are hooked again right after.
		/// </summary>
		private void BindSearchResults(System.Data.DataSet dataSet) {
			if ((dataSet != null)) {
				this.panelModuleAccessRightsSearchResults.Visible = true;
				this.repeaterSearchResults.DataSource = dataSet;
				this.repeaterSearchResults.DataBind();
				this.BindAddCommand();
			}
		}
		
		/// <summary>
		/// Called from Page_Load and after every bind. On a search postback the handlers attached
		/// in Page_Load belong to items that DataBind then replaces, so the second call here is the
		/// one that counts for the new items.
		/// </summary>
		private void BindAddCommand() {
			foreach (System.Web.UI.WebControls.RepeaterItem repeaterItem in this.repeaterSearchResults.Items) {
				System.Web.UI.WebControls.Button addButton = ((System.Web.UI.WebControls.Button)(repeaterItem.FindControl("buttonAdd")));
				addButton.Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonAdd");
				addButton.Command += new System.Web.UI.WebControls.CommandEventHandler(this.buttonAdd_Command);
			}
		}
		
		/// <summary>
		/// Does nothing if the group is already a member. Otherwise, SaveAccessRights(false) first
		/// copies the current checkbox states into view state, since the table is rebuilt from the
		/// dictionaries and unsaved edits on other rows would otherwise be lost. The redraw then
		/// shows the new group with default rights.
		/// </summary>
		private void AddGroup(int groupId) {
			foreach (int id in ViewStateGroupCollection) {
				if ((id == groupId)) {
					return;
				}
			}
			ViewStateGroupCollection.Add(groupId);
			this.SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightModuleId);
			this.RenderModuleAccessRights(ViewStateAccessRightBase);
		}
		
		/// <summary>
		/// Same steps as AddGroup, for a user id.
		/// </summary>
		private void AddUser(int userId) {
			foreach (int id in ViewStateUserCollection) {
				if ((id == userId)) {
					return;
				}
			}
			ViewStateUserCollection.Add(userId);
			this.SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightModuleId);
			this.RenderModuleAccessRights(ViewStateAccessRightBase);
		}
		
		/// <summary>
		/// Reads the checkbox states of every member row into the view-state rights dictionaries.
		/// When saveToDb is true, it first strips module rights from removed members and then
		/// writes each row's rights to the store. The removed lists are cleared only after that
		/// write. With false, nothing outside view state is touched.
		/// </summary>
		private void SaveAccessRights(bool saveToDb, System.Type accessRightBase, string module) {
			// Save removed users/Groups
			if (saveToDb) {
				foreach (int userId in ViewStateRemovedUsers) {
					GarlaZa.Core.Modules.Security.IUser user = Settings.DefaultSecurity.GetUser(userId);
					user.RemoveModuleAccessRights(module);
					Settings.DefaultSecurity.UpdateUser(user);
				}
				foreach (int groupId in ViewStateRemovedGroups) {
					GarlaZa.Core.Modules.Security.IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
					group.RemoveModuleAccessRights(module);
					Settings.DefaultSecurity.UpdateGroup(group);
				}
			}
			// Save users/Groups
			System.Reflection.PropertyInfo[] propertyInfos = ViewStateAccessRightBase.GetProperties();
			foreach (System.Web.UI.WebControls.TableRow tableRow in this.tblModuleAccessRights.Rows) {
				// A member row's first cell holds exactly the icon image and the hidden marker.
				if ((tableRow.Cells[0].Controls.Count == 2)) {
					string[] idName = ((System.Web.UI.HtmlControls.HtmlInputHidden)(tableRow.Cells[0].Controls[1])).Value.Split('_');
					GarlaZa.Core.Modules.Security.IModuleAccessRights totalModuleAccessRights = null;
					int groupId = -1;
					int userId = -1;
					// For each eligible property index, it resolves the row's rights object (the
					// stored one, or a new one for a member without an entry) and sets that
					// property from the checkbox whose ID carries the index.
					for (int controlIdCounter = 0; (controlIdCounter < propertyInfos.Length); controlIdCounter++) {
						if ((propertyInfos[controlIdCounter].PropertyType == typeof(bool))
									&& (propertyInfos[controlIdCounter].Name != "HasChanges")) {
							System.Web.UI.WebControls.CheckBox checkBox = null;
							if ((idName[0] == "group")) {
								groupId = System.Convert.ToInt32(idName[1]);
								if (ViewStateGroupAccessRights.ContainsKey(groupId)) {
									totalModuleAccessRights = ViewStateGroupAccessRights[groupId];
								}
								else {
									totalModuleAccessRights = new GarlaZa.Security.ModuleAccessRights();
								}
								checkBox = ((System.Web.UI.WebControls.CheckBox)(tableRow.Cells[controlIdCounter].FindControl(("access_checkbox_group_" + (groupId + ("_" + controlIdCounter)))) ));
							}
							else {
								userId = System.Convert.ToInt32(idName[1]);
								if (ViewStateUserAccessRights.ContainsKey(userId)) {
									totalModuleAccessRights = ViewStateUserAccessRights[userId];
								}
								else {
									totalModuleAccessRights = new GarlaZa.Security.ModuleAccessRights();
								}
								checkBox = ((System.Web.UI.WebControls.CheckBox)(tableRow.Cells[controlIdCounter].FindControl(("access_checkbox_user_" + (userId + ("_" + controlIdCounter)))) ));
							}
							propertyInfos[controlIdCounter].SetValue(totalModuleAccessRights, checkBox.Checked, null);
						}
					}
					// This stays null only when the rights type has no eligible bool property.
					if ((totalModuleAccessRights != null)) {
						// This pass walks every checkbox in the row and sets the property named in
						// its value attribute, mapping by name rather than by cell position.
						foreach (System.Web.UI.WebControls.TableCell tableCell in tableRow.Cells) {
							foreach (System.Web.UI.Control control in tableCell.Controls) {
								if ((control is System.Web.UI.WebControls.CheckBox)) {
									System.Web.UI.WebControls.CheckBox checkBox = ((System.Web.UI.WebControls.CheckBox)(control));
									System.Reflection.PropertyInfo propInfo = accessRightBase.GetProperty(checkBox.Attributes["value"]);
									propInfo.SetValue(totalModuleAccessRights, checkBox.Checked, null);
								}
							}
						}
						if ((idName[0] == "group")) {
							// Stored back so that later redraws show the edited state, even if
							// Save is never pressed.
							ViewStateGroupAccessRights[groupId] = totalModuleAccessRights;
							if ((saveToDb == true)) {
								GarlaZa.Core.Modules.Security.IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
								group.SetModuleAccessRights(totalModuleAccessRights, module);
								Settings.DefaultSecurity.UpdateGroup(group);
							}
						}
						else {
							ViewStateUserAccessRights[userId] = totalModuleAccessRights;
							if ((saveToDb == true)) {
								GarlaZa.Core.Modules.Security.IUser user = Settings.DefaultSecurity.GetUser(userId);
								user.SetModuleAccessRights(totalModuleAccessRights, module);
								Settings.DefaultSecurity.UpdateUser(user);
							}
						}
					}
				}
			}
			// The removed lists are emptied only after a store write, so removals made before Save
			// still reach the store.
			if ((saveToDb == true)) {
				ViewStateRemovedGroups.Clear();
				ViewStateRemovedUsers.Clear();
			}
		}
		
		/// <summary>
		/// Emits a startup script that focuses the search box, trying getElementById first and then
		/// document.all. The "focus" key keeps it from being registered twice in one request.
		/// </summary>
		private void SetFocusOnTextBox() {
			System.Text.StringBuilder script = new System.Text.StringBuilder();
			script.Append("<script language=\"javascript\">");
			script.Append("if(document.getElementById) {");
			script.Append(("var textBox = document.getElementById(\"" 
							+ (this.textBoxSearchFor.ClientID + "\");")));
			script.Append("if(textBox != null) { textBox.focus(); }}");
			script.Append("else if(document.all) {");
			script.Append(("var textBox = document.all[\"" 
							+ (this.textBoxSearchFor.ClientID + "\"];")));
			script.Append("if(textBox != null) { textBox.focus(); }}");
			script.Append("</script>");
			if ((this.IsStartupScriptRegistered("focus") == false)) {
				this.Page.RegisterStartupScript("focus", script.ToString());
			}
		}
		
		/// <summary>
		/// View-state properties last only for this page across its own postbacks. The objects
		/// stored through them are serialized into the page, so the rights objects kept in the
		/// dictionaries must be serializable.
		/// </summary>
		private string ViewStateAccessRightModuleId {
			get {
				return ((string)(this.ViewState["accessRightModuleId"]));
			}
			set {
				this.ViewState["accessRightModuleId"] = value;
			}
		}
		
		private System.Collections.Generic.Dictionary<int, GarlaZa.Core.Modules.Security.IModuleAccessRights> ViewStateGroupAccessRights {
			get {
				return ((System.Collections.Generic.Dictionary<int, GarlaZa.Core.Modules.Security.IModuleAccessRights>)(this.ViewState["ViewStateGroupAccessRights"]));
			}
			set {
				this.ViewState["ViewStateGroupAccessRights"] = value;
			}
		}
		
		private System.Collections.Generic.Dictionary<int, GarlaZa.Core.Modules.Security.IModuleAccessRights> ViewStateUserAccessRights {
			get {
				return ((System.Collections.Generic.Dictionary<int, GarlaZa.Core.Modules.Security.IModuleAccessRights>)(this.ViewState["ViewStateUserAccessRights"]));
			}
			set {
				this.ViewState["ViewStateUserAccessRights"] = value;
			}
		}
		
		private System.Type ViewStateAccessRightBase {
			get {
				return ((System.Type)(this.ViewState["accessRightBase"]));
			}
			set {
				this.ViewState["accessRightBase"] = value;
			}
		}
		
		private System.Collections.Generic.List<int> ViewStateUserCollection {
			get {
				return ((System.Collections.Generic.List<int>)(this.ViewState["users"]));
			}
			set {
				this.ViewState["users"] = value;
			}
		}
		
		/// <summary>
		/// Ids removed since the last Save. SaveAccessRights(true) strips their module rights and
		/// then empties this list.
		/// </summary>
		private System.Collections.Generic.List<int> ViewStateRemovedUsers {
			get {
				return ((System.Collections.Generic.List<int>)(this.ViewState["removedUsers"]));
			}
			set {
				this.ViewState["removedUsers"] = value;
			}
		}
		
		private System.Collections.Generic.List<int> ViewStateGroupCollection {
			get {
				return ((System.Collections.Generic.List<int>)(this.ViewState["groups"]));
			}
			set {
				this.ViewState["groups"] = value;
			}
		}
		
		private System.Collections.Generic.List<int> ViewStateRemovedGroups {
			get {
				return ((System.Collections.Generic.List<int>)(this.ViewState["removedGroups"]));
			}
			set {
				this.ViewState["removedGroups"] = value;
			}
		}
		
		/// <summary>
		/// Session properties use plain keys such as "searchFor", so they are shared by anything
		/// else in the session that uses the same keys.
		/// </summary>
		private string SessionSearchFor {
			get {
				return ((string)(this.Session["searchFor"]));
			}
			set {
				this.Session["searchFor"] = value;
			}
		}
		
		private string SessionSearchBy {
			get {
				return ((string)(this.Session["searchBy"]));
			}
			set {
				this.Session["searchBy"] = value;
			}
		}
		
		/// <summary>
		/// Holds null when the last search found nothing, which SetSessionSearchState then treats
		/// as no results.
		/// </summary>
		private System.Data.DataSet SessionSearchResults {
			get {
				return ((System.Data.DataSet)(this.Session["searchResults"]));
			}
			set {
				this.Session["searchResults"] = value;
			}
		}
		
		/// <summary>
		/// Hooks the Save click before base initialization, so the handler is in place before
		/// postback events are raised.
		/// </summary>
		protected override void OnInit(System.EventArgs e) {
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			this.InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {
			this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
		}
		
		/// <summary>
		/// The command name and argument come from the repeater row ("AddGroup" or "AddUser" with
		/// an id). Any other command name is ignored, and the argument must parse as an int.
		/// </summary>
		private void buttonAdd_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e) {
			if (e.CommandName.Equals("AddGroup")) {
				this.AddGroup(System.Convert.ToInt32(e.CommandArgument));
			}
			else {
				if (e.CommandName.Equals("AddUser")) {
					this.AddUser(System.Convert.ToInt32(e.CommandArgument));
				}
			}
		}
		
		/// <summary>
		/// The criteria and results are kept in the session before binding, so reopening the page
		/// restores this search through SetSessionSearchState.
		/// </summary>
		protected void buttonSearch_Click(object sender, System.EventArgs e) {
			this.SessionSearchFor = this.textBoxSearchFor.Text;
			this.SessionSearchBy = this.dropDownListSearchBy.SelectedItem.Value;
			System.Data.DataSet displaySet = this.LoadSearchResults();
			this.SessionSearchResults = displaySet;
			this.BindSearchResults(displaySet);
		}
		
		/// <summary>
		/// The button ID, for example removeButton_Group_12, is unique per member and the same on
		/// every rebuild. That lets ASP.NET match the posted click to the recreated button and
		/// raise Command. The handler is attached each time the cell is built.
		/// </summary>
		private System.Web.UI.WebControls.TableCell RemoveCell(string commandName, string commandArgument) {
			System.Web.UI.WebControls.TableCell buttonTableCell = new System.Web.UI.WebControls.TableCell();
			buttonTableCell.CssClass = "td";
			System.Web.UI.WebControls.Button removeButton = new System.Web.UI.WebControls.Button();
			removeButton.Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonRemoveAccess");
			removeButton.ID = (("removeButton_" + 
						(commandName + ("_" + 
						commandArgument))));
			removeButton.CssClass = "button";
			removeButton.CommandName = commandName;
			removeButton.CommandArgument = commandArgument;
			removeButton.Command += new System.Web.UI.WebControls.CommandEventHandler(this.removeButton_Command);
			buttonTableCell.Controls.Add(removeButton);
			return buttonTableCell;
		}
		
		/// <summary>
		/// Drops the user from the members and records the id once in the removed list. The edits
		/// are captured by SaveAccessRights(false) before the redraw, which no longer shows the
		/// user. The store is not changed until Save.
		/// </summary>
		private void RemoveUser(int userId) {
			if (ViewStateUserCollection.Contains(userId)) {
				ViewStateUserCollection.Remove(userId);
			}
			if ((ViewStateRemovedUsers.Contains(userId) == false)) {
				ViewStateRemovedUsers.Add(userId);
			}
			this.SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightModuleId);
			this.RenderModuleAccessRights(ViewStateAccessRightBase);
		}
		
		/// <summary>
		/// Same steps as RemoveUser, for a group id.
		/// </summary>
		private void RemoveGroup(int groupId) {
			if (ViewStateGroupCollection.Contains(groupId)) {
				ViewStateGroupCollection.Remove(groupId);
			}
			if ((ViewStateRemovedGroups.Contains(groupId) == false)) {
				ViewStateRemovedGroups.Add(groupId);
			}
			this.SaveAccessRights(false, ViewStateAccessRightBase, ViewStateAccessRightModuleId);
			this.RenderModuleAccessRights(ViewStateAccessRightBase);
		}
		
		/// <summary>
		/// Dispatches on the command names "Group" and "User" set by RemoveCell. Any other name
		/// does nothing.
		/// </summary>
		private void removeButton_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e) {
			if (e.CommandName.Equals("Group")) {
				this.RemoveGroup(System.Convert.ToInt32(e.CommandArgument));
			}
			else {
				if (e.CommandName.Equals("User")) {
					this.RemoveUser(System.Convert.ToInt32(e.CommandArgument));
				}
			}
		}
		
		/// <summary>
		/// Checks the Change right again on the server, because the disabled menu panel alone does
		/// not stop a posted click. It then writes removals and every row's rights to the store.
		/// </summary>
		private void ButtonSave_Click(object sender, System.EventArgs e) {
			if ((Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Security.Change == false)) {
				throw new GarlaZa.Security.AccessDeniedException();
			}
			this.SaveAccessRights(true, ViewStateAccessRightBase, ViewStateAccessRightModuleId);
		}
	}
}
