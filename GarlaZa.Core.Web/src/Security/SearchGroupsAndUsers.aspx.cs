/*
 * Builds an ASP.NET page that searches security groups and users by a typed term and lists each
 * match as a table row with an icon, an edit link and, where the current user may remove entries,
 * a remove button. On the first request it fills the labels and the search-by list from
 * translations and checks access. On every postback it rebuilds the result rows from the text box
 * and the selected option, because rows added in code are not kept between requests. The group and
 * user loaders set not-found flags, and LoadNotFound reads those afterwards to add at most one
 * message row. A remove button raises remove_Command, which deletes the item, cuts the table back
 * to its first row and runs the search again.
 */
namespace GarlaZa.Core.Web.Security
{
	using System;
	using System.Text;
	using GarlaZa.Core.Modules.Security;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using GarlaZa.Core.Globalization;
	using GarlaZa.Security;
	using Settings = GarlaZa.Core.Settings;

	public class SearchGroupsAndUsers : System.Web.UI.Page
	{
		/// <summary>
		/// Set to true by LoadGroupRows or LoadUserRows when their lookup returns nothing, and read
		/// by LoadNotFound after both have run; nothing here sets them back to false.
		/// </summary>
		private bool m_isGroupNotFound;
		private bool m_isUserNotFound;
		

		protected System.Web.UI.WebControls.Panel panelError;
		protected System.Web.UI.WebControls.Label labelErrorMessage;
		protected System.Web.UI.WebControls.Panel panelSearchGroupsAndUsers;
		protected System.Web.UI.WebControls.Label labelName;
		protected System.Web.UI.WebControls.Label labelSearchFor;
		protected System.Web.UI.WebControls.TextBox textBoxSearchFor;
		protected System.Web.UI.WebControls.DropDownList dropDownListSearchBy;
		protected System.Web.UI.WebControls.Button buttonSearch;
		protected System.Web.UI.WebControls.Panel panelSearchResults;
		protected System.Web.UI.WebControls.Table tblSearchResults;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if(!Page.IsPostBack)
			{
				RenderMainSearchGroupsAndUsersHeader();
				RenderMainSearchGroupsAndUsersPanel();
				// Called for its exception: a user without Security read rights gets
				// AccessDeniedException, and the returned flag is ignored here.
				CheckAccess();
			}
			else
			{
				// This runs in Page_Load, before control events are raised, so the remove buttons
				// are recreated with the same IDs in time for their Command event to be routed to
				// remove_Command.
				LoadSearchResults();
			}

			SetFocusOnTextBox();
		}

		/// <summary>
		/// Throws AccessDeniedException when the current user lacks Security read rights; otherwise
		/// returns true only if Security remove rights are also granted. The loaders call it once
		/// per row to decide whether to add a remove cell.
		/// </summary>
		private bool CheckAccess()
		{
			bool fullAccess = true;
			IAdministrativeAccessRights currentUserAccessRights = Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights;
			
			if(!currentUserAccessRights.Security.Read)
			{
				throw new AccessDeniedException();
			}

			if(!currentUserAccessRights.Security.Remove)
			{
				fullAccess = false;
			}

			return fullAccess;
		}

		private void RenderMainSearchGroupsAndUsersHeader()
		{
			labelName.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.labelSearchGroupsAndUsers");
		}

		private void RenderMainSearchGroupsAndUsersPanel()
		{
			labelSearchFor.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.labelSearchFor");
			
			LoadDropDownListSearchBy();

			// The translated caption is padded with one space on each side to widen the button.
			buttonSearch.Text = " " + GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.buttonSearch") + " ";
		}

		/// <summary>
		/// Items are added only on the first request, so LoadSearchResults depends on the list and
		/// its selection being restored on postback.
		/// </summary>
		private void LoadDropDownListSearchBy()
		{
			string all = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.optionSearchByAll");
			string groups = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.optionSearchByGroups");
			string users = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.optionSearchByUsers");

			ListItem listItemAll = new ListItem(all, "all");
			ListItem listItemGroups = new ListItem(groups, "groups");
			ListItem listItemUsers = new ListItem(users, "users");
			
			dropDownListSearchBy.Items.Add(listItemAll);
			dropDownListSearchBy.Items.Add(listItemGroups);
			dropDownListSearchBy.Items.Add(listItemUsers);

		}

