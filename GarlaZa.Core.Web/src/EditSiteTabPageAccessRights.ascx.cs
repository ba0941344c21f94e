/*
 * Lets an administrator choose which groups and users hold which rights on one site, shown as a
 * table with a checkbox column for each bool property of SiteAccessRights. The listed member ids,
 * their rights and the ids removed so far are kept in ViewState. InitializeTabPage fills these on
 * the first request, from the site's current groups and users or with the current user for a new
 * site, and it rebuilds the table on every request. A search binds matching groups or users to a
 * repeater, whose Add buttons put a member into the lists, while each row's Remove button moves it
 * to a removed list. Before each rebuild SaveAccessRights(false) copies the ticks back into
 * ViewState; SaveAccessRights(true) applies the removals and writes each row's rights through the
 * security provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using GarlaZa.Core;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Web;
using GarlaZa.Security;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;

using GarlaZa.Core.ComponentArt.Web.UI;

namespace GarlaZa.Core.Web
{
    /// <summary>
    /// The table, its remove buttons and the Add handlers all exist only after InitializeTabPage
    /// runs, so it has to be called on every request, postbacks included, for their posted values
    /// and Command events to reach this control.
    /// </summary>
    public class EditSiteTabPageAccessRights : System.Web.UI.UserControl
    {
        #region Events

        #region Controls

        protected System.Web.UI.WebControls.Panel panelSiteAccessRightsSearch;
        protected System.Web.UI.WebControls.Label labelSearchFor;
        protected System.Web.UI.WebControls.TextBox textBoxSearchFor;
        protected System.Web.UI.WebControls.DropDownList dropDownListSearchBy;
        protected System.Web.UI.WebControls.Button buttonSearch;
        /// <summary>
        /// Shown only by BindSearchResults when a search yields a DataSet; LoadSearchResults hides
        /// it again at the start of every search.
        /// </summary>
        protected System.Web.UI.WebControls.Panel panelSiteAccessRightsSearchResults;
        protected System.Web.UI.WebControls.Repeater repeaterSearchResults;
        /// <summary>
        /// Shown with labelNotFound's message when the chosen kind of search finds nothing.
        /// </summary>
        protected System.Web.UI.WebControls.Panel panelSiteAccessRightsNotFound;
        protected System.Web.UI.WebControls.Label labelNotFound;
        protected System.Web.UI.WebControls.Panel panelSiteAccessRights;
        /// <summary>
        /// Filled entirely in code by RenderSiteAccessRights; SaveAccessRights walks its rows to
        /// read the posted checkboxes back.
        /// </summary>
        protected System.Web.UI.WebControls.Table tblSiteAccessRights;

        #endregion

        #region Private fields

        /// <summary>
        /// Set by LoadGroupRows when FindGroups returns no group and read by LoadSearchResults; it
        /// is never cleared, and each request builds a new control instance, so it starts false.
        /// </summary>
        private bool m_isGroupNotFound;
        /// <summary>
        /// The user counterpart of m_isGroupNotFound, set by LoadUserRows.
        /// </summary>
        private bool m_isUserNotFound;

        /// <summary>
        /// Id of the edited site, stored by InitializeTabPage; a value under 1 marks a site not
        /// saved yet, which changes the initial members and makes SaveAccessRights also remove
        /// rights from its dummy site.
        /// </summary>
        private int m_siteId;

        #endregion

        #region Protected

        #region OnLoad

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion

        #region OnInit

        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        #endregion

        #region InitializeComponent

        private void InitializeComponent()
        {
        }

        #endregion

        #endregion

        #region Public

        #region InitializeTabPage

        /// <summary>
        /// On the first request it seeds the six ViewState collections; on every request it
        /// rebuilds the dynamic table and wires the Add buttons again, because dynamically created
        /// controls and event handlers are not kept between requests.
        /// </summary>
        public void InitializeTabPage(Site site)
        {
            // Stored so the Add and Remove handlers, which get no site argument, can pass it on to
            // SaveAccessRights and RenderSiteAccessRights.
            m_siteId = site.ID;

            // Only on the first request: on postbacks the collections come back from ViewState
            // holding the user's unsaved changes, and resetting them would drop those.
            if (IsPostBack == false)
            {
                #region ViewState initialization

                // Each ViewState property getter only casts its entry, so all six have to be
                // created here before any other method reads them.
                ViewStateRemovedGroups = new List<int>();
                ViewStateRemovedUsers = new List<int>();

                ViewStateGroupCollection = new List<int>();
                ViewStateUserCollection = new List<int>();

                ViewStateUserAccessRights = new Dictionary<int, ISiteAccessRights>();
                ViewStateGroupAccessRights = new Dictionary<int, ISiteAccessRights>();

                #region Site access rights
                // Site access rights are loaded if site is provided (!= null) and > 0
                // Site access rights equal to 0 are actually for unexisting site
                if (site != null && site.ID > 0)
                {
                    // For an existing site, each group and user that already holds rights on it is
                    // listed together with those rights, keyed by id.
                    GroupCollection groups = Settings.DefaultSecurity.GetSiteGroups(site);
                    foreach (IGroup group in groups)
                    {
                        ViewStateGroupCollection.Add(group.ID);
                        // Dictionary.Add throws on a repeated key, so a group listed twice by
                        // GetSiteGroups would stop the initialization here.
                        ViewStateGroupAccessRights.Add(group.ID, group.GetSiteAccessRights(site));
                    }

                    UserCollection users = Settings.DefaultSecurity.GetSiteUsers(site);
                    foreach (IUser user in users)
                    {
                        ViewStateUserCollection.Add(user.ID);
                        ViewStateUserAccessRights.Add(user.ID, user.GetSiteAccessRights(site));
                    }
                }
                #endregion

                #region New site access rights
                // For a site not saved yet, the current user is listed with the Sites part of
                // their total administrative rights, so whoever creates the site starts as a
                // member.
                if (m_siteId < 1)
                {
                    IUser user = Settings.DefaultSecurity.CurrentUser;
                    ViewStateUserCollection.Add(user.ID);
                    ViewStateUserAccessRights.Add(user.ID, user.TotalAdministrativeAccessRights.Sites);
                }

                #endregion

                #endregion
            }

            // Runs on postbacks too, so the checkboxes and remove buttons are recreated with the
            // same ids and their posted values and Command events reach them.
            RenderSiteAccessRights(m_siteId);

            // The label, drop-down items and button caption persist in ViewState, so they are set
            // only once; filling the drop-down again on a postback would list each option twice.
            if (IsPostBack == false)
            {
                RenderSiteAccessRightsSearch();
            }
            // Wires the Add buttons of whatever repeater items exist at this point, since Command
            // handlers are not saved between requests.
            BindAddCommand();
        }

        #endregion

        #region RenderSiteAccessRightsSearch
        private void RenderSiteAccessRightsSearch()
        {
            labelSearchFor.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.labelSearchFor");

            LoadDropDownListSearchBy();

            buttonSearch.Text = " " + GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonSearch") + " ";
        }
        #endregion

        #region LoadDropDownListSearchBy
        /// <summary>
        /// The option values "all", "groups" and "users" are the keys LoadSearchResults switches
        /// on; only the shown texts come from translations.
        /// </summary>
        private void LoadDropDownListSearchBy()
        {
            string textAll =
                GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByAll");
            string textGroups =
                GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByGroups");
            string textUsers =
                GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.optionSearchByUsers");

            ListItem optionAll = new ListItem(textAll, "all");
            ListItem optionGroups = new ListItem(textGroups, "groups");
            ListItem optionUsers = new ListItem(textUsers, "users");

            dropDownListSearchBy.Items.Add(optionAll);
            dropDownListSearchBy.Items.Add(optionGroups);
            dropDownListSearchBy.Items.Add(optionUsers);
        }
        #endregion

        #region LoadSearchRseults
        /// <summary>
        /// Builds a one-table DataSet of matching groups, users or both for the repeater, or
        /// returns null after showing the not-found message.
        /// </summary>
        private DataSet LoadSearchResults()
        {
            // Both panels are hidden first, so a result list or message from an earlier search
            // does not stay visible beside the new one.
            panelSiteAccessRightsSearchResults.Visible = false;

            panelSiteAccessRightsNotFound.Visible = false;

            DataSet searchResults = new DataSet();
            DataTable searchResultsTable = new DataTable();

            searchResults.Tables.Add(searchResultsTable);

            DataColumn columnImage = new DataColumn("icon");

            DataColumn columnLink = new DataColumn("link");

            DataColumn columnName = new DataColumn("name");

            DataColumn columnAdd = new DataColumn("add");

            DataColumn columnId = new DataColumn("id");

            // Column order matters: LoadGroupRows and LoadUserRows fill rows by index 0 to 4, in
            // this order: icon, link, name, add, id.
            searchResultsTable.Columns.Add(columnImage);
            searchResultsTable.Columns.Add(columnLink);
            searchResultsTable.Columns.Add(columnName);
            searchResultsTable.Columns.Add(columnAdd);
            searchResultsTable.Columns.Add(columnId);

            string searchFor = textBoxSearchFor.Text;

            // A DropDownList that has items always has one selected, the first by default, so this
            // holds "all" unless another option was picked.
            string searchBy = dropDownListSearchBy.SelectedItem.Value;

            // With "all" both loaders append to the same table, groups first and then users; each
            // loader returns the table it was given.
            switch (searchBy)
            {
                case "all":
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

            // The message depends on the kind of search: with "all" it appears only when both
            // groups and users came back empty. For example, searching all with three matching
            // users and no groups returns the three user rows and no message.
            if (searchBy.Equals("groups") && m_isGroupNotFound == true)
            {
                panelSiteAccessRightsNotFound.Visible = true;

                // The search text is HTML-encoded because the label's text is written out as
                // markup, with a <b> tag around it.
                labelNotFound.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString")
                    + " - <b>" + HttpUtility.HtmlEncode(textBoxSearchFor.Text) + "</b> - " + GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringGroups");
            }
            else if (searchBy.Equals("users") && m_isUserNotFound == true)
            {
                panelSiteAccessRightsNotFound.Visible = true;

                labelNotFound.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString")
                    + " - <b>" + HttpUtility.HtmlEncode(textBoxSearchFor.Text) + "</b> - " + GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringUsers");
            }
            else if (searchBy.Equals("all") && m_isGroupNotFound == true && m_isUserNotFound == true)
            {
                panelSiteAccessRightsNotFound.Visible = true;

                labelNotFound.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString")
                    + " - <b>" + HttpUtility.HtmlEncode(textBoxSearchFor.Text) + "</b> - " + GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringAll");
            }
            else
            {
                // Reached when something was found, and also for a search-by value that no case
                // handles, which gives an empty table.
                return searchResults;
            }

            // Null makes BindSearchResults leave the results panel hidden.
            return null;
        }
        #endregion

        #region LoadGroupRows
        /// <summary>
        /// Appends one row per group whose name matches searchFor and returns the same table; when
        /// no group matches it only sets m_isGroupNotFound.
        /// </summary>
        private DataTable LoadGroupRows(string searchFor, DataTable dt)
        {
            GroupCollection groupCollection = Settings.DefaultSecurity.FindGroups(searchFor);

            if (groupCollection.Count > 0)
            {
                foreach (IGroup group in groupCollection)
                {
                    DataRow newRow = dt.NewRow();

                    newRow[0] = "../images/security/group_small.png";
                    newRow[1] = "../Security/EditGroup.aspx?task=load&groupId=" + group.ID;
                    newRow[2] = group.Name;
                    // "AddGroup" matches the command name buttonAdd_Command handles for groups,
                    // and index 4 holds the id it converts back to an int.
                    newRow[3] = "AddGroup";
                    newRow[4] = group.ID;

                    dt.Rows.Add(newRow);
                }
            }
            else
            {
                m_isGroupNotFound = true;
            }

            return dt;
        }
        #endregion

        #region LoadUserRows
        /// <summary>
        /// Works like LoadGroupRows but for users, with "AddUser" as the command value and a
        /// display name built from the user's names.
        /// </summary>
        private DataTable LoadUserRows(string searchFor, DataTable dt)
        {
            UserCollection users = Settings.DefaultSecurity.FindUsers(searchFor);

            if (users.Count > 0)
            {
                foreach (IUser user in users)
                {
                    DataRow newRow = dt.NewRow();

                    string fullName = "";

                    // The long form needs both name parts to be non-null: GivenName "A", SurName
                    // "B" and UserName "ab" give "A B (ab)", while a null SurName gives just "ab".
                    // An empty string counts as present.
                    if (user.GivenName != null && user.SurName != null)
                    {
                        fullName = user.GivenName + " " +
                            user.SurName + " (" + user.UserName +
                            ")";
                    }
                    else
                    {
                        fullName = user.UserName;
                    }

                    newRow[0] = "../images/security/user_small.png";
                    newRow[1] = "../Security/EditUser.aspx?task=load&userId=" + user.ID;
                    newRow[2] = fullName;
                    newRow[3] = "AddUser";
                    newRow[4] = user.ID;

                    dt.Rows.Add(newRow);
                }
            }
            else
            {
                m_isUserNotFound = true;
            }

            return dt;
        }
        #endregion

        #region BindSearchResults
        /// <summary>
        /// A null DataSet means there is nothing to show, so the panel stays hidden as
        /// LoadSearchResults left it.
        /// </summary>
        private void BindSearchResults(DataSet dataSet)
        {
            if (dataSet != null)
            {
                panelSiteAccessRightsSearchResults.Visible = true;

                repeaterSearchResults.DataSource = dataSet;
                repeaterSearchResults.DataBind();
                // DataBind replaces the repeater items with new ones whose buttons have no handler
                // yet, so they are wired here.
                BindAddCommand();
            }
        }
        #endregion

        #region BindAddCommand
        /// <summary>
        /// Expects every repeater item to contain a Button with id buttonAdd; it sets that button's
        /// caption and routes its Command event to buttonAdd_Command.
        /// </summary>
        private void BindAddCommand()
        {
            foreach (RepeaterItem repeaterItem in repeaterSearchResults.Items)
            {
                Button buttonAdd = (Button)repeaterItem.FindControl("buttonAdd");
                buttonAdd.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonAdd");
                buttonAdd.Command += new CommandEventHandler(this.buttonAdd_Command);
            }
        }
        #endregion

        #region SaveAccessRights

        /// <summary>
        /// Reads the ticked boxes of every table row into the ViewState dictionaries. When saveToDb
        /// is true, it also removes the rights of entries removed in this session, writes each
        /// row's rights for the site, and then empties the lists of removed entries.
        /// </summary>
        internal void SaveAccessRights(bool saveToDb, int siteId)
        {
            // When siteId has no stored site, as for one still being created, rights are set on
            // this unsaved Site object instead. The extra removal for new sites below also targets
            // it.
            Site dummySite = new Site("Dummy site", CultureInfo.CurrentCulture, null);
            Site site = SiteHandler.GetSite(siteId);
            if (site == null)
            {
                site = dummySite;
            }

            // Removals run before the rows are written, so a member removed and added back in the
            // same session ends up with the rights shown in its row rather than none.
            if (saveToDb == true)
            {
                #region remove rights deleted in previous saves

                foreach (int userId in ViewStateRemovedUsers)
                {
                    IUser user = Settings.DefaultSecurity.GetUser(userId);
                    if (m_siteId < 1)
                    {
                        // Remove global access rights, only for new site
                        user.RemoveSiteAccessRights(dummySite);
                    }
                    // When no site was found for siteId, this is the same dummySite object again.
                    user.RemoveSiteAccessRights(site);
                    Settings.DefaultSecurity.UpdateUser(user);
                }

                foreach (int groupId in ViewStateRemovedGroups)
                {
                    IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
                    if (m_siteId < 1)
                    {
                        // Remove global access rights, only for new site
                        group.RemoveSiteAccessRights(dummySite);
                    }
                    group.RemoveSiteAccessRights(site);
                    Settings.DefaultSecurity.UpdateGroup(group);
                }
                #endregion
            }

            // The table was rebuilt earlier in this request, so its checkboxes carry the values
            // the browser posted.
            foreach (TableRow row in tblSiteAccessRights.Rows)
            {
                // Only member rows have exactly two controls in the first cell, the icon and the
                // hidden id input; the caption and header rows hold text and no controls there, so
                // they are skipped.
                if (row.Cells[0].Controls.Count == 2)
                {
                    // The hidden value has the form kind_id: "group_12" splits into "group" and
                    // "12", giving groupId 12. Any kind other than "group" is read as a user.
                    string[] identifierStrings = ((HtmlInputHidden)row.Cells[0].Controls[1]).Value.Split('_');

                    ISiteAccessRights newAccessRights = null;
                    int groupId = -1;
                    int userId = -1;

                    if (identifierStrings[0] == "group")
                    {
                        groupId = Convert.ToInt32(identifierStrings[1]);
                        // A member added since the last read has no entry yet, so it starts from a
                        // new SiteAccessRights with that class's defaults.
                        if (ViewStateGroupAccessRights.ContainsKey(groupId))
                        {
                            newAccessRights = ViewStateGroupAccessRights[groupId];
                        }
                        else
                        {
                            newAccessRights = new SiteAccessRights();
                        }
                    }
                    else
                    {
                        userId = Convert.ToInt32(identifierStrings[1]);
                        if (ViewStateUserAccessRights.ContainsKey(userId))
                        {
                            newAccessRights = ViewStateUserAccessRights[userId];
                        }
                        else
                        {
                            newAccessRights = new SiteAccessRights();
                        }
                    }

                    if (newAccessRights != null)
                    {
                        // Each checkbox's value attribute names the SiteAccessRights bool property
                        // it stands for, and reflection copies the tick onto that property.
                        // Because RenderSiteAccessRights also builds its columns by reflection, a
                        // new bool property gets a column and is saved without changes here.
                        foreach (TableCell cell in row.Cells)
                        {
                            foreach (Control c in cell.Controls)
                            {
                                if (c is CheckBox)
                                {
                                    CheckBox cb = (CheckBox)c;
                                    PropertyInfo pi = typeof(SiteAccessRights).GetProperty(cb.Attributes["value"]);
                                    pi.SetValue(newAccessRights, cb.Checked, null);
                                }
                            }
                        }

                        if (identifierStrings[0] == "group")
                        {
                            // The filled object is put back into ViewState, so the ticks survive
                            // the rebuild that follows an add or a remove.
                            ViewStateGroupAccessRights[groupId] = newAccessRights;
                            if (saveToDb == true)
                            {
                                IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
                                group.SetSiteAccessRights(newAccessRights, site);
                                Settings.DefaultSecurity.UpdateGroup(group);
                            }
                        }
                        else
                        {
                            ViewStateUserAccessRights[userId] = newAccessRights;
                            if (saveToDb == true)
                            {
                                IUser user = Settings.DefaultSecurity.GetUser(userId);
                                user.SetSiteAccessRights(newAccessRights, site);
                                Settings.DefaultSecurity.UpdateUser(user);
                            }
                        }
                    }
                }
            }

            // After a database save the removals are applied, so their lists are emptied; the member
            // lists stay, as the table is rebuilt from them on every postback.
            if (saveToDb == true)
            {
                ViewStateRemovedGroups.Clear();
                ViewStateRemovedUsers.Clear();
            }
        }

        #endregion

        #endregion

        #endregion

        #region Private

        #region AddGroup

        /// <summary>
        /// Ignores a group that is already listed. Otherwise it copies the current ticks into
        /// ViewState and rebuilds the table with the new group, whose row starts from ViewState
        /// rights kept from an earlier removal, or from a new SiteAccessRights.
        /// </summary>
        private void AddGroup(int groupId)
        {
            foreach (int id in this.ViewStateGroupCollection)
            {
                if (id == groupId)
                {
                    return;
                }
            }

            // The id stays in ViewStateRemovedGroups if it was removed before; because
            // SaveAccessRights applies removals first, the group still ends with the rights its
            // row shows.
            ViewStateGroupCollection.Add(groupId);
            // Has to come before the rebuild: RenderSiteAccessRights clears the rows, and ticks
            // not yet copied into ViewState would be lost.
            SaveAccessRights(false, m_siteId);
            RenderSiteAccessRights(m_siteId);
        }

        #endregion

        #region AddUser

        /// <summary>
        /// Same steps as AddGroup, using the user lists.
        /// </summary>
        private void AddUser(int userId)
        {
            foreach (int id in this.ViewStateUserCollection)
            {
                if (id == userId)
                {
                    return;
                }
            }

            ViewStateUserCollection.Add(userId);
            SaveAccessRights(false, m_siteId);
            RenderSiteAccessRights(m_siteId);
        }

        #endregion

        #region ViewState properties

        /// <summary>
        /// Maps each listed group's id to its rights between postbacks. Entries are not deleted on
        /// removal, so a re-added group gets back its last ticks. Objects kept in ViewState have to
        /// be serializable for the page to save them.
        /// </summary>
        private Dictionary<int, ISiteAccessRights> ViewStateGroupAccessRights
        {
            get
            {
                return (Dictionary<int, ISiteAccessRights>)ViewState["ViewStateGroupAccessRights"];
            }
            set
            {
                ViewState["ViewStateGroupAccessRights"] = value;
            }
        }

        /// <summary>
        /// The user counterpart of ViewStateGroupAccessRights, with the same rules.
        /// </summary>
        private Dictionary<int, ISiteAccessRights> ViewStateUserAccessRights
        {
            get
            {
                return (Dictionary<int, ISiteAccessRights>)ViewState["ViewStateUserAccessRights"];
            }
            set
            {
                ViewState["ViewStateUserAccessRights"] = value;
            }
        }

        /// <summary>
        /// Ids of the users shown in the table, in display order; AddUser appends to it and
        /// RemoveUser deletes from it.
        /// </summary>
        private List<int> ViewStateUserCollection
        {
            get
            {
                return (List<int>)ViewState["users"];
            }
            set
            {
                ViewState["users"] = value;
            }
        }
        
        /// <summary>
        /// Ids of users taken off in this session, each at most once. They are applied and then
        /// emptied only when SaveAccessRights runs with saveToDb true.
        /// </summary>
        private List<int> ViewStateRemovedUsers
        {
            get
            {
                return (List<int>)ViewState["removedUsers"];
            }
            set
            {
                ViewState["removedUsers"] = value;
            }
        }

        /// <summary>
        /// Ids of the groups shown in the table, in display order; groups are rendered before
        /// users.
        /// </summary>
        private List<int> ViewStateGroupCollection
        {
            get
            {
                return (List<int>)ViewState["groups"];
            }
            set
            {
                ViewState["groups"] = value;
            }
        }
        
        /// <summary>
        /// Ids of groups taken off in this session, kept the same way as ViewStateRemovedUsers.
        /// </summary>
        private List<int> ViewStateRemovedGroups
        {
            get
            {
                return (List<int>)ViewState["removedGroups"];
            }
            set
            {
                ViewState["removedGroups"] = value;
            }
        }

        #endregion

        #region EmptyCell

        /// <summary>
        /// Spacer cell holding a 1-pixel-high image at the given width, so the column keeps that
        /// width even when empty. An int such as 40 converts to a 40-pixel Unit.
        /// </summary>
        private TableCell EmptyCell(Unit width)
        {
            TableCell newTableCell = new TableCell();

            Image pixelImage = new Image();
            pixelImage.ImageUrl = "../images/pixel.gif";
            pixelImage.Height = Unit.Pixel(1);
            pixelImage.Width = width;

            newTableCell.Controls.Add(pixelImage);

            newTableCell.Width = width;

            return newTableCell;
        }

        #endregion

        #region RemoveCell

        /// <summary>
        /// The button id, such as "removeButton_User_7", depends only on the kind and the id, so
        /// the button recreated on the next request gets the same id and receives its click. The
        /// command name "Group" or "User" is what removeButton_Command branches on.
        /// </summary>
        private TableCell RemoveCell(string commandName, string commandArgument)
        {
            TableCell newTableCell = new TableCell();
            newTableCell.CssClass = "td";

            Button removeButton = new Button();
            removeButton.Text = GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.buttonRemoveAccess");
            removeButton.ID = "removeButton_" + commandName + "_" + commandArgument;
            removeButton.CssClass = "button";
            removeButton.CommandName = commandName;
            removeButton.CommandArgument = commandArgument;
            removeButton.Command += new CommandEventHandler(this.removeButton_Command);

            newTableCell.Controls.Add(removeButton);

            return newTableCell;
        }

        #endregion

        #region RenderSiteAccessRights

        /// <summary>
        /// Discards all rows and rebuilds the table from the ViewState lists: a caption row, a
        /// header row, then one row per group and one per user. Ids that GetGroup or GetUser no
        /// longer resolve are skipped but stay in the lists.
        /// </summary>
        private void RenderSiteAccessRights(int siteId)
        {
            Type t = typeof(SiteAccessRights);

            tblSiteAccessRights.Rows.Clear();

            #region Header

            TableRow headerRow = new TableRow();

            TableHeaderCell headerCell =
                new TableHeaderCell();
            headerCell.Text =
                GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.labelGroupsUsers");
            headerCell.CssClass = "td";
            headerCell.ColumnSpan = 2;
            headerCell.HorizontalAlign = HorizontalAlign.Left;

            headerRow.Cells.Add(headerCell);

            // Each bool property except HasChanges becomes a pair of columns, a 40-pixel spacer
            // followed by a checkbox column. The member rows use the same filter, so the header
            // and the rows line up.
            PropertyInfo[] targetProperties = t.GetProperties();

            foreach (PropertyInfo targetProperty in targetProperties)
            {
                if (targetProperty.PropertyType == typeof(bool) && targetProperty.Name != "HasChanges")
                {
                    TableCell emptyCell = this.EmptyCell(40);
                    emptyCell.CssClass = "td";
                    headerRow.Cells.Add(emptyCell);

                    TableHeaderCell checkBoxHeader = new TableHeaderCell();
                    checkBoxHeader.Text =
                        GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.AccessLevel" + targetProperty.Name);
                    checkBoxHeader.CssClass = "td";
                    checkBoxHeader.Wrap = false;
                    checkBoxHeader.HorizontalAlign = HorizontalAlign.Center;

                    headerRow.Cells.Add(checkBoxHeader);
                }
            }

            TableCell headerRowEmptyCell = this.EmptyCell(Unit.Percentage(100));
            headerRowEmptyCell.CssClass = "td";
            headerRow.Cells.Add(headerRowEmptyCell);

            TableCell removeHeaderCell = new TableCell();
            removeHeaderCell.Text = "&nbsp;";
            removeHeaderCell.CssClass = "td";
            removeHeaderCell.Wrap = false;
            headerRow.Cells.Add(removeHeaderCell);

            TableRow membersInfoRow = new TableRow();
            membersInfoRow.CssClass = "thead";
            membersInfoRow.Cells.Add(new TableCell());
            membersInfoRow.Cells[0].CssClass = "td";
            membersInfoRow.Cells[0].Text =
                GlobalizationHandler.GetTranslation("GarlaZa.AdministrativeAccessRights.Members");
            // The header row's cell count plus one for its two-column first cell. With three
            // qualifying properties that is 9 + 1 = 10, which matches a member row: icon, name, 3
            // × 2 cells, spacer and remove.
            membersInfoRow.Cells[0].ColumnSpan = headerRow.Cells.Count + 1;
            // The caption row is added before the header row, so it renders above it.
            this.tblSiteAccessRights.Rows.Add(membersInfoRow);

            this.tblSiteAccessRights.Rows.Add(headerRow);
            #endregion

            #region Groups
            foreach (int id in ViewStateGroupCollection)
            {
                IGroup group = Settings.DefaultSecurity.GetGroup(id);

                if (group != null)
                {
                    ISiteAccessRights accessRights = null;
                    if (ViewStateGroupAccessRights.ContainsKey(id))
                    {
                        accessRights = ViewStateGroupAccessRights[id];
                    }
                    else
                    {
                        accessRights = new SiteAccessRights();
                    }

                    TableRow groupRow = new TableRow();

                    TableCell groupImageCell = new TableCell();
                    groupImageCell.CssClass = "td";
                    Image groupImage = new Image();
                    groupImage.ImageUrl = "../images/security/group_small.png";
                    groupImage.Width = 16;
                    groupImage.Height = 16;
                    groupImageCell.Controls.Add(groupImage);
                    // The hidden input is the second control of the first cell. SaveAccessRights
                    // finds member rows by these two controls and reads the id back from "group_"
                    // plus the id.
                    HtmlInputHidden groupIdInput = new HtmlInputHidden();
                    groupIdInput.Value = "group_" + group.ID;
                    groupImageCell.Controls.Add(groupIdInput);
                    groupRow.Cells.Add(groupImageCell);

                    TableCell groupNameCell = new TableCell();
                    // The group name is HTML-encoded because cell Text is written out as raw
                    // markup; the id in the link is a number.
                    groupNameCell.Text = "&nbsp;" + "<a href=../Security/EditGroup.aspx?task=load&groupId=" + group.ID + ">"
                        + HttpUtility.HtmlEncode(group.Name) + "</a>";
                    groupNameCell.Wrap = false;
                    groupNameCell.CssClass = "td";
                    groupRow.Cells.Add(groupNameCell);

                    // j indexes the full property array, non-bool properties included, so checkbox
                    // ids such as access_checkbox_group_5_2 stay the same across requests as long
                    // as the property list stays the same.
                    for (int j = 0; j < targetProperties.Length; j++)
                    {
                        if (targetProperties[j].PropertyType == typeof(bool) && targetProperties[j].Name != "HasChanges")
                        {
                            TableCell emptyCell = this.EmptyCell(40);
                            emptyCell.CssClass = "td";
                            groupRow.Cells.Add(emptyCell);

                            TableCell accessCell = new TableCell();
                            accessCell.HorizontalAlign = HorizontalAlign.Center;

                            CheckBox accessCheckBox = new CheckBox();
                            accessCheckBox.ID = "access_checkbox_group_" + group.ID + "_" + j;
                            // SaveAccessRights reads the property name from this attribute to
                            // write the tick back by reflection.
                            accessCheckBox.Attributes["value"] = targetProperties[j].Name;
                            accessCheckBox.Checked =
                                Convert.ToBoolean(targetProperties[j].GetValue(accessRights, null));
                            accessCell.Controls.Add(accessCheckBox);
                            accessCell.CssClass = "td";

                            groupRow.Cells.Add(accessCell);
                        }
                    }

                    TableCell groupRowEmptyCell = this.EmptyCell(Unit.Percentage(100));
                    groupRowEmptyCell.CssClass = "td";
                    groupRow.Cells.Add(groupRowEmptyCell);

                    // The remove button carries the command "Group" and the group id as its
                    // argument.
                    groupRow.Cells.Add(this.RemoveCell("Group", "" + group.ID));

                    this.tblSiteAccessRights.Rows.Add(groupRow);
                }
            }
            #endregion

            #region Users
            // Same layout as the group rows, but with the user's display name, "user_" ids and the
            // command "User".
            foreach (int id in ViewStateUserCollection)
            {
                IUser user = Settings.DefaultSecurity.GetUser(id);

                if (user != null)
                {
                    ISiteAccessRights accessRights = null;
                    if (ViewStateUserAccessRights.ContainsKey(id))
                    {
                        accessRights = ViewStateUserAccessRights[id];
                    }
                    else
                    {
                        accessRights = new SiteAccessRights();
                    }

                    TableRow usersRow = new TableRow();

                    TableCell userImageCell = new TableCell();
                    userImageCell.CssClass = "td";
                    Image userImage = new Image();
                    userImage.ImageUrl = "../images/security/user_small.png";
                    userImage.Width = 16;
                    userImage.Height = 16;
                    userImageCell.Controls.Add(userImage);
                    HtmlInputHidden userIdInput = new HtmlInputHidden();
                    userIdInput.Value = "user_" + user.ID;
                    userImageCell.Controls.Add(userIdInput);
                    usersRow.Cells.Add(userImageCell);

                    TableCell userNameCell = new TableCell();

                    string fullName = "";

                    // Uses the same display-name rule as LoadUserRows, so a user appears under the
                    // same name in search results and in the table.
                    if (user.GivenName != null && user.SurName != null)
                    {
                        fullName = user.GivenName + " " +
                            user.SurName + " (" + user.UserName +
                            ")";
                    }
                    else
                    {
                        fullName = user.UserName;
                    }

                    userNameCell.Text = "&nbsp;" + "<a href=../Security/EditUser.aspx?task=load&userId="
                        + user.ID + " class=\"editLabel\">"
                        + HttpUtility.HtmlEncode(fullName) + "</a>";
                    userNameCell.Wrap = false;
                    userNameCell.CssClass = "td";
                    usersRow.Cells.Add(userNameCell);

                    for (int j = 0; j < targetProperties.Length; j++)
                    {
                        if (targetProperties[j].PropertyType == typeof(bool) && targetProperties[j].Name != "HasChanges")
                        {
                            TableCell emptyCell = this.EmptyCell(40);
                            emptyCell.CssClass = "td";
                            usersRow.Cells.Add(emptyCell);

                            TableCell accessCell = new TableCell();
                            accessCell.HorizontalAlign = HorizontalAlign.Center;
                            accessCell.CssClass = "td";

                            CheckBox accessCheckBox = new CheckBox();
                            accessCheckBox.ID = "access_checkbox_user_" + user.ID + "_" + j;
                            accessCheckBox.Attributes["value"] =
                                targetProperties[j].Name;
                            accessCheckBox.Checked =
                                Convert.ToBoolean(targetProperties[j].GetValue(accessRights, null));
                            accessCell.Controls.Add(accessCheckBox);
                            usersRow.Cells.Add(accessCell);
                        }
                    }

                    TableCell usersRowEmptyCell = this.EmptyCell(Unit.Percentage(100));
                    usersRowEmptyCell.CssClass = "td";
                    usersRow.Cells.Add(usersRowEmptyCell);

                    usersRow.Cells.Add(this.RemoveCell("User", "" + user.ID));

                    this.tblSiteAccessRights.Rows.Add(usersRow);
                }
            }
            #endregion
        }

        #endregion

        #region Events

        #region buttonAdd_Command
        /// <summary>
        /// Dispatches on the command name of the clicked Add button, "AddGroup" or "AddUser",
        /// converting its argument to an id; any other name is ignored.
        /// </summary>
        private void buttonAdd_Command(object sender, CommandEventArgs e)
        {
            if (e.CommandName.Equals("AddGroup"))
            {
                AddGroup(Convert.ToInt32(e.CommandArgument));
            }
            else if (e.CommandName.Equals("AddUser"))
            {
                AddUser(Convert.ToInt32(e.CommandArgument));
            }
        }
        #endregion

        #region buttonSearch_Click
        /// <summary>
        /// Runs on a postback after InitializeTabPage; BindSearchResults wires the Add buttons of
        /// the new result items.
        /// </summary>
        protected void buttonSearch_Click(object sender, EventArgs e)
        {
            DataSet searchResults = LoadSearchResults();
            BindSearchResults(searchResults);
        }
        #endregion

        #region removeButton_Command

        /// <summary>
        /// The command names "Group" and "User" come from RemoveCell; any other name is ignored.
        /// </summary>
        private void removeButton_Command(object sender, CommandEventArgs e)
        {
            if (e.CommandName.Equals("Group"))
            {
                this.RemoveGroup(Convert.ToInt32(e.CommandArgument));
            }
            else if (e.CommandName.Equals("User"))
            {
                this.RemoveUser(Convert.ToInt32(e.CommandArgument));
            }
        }

        #endregion

        #endregion

        #region Methods

        #region RemoveUser

        /// <summary>
        /// Drops the user from the table list and records the id once in the removed list. The
        /// stored rights change only later, when SaveAccessRights runs with saveToDb true.
        /// </summary>
        private void RemoveUser(int userId)
        {
            if (ViewStateUserCollection.Contains(userId))
            {
                ViewStateUserCollection.Remove(userId);
            }

            if (ViewStateRemovedUsers.Contains(userId) == false)
            {
                ViewStateRemovedUsers.Add(userId);
            }

            // Runs while the removed row is still in the table, so its ticks and everyone else's
            // are copied into ViewState before the rebuild drops that row.
            SaveAccessRights(false, m_siteId);
            RenderSiteAccessRights(m_siteId);
        }

        #endregion

        #region RemoveGroup

        /// <summary>
        /// Same steps as RemoveUser, using the group lists.
        /// </summary>
        private void RemoveGroup(int groupId)
        {
            if (ViewStateGroupCollection.Contains(groupId))
            {
                ViewStateGroupCollection.Remove(groupId);
            }

            if (ViewStateRemovedGroups.Contains(groupId) == false)
            {
                ViewStateRemovedGroups.Add(groupId);
            }

            SaveAccessRights(false, m_siteId);
            RenderSiteAccessRights(m_siteId);
        }

        #endregion

        #endregion

        #endregion
    }
}
