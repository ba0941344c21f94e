/*
 * Adds a new security group or updates an existing one, depending on the "task" query parameter
 * ("new" or "load"). The task and group id are stored in ViewState on the first request and read
 * back on postbacks. Save and Remove are enabled from the current user's administrative security
 * rights, and both click handlers check those rights again. Saving sets the group name and
 * rebuilds its Groups collection from the settings tab page. A new group then gets a confirmation
 * panel with an "Add group" button. An InfiniteIterationsException raised while saving is shown in
 * the error panel.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarlaZa.Core;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Security;

namespace GarlaZa.Core.Web.Security
{
	/// <summary>
	/// Summary description for EditGroup.
	/// </summary>
	public class EditGroup : Page
	{
		/// <summary>
		/// Values of the task query parameter, compared with ViewStateTask.
		/// </summary>
		private const string TASK_NEW = "new";
		private const string TASK_LOAD = "load";
		protected System.Web.UI.WebControls.Label labelName;
		protected System.Web.UI.WebControls.Panel panelEditGroupMainProceed;
		protected System.Web.UI.WebControls.Label labelProceedMessage;
		protected System.Web.UI.WebControls.Button buttonAddGroup;
		protected System.Web.UI.WebControls.Panel panelEditGroupMenu;
		protected System.Web.UI.WebControls.Button buttonSave;
		protected System.Web.UI.WebControls.Button buttonRemove;
		protected System.Web.UI.WebControls.Panel panelEditGroupError;
		protected System.Web.UI.WebControls.Label labelErrorMessage;
		protected System.Web.UI.WebControls.Panel panelEditGroupMain;
		protected System.Web.UI.WebControls.Panel panelEditGroupMainTabPage;
		protected EditGroupTabPageGroupSettings tabPageGroupSettings;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				InitGlobalization();
				ViewStateTask = Request.QueryString["task"];
				// ViewStateTask and ViewStateGroupId must be stored before RenderEditGroupHeader
				// and CheckAccess read them. A missing groupId converts to 0.
				ViewStateGroupId = Convert.ToInt32(Request.QueryString["groupId"]);
				RenderEditGroupHeader();
				CheckAccess();
			}
		}

		/// <summary>
		/// Checks current user's access to start 'Edit group' page.
		/// </summary>
		private void CheckAccess()
		{
			IUser currentUser = Settings.DefaultSecurity.CurrentUser;
			ISecurityAccessRights securityAccessRights = currentUser.TotalAdministrativeAccessRights.Security;
			if(!securityAccessRights.Read)
			{
				throw new AccessDeniedException();
			}

			// Any task other than "new" is handled as editing an existing group.
			if (ViewStateTask.Equals(TASK_NEW))
			{
				buttonSave.Enabled = securityAccessRights.Create;
				buttonRemove.Enabled = false;
			}
			else
			{
				buttonSave.Enabled = securityAccessRights.Change;
				buttonRemove.Enabled = securityAccessRights.Remove;
			}
		}

		private void RenderEditGroupHeader()
		{
			if (ViewStateTask.Equals(TASK_NEW))
			{
				labelName.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelAddGroup");
			}
			else if (ViewStateTask.Equals(TASK_LOAD))
			{
				labelName.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelUpdateGroup");
			}
		}

		private void InitGlobalization()
		{
			buttonSave.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.itemSave");
			buttonRemove.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.itemRemove");
		}

		/// <summary>
		/// Hides main menu (Save and Remove buttons), as well as all tab pages. Shows summary of added group and 'Add group' button.
		/// </summary>
		private void RenderEditGroupMainProceed()
		{
			panelEditGroupMenu.Visible = false;
			panelEditGroupMainTabPage.Visible = false;
			panelEditGroupMainProceed.Visible = true;

			// The name is encoded once here and reused in both labels, which contain markup.
			string sGroup = HttpUtility.HtmlEncode(tabPageGroupSettings.GroupName);

			labelName.Text = sGroup + " " + GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelHasBeenAdded");
			labelProceedMessage.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelProceedMessageBefore") + " <b>" + sGroup + "</b> "
				+ GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelProceedMessageBetween") + " \"" + GlobalizationHandler.GetTranslation("GarlaZa.SystemSettingsMenu.labelAdministrativeAccessRightsTitle")
				+ "\" " + GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelProceedMessageAfter");
			buttonAddGroup.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.buttonAddGroup");
		}

		/// <summary>
		/// Saves new or updated group into the system.
		/// </summary>
		private void SaveGroup()
		{
			// Only the name is trimmed; the selected groups are taken as the tab page returns
			// them.
			string groupName = tabPageGroupSettings.GroupName.Trim();
			GroupCollection groups = tabPageGroupSettings.Groups;

			try
			{
				if (ViewStateTask.Equals(TASK_NEW))
				{
					IGroup newGroup = Settings.DefaultSecurity.NewGroup;
					newGroup.Name = groupName;
					foreach (IGroup group in groups)
					{
						newGroup.Groups.Add(group);
					}

					Settings.DefaultSecurity.AddGroup(newGroup);

					// Reached only if AddGroup did not throw, so the confirmation is never shown
					// for a failed save.
					RenderEditGroupMainProceed();
				}
				else if (ViewStateTask.Equals(TASK_LOAD))
				{
					IGroup existingGroup = Settings.DefaultSecurity.GetGroup(ViewStateGroupId);
					
					existingGroup.Name = groupName;
					// Clearing before re-adding makes the stored collection equal the tab page
					// selection exactly.
					existingGroup.Groups.Clear();
					foreach (IGroup group in groups)
					{
						existingGroup.Groups.Add(group);
					}
					
					Settings.DefaultSecurity.UpdateGroup(existingGroup);
				}
			}
			catch (InfiniteIterationsException exception)
			{
				panelEditGroupError.Visible = true;
				labelErrorMessage.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelErrorMessageInfiniteIterations") + " '"
					+ HttpUtility.HtmlEncode(exception.CausingGroup.Name) + "'.";
			}
		}

		/// <summary>
		/// Removes current group.
		/// </summary>
		private void RemoveGroup()
		{
			Settings.DefaultSecurity.RemoveGroup(Settings.DefaultSecurity.GetGroup(ViewStateGroupId));
		}

		private string ViewStateTask
		{
			get
			{
				return (string)ViewState["task"];
			}
			set
			{
				ViewState["task"] = value;
			}
		}

		private int ViewStateGroupId
		{
			get
			{
				// Page_Load stores an int here on the first request, so postbacks find a value to
				// unbox.
				return (int)ViewState["groupId"];
			}
			set
			{
				ViewState["groupId"] = value;
			}
		}
		#region EventHandlers
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
			buttonRemove.Click += new System.EventHandler(this.ButtonRemove_Click);
		}

		protected void buttonAddGroup_Click(object sender, System.EventArgs e)
		{
			// A fresh GET request clears ViewState and the tab page, starting the next new group.
			Response.Redirect("EditGroup.aspx?task=new");
		}

		private void ButtonSave_Click(object sender, System.EventArgs e)
		{
			ISecurityAccessRights securityAccessRights = Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Security;
			// Creating needs Create and editing needs Change, as in CheckAccess.
			bool mayWrite = ViewStateTask.Equals(TASK_NEW) ? securityAccessRights.Create : securityAccessRights.Change;
			if (!securityAccessRights.Read || !mayWrite)
			{
				throw new AccessDeniedException();
			}

			if (Page.IsValid)
			{
				SaveGroup();
			}
		}

		private void ButtonRemove_Click(object sender, System.EventArgs e)
		{
			ISecurityAccessRights securityAccessRights = Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Security;
			// A "new" task has no stored group to remove.
			if (!securityAccessRights.Read || !securityAccessRights.Remove || ViewStateTask.Equals(TASK_NEW))
			{
				throw new AccessDeniedException();
			}

			RemoveGroup();
			// The removed group can no longer be edited, so the page leaves for a blank page.
			Response.Redirect("../Blank.aspx");
		}
		#endregion
	}
}