		/// <summary>
		/// Unknown option values match no case, so no rows are added, and LoadNotFound then adds no
		/// message either.
		/// </summary>
		private void LoadSearchResults()
		{
			panelSearchResults.Visible = true;

			string searchFor = textBoxSearchFor.Text;
			string searchBy = dropDownListSearchBy.SelectedItem.Value;

			switch(searchBy)
			{
				case "all":
					LoadGroupRows(searchFor);
					LoadUserRows(searchFor);
					break;
				
				case "groups":
					LoadGroupRows(searchFor);
					break;

				case "users":
					LoadUserRows(searchFor);
					break;
			}
			
			// Must come after the loaders, since it reads the flags they set; with "all", it adds
			// a message only if both lookups came back empty.
			LoadNotFound(searchBy);

		}

		private void LoadGroupRows(string searchFor)
		{
			GroupCollection groups = Settings.DefaultSecurity.FindGroups(searchFor);

			if(groups.Count > 0)
			{
				foreach(IGroup group in groups)
				{
					TableRow row = new TableRow();
					
					// icon
					TableCell trCell = new TableCell();

					Image newImage = new Image();
					newImage.ImageUrl = "../images/security/group_small.png";
					newImage.Width = Unit.Pixel(16);
					newImage.Height = Unit.Pixel(16);

					trCell.CssClass = "td";
					trCell.Width = Unit.Pixel(16);
					trCell.Wrap = false;

					trCell.Controls.Add(newImage);

					row.Cells.Add(trCell);
					
					// link
					trCell = new TableCell();
					
					HyperLink link = new HyperLink();
					// HyperLink text is written out as HTML, so the group name is encoded before
					// display.
					link.Text = HttpUtility.HtmlEncode(group.Name);
					link.NavigateUrl = "EditGroup.aspx?task=load&" + "groupId=" + group.ID;
					link.CssClass = "editLabel";
					
					trCell.CssClass = "td";
					trCell.Wrap = false;
					
					trCell.Controls.Add(link);

					row.Cells.Add(trCell);

					//empty filler
					trCell = new TableCell();
					
					// A 1-pixel image stretched to 100% fills the middle cell, which pushes the
					// remove cell to the right edge of the row.
					Image fillerImage = new Image();
					fillerImage.ImageUrl = "../images/pixel.gif";
					fillerImage.Width = Unit.Percentage(100);
					fillerImage.Height = Unit.Pixel(1);
					
					trCell.CssClass = "td";
					trCell.Width = Unit.Percentage(100);
					
					trCell.Controls.Add(fillerImage);

					row.Cells.Add(trCell);

					// remove button
					if(this.CheckAccess())
					{
						trCell = new TableCell();

						LinkButton remove = new LinkButton();
						// The browser confirm dialog returns false on Cancel, which stops the
						// postback and the removal.
						remove.Attributes.Add("onclick", "return confirm('" + GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.RemoveWarning") + "')");
						// The link text is raw image markup, so the button shows only the remove
						// icon.
						remove.Text = "<img src=\"../images/general/remove.png\" width=\"16\" height=\"16\" border=\"0\" style=\"cursor:hand;\">";
						remove.Width = Unit.Pixel(16);
						remove.Height = Unit.Pixel(16);
						remove.CommandName = "RemoveGroup";
						// The ID carries the group ID so that each button is unique and gets the
						// same ID again when the rows are rebuilt on postback.
						remove.ID = "RemoveGroup" + group.ID;
						// The ID is stored as a string and parsed back with Convert.ToInt32 in
						// remove_Command.
						remove.CommandArgument = "" + group.ID + "";
						remove.Command += new CommandEventHandler(this.remove_Command);

						
						trCell.CssClass = "td";
						trCell.Width = Unit.Pixel(16);
						trCell.Wrap = false;

						trCell.Controls.Add(remove);

						row.Cells.Add(trCell);
					}

					tblSearchResults.Rows.Add(row);
				}
			}
			else
			{
				m_isGroupNotFound = true;
			}
		}
		
		private void LoadUserRows(string searchFor)
		{
			UserCollection users = Settings.DefaultSecurity.FindUsers(searchFor);

			if(users.Count > 0)
			{
				foreach(IUser user in users)
				{
					TableRow row = new TableRow();
					
					// icon
					TableCell trCell = new TableCell();

					Image newImage = new Image();
					newImage.ImageUrl = "../images/security/user_small.png";
					newImage.Width = Unit.Pixel(16);
					newImage.Height = Unit.Pixel(16);

					trCell.CssClass = "td";
					trCell.Width = Unit.Pixel(16);
					trCell.Wrap = false;

					trCell.Controls.Add(newImage);

					row.Cells.Add(trCell);
					
					// link
					trCell = new TableCell();

					string name = "";
					// Uses the full form only when both parts are non-empty: given name G, surname
					// S and user name u give "G S (u)"; if either part is empty, just "u".
					if(user.GivenName != "" && user.SurName != "")
					{
						name = user.GivenName + " " + user.SurName + " (" + user.UserName + ")";
					}
					else
					{
						name = user.UserName;
					}

					HyperLink link = new HyperLink();
					link.Text = HttpUtility.HtmlEncode(name);
					// Opens the user editor with task=load and this user's ID.
					link.NavigateUrl = "EditUser.aspx?task=load&" + "userId=" + user.ID;
					link.CssClass = "editLabel";

					trCell.Wrap = false;
					
					trCell.Controls.Add(link);
					trCell.CssClass = "td";

					row.Cells.Add(trCell);

					//empty filler
					trCell = new TableCell();
					
					Image fillerImage = new Image();
					fillerImage.ImageUrl = "../images/pixel.gif";
					fillerImage.Width = Unit.Percentage(100);
					fillerImage.Height = Unit.Pixel(1);
					
					trCell.Width = Unit.Percentage(100);
					
					trCell.Controls.Add(fillerImage);
					trCell.CssClass = "td";

					row.Cells.Add(trCell);

					// remove button
					if(this.CheckAccess())
					{
						trCell = new TableCell();

						LinkButton remove = new LinkButton();
						remove.Attributes.Add("onclick", "return confirm('" + GlobalizationHandler.GetTranslation("GarlaZa.EditUser.RemoveWarning") + "')");
						remove.Text = "<img src=\"../images/general/remove.png\" width=\"16\" height=\"16\" border=\"0\" style=\"cursor:hand;\">";
						remove.Width = Unit.Pixel(16);
						remove.Height = Unit.Pixel(16);
						remove.CommandName = "RemoveUser";
						// Prefixing with RemoveUser keeps these IDs distinct from group buttons
						// that share the same numeric ID.
						remove.ID = "RemoveUser" + user.ID;
						remove.CommandArgument = "" + user.ID + "";
						remove.Command += new CommandEventHandler(this.remove_Command);

						trCell.CssClass = "td";
						trCell.Width = Unit.Pixel(16);
						trCell.Wrap = false;

						trCell.Controls.Add(remove);

						row.Cells.Add(trCell);
					}

					tblSearchResults.Rows.Add(row);
				}
			}
			else
			{
				m_isUserNotFound = true;
			}
		}

		/// <summary>
		/// Adds a single row made of the translated prefix, the encoded search text in bold and a
		/// suffix chosen by search type. For example, a "groups" search with no matching group adds
		/// the groups message, while an "all" search that finds groups but no users adds nothing.
		/// </summary>
		private void LoadNotFound(string searchBy)
		{
			if(searchBy == "groups" && m_isGroupNotFound)
			{
				TableRow row = new TableRow();
				TableCell trCell = new TableCell();
				
				trCell.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + " - "
					+ "<b>" + HttpUtility.HtmlEncode(textBoxSearchFor.Text) + "</b>" + " - "
					+ GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringGroups");
				
				trCell.CssClass = "td";
				trCell.Width = Unit.Percentage(100);
				
				row.Cells.Add(trCell);
				tblSearchResults.Rows.Add(row);
			}
			else if(searchBy == "users" && m_isUserNotFound)
			{
				TableRow row = new TableRow();
				TableCell trCell = new TableCell();
				
				trCell.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + " - "
					+ "<b>" + HttpUtility.HtmlEncode(textBoxSearchFor.Text) + "</b>" + " - "
					+ GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringUsers");

				trCell.CssClass = "td";
				trCell.Width = Unit.Percentage(100);
				row.Cells.Add(trCell);
				tblSearchResults.Rows.Add(row);
			}
			else if(searchBy == "all" && m_isGroupNotFound && m_isUserNotFound)
			{
				TableRow row = new TableRow();
				TableCell trCell = new TableCell();

				trCell.Text = GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.beforeSearchString") + " - "
					+ "<b>" + HttpUtility.HtmlEncode(textBoxSearchFor.Text) + "</b>" + " - "
					+ GlobalizationHandler.GetTranslation("GarlaZa.SearchGroupsAndUsers.afterSearchStringAll");
				
				trCell.CssClass = "td";
				trCell.Width = Unit.Percentage(100);
				row.Cells.Add(trCell);
				tblSearchResults.Rows.Add(row);
			}

		}

		/// <summary>
		/// Looks the group up by ID and passes the result to RemoveGroup; both calls go through
		/// Settings.DefaultSecurity.
		/// </summary>
		private void RemoveGroup(int groupId)
		{
			IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
			Settings.DefaultSecurity.RemoveGroup(group);
		}

		private void RemoveUser(int userId)
		{
			IUser user = Settings.DefaultSecurity.GetUser(userId);
			Settings.DefaultSecurity.RemoveUser(user);
		}

		/// <summary>
		/// Builds a startup script that focuses the search box by its ClientID, using
		/// getElementById and falling back to document.all in browsers without it.
		/// </summary>
		private void SetFocusOnTextBox()
		{
			StringBuilder sb = new StringBuilder();
	
			sb.Append("<script language=\"javascript\">");
			sb.Append("if(document.getElementById) {");
			sb.Append("var textBox = document.getElementById(\"" + textBoxSearchFor.ClientID + "\");");
			sb.Append("if(textBox != null) { textBox.focus(); }}");
			sb.Append("else if(document.all) {");
			sb.Append("var textBox = document.all[\"" + textBoxSearchFor.ClientID + "\"];");
			sb.Append("if(textBox != null) { textBox.focus(); }}");
			sb.Append("</script>");
		
			// The "focus" key stops the script from being registered twice in one request.
			if(!IsStartupScriptRegistered("focus"))
			{
				Page.RegisterStartupScript("focus", sb.ToString());
			}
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

		/// <summary>
		/// Raised by a remove button; the command name picks whether a group or a user is removed,
		/// and the argument holds its ID.
		/// </summary>
		private void remove_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			if(e.CommandName.Equals("RemoveGroup"))
			{
				RemoveGroup(Convert.ToInt32(e.CommandArgument));
			}
			else if(e.CommandName.Equals("RemoveUser"))
			{
				RemoveUser(Convert.ToInt32(e.CommandArgument));
			}
	
			// keep top row
			TableRow row = tblSearchResults.Rows[0];
			tblSearchResults.Rows.Clear();
			tblSearchResults.Rows.Add(row);

			LoadSearchResults();
		}

		/// <summary>
		/// The search already runs from Page_Load on every postback, before this event is raised,
		/// so the handler has no work of its own.
		/// </summary>
		protected void buttonSearch_Click(object sender, System.EventArgs e)
		{
		
		}
	}
}
