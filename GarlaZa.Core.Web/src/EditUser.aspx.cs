/*
 * Adds a new user or updates an existing one, depending on the "task" query parameter ("new" or
 * "load"). On the first request the task and user id are copied into ViewState, and all later
 * postbacks read them from there. Save and Remove are enabled according to the current user's
 * administrative security rights, and each click checks those rights again. Saving a new user
 * replaces the form with a confirmation panel and an "Add user" button. Saving an existing user
 * overwrites its fields and group membership.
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

namespace GarlaZa.Core.Web
{
    /// <summary>
    /// Summary description for EditUser.
    /// </summary>
    public class EditUser : Page
    {
        /// <summary>
        /// Values of the task query parameter, compared with ViewStateTask.
        /// </summary>
        private const string TASK_NEW = "new";
        private const string TASK_LOAD = "load";
		protected System.Web.UI.WebControls.Label labelName;
		protected System.Web.UI.WebControls.Panel panelEditUserMainProceed;
		protected System.Web.UI.WebControls.Label labelProceedMessage;
		protected System.Web.UI.WebControls.Button buttonAddUser;
		protected System.Web.UI.WebControls.Panel panelEditUserMenu;
		protected System.Web.UI.WebControls.Button buttonSave;
		protected System.Web.UI.WebControls.Button buttonRemove;
		protected System.Web.UI.WebControls.Panel panelEditUserError;
		protected System.Web.UI.WebControls.Label labelErrorMessage;
		protected System.Web.UI.WebControls.Panel panelEditUserMain;
		protected System.Web.UI.WebControls.Panel panelEditUserMainTabPage;
		protected System.Web.UI.WebControls.LinkButton linkButtonTabPageUserSettings;
		protected System.Web.UI.WebControls.Panel panelEditUserMainTabPageMenu;
		protected EditUserTabPageUserSettings tabPageUserSettings;

        protected void Page_Load(object sender, System.EventArgs e)
        {
			if (!Page.IsPostBack)
			{
				InitGlobalization();
				// ViewStateTask and ViewStateUserId must be stored before RenderEditUserHeader and
				// CheckAccess, which read them. A missing userId converts to 0, while a
				// non-numeric value throws here.
				ViewStateTask = Request.QueryString["task"];
				ViewStateUserId = Convert.ToInt32(Request.QueryString["userId"]);
				RenderEditUserHeader();
				CheckAccess();
			}
        }

		/// <summary>
		/// Checks current user's access to start 'Edit user' page.
		/// </summary>
		private void CheckAccess()
		{
			IUser currentUser = Settings.DefaultSecurity.CurrentUser;
			ISecurityAccessRights securityAccessRights = currentUser.TotalAdministrativeAccessRights.Security;
			// Without Read the page does not open at all; an exception is thrown instead of
			// showing a read-only view.
			if (!securityAccessRights.Read)
			{
				throw new AccessDeniedException();
			}

			if (ViewStateTask.Equals(TASK_NEW))
			{
				buttonSave.Enabled = securityAccessRights.Create;
				buttonRemove.Enabled = false;
			}
			else
			{
				// Any task other than "new" is treated as editing an existing user.
				buttonSave.Enabled = securityAccessRights.Change;
				buttonRemove.Enabled = securityAccessRights.Remove;
			}
		}

		private void RenderEditUserHeader()
		{
			// A task other than "new" or "load" leaves the header label unchanged.
			if (ViewStateTask.Equals(TASK_NEW))
			{
				labelName.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelAddUser");
			}
			else if (ViewStateTask.Equals(TASK_LOAD))
			{
				labelName.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelUpdateUser");
			}
		}

		private void InitGlobalization()
		{
			buttonSave.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.itemSave");
			buttonRemove.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.itemRemove");
		}

		/// <summary>
		/// Hides main menu (Save and Remove buttons), as well as all tab pages. Shows summary of added user and 'Add user' button.
		/// </summary>
		private void RenderEditUserMainProceed()
		{
			panelEditUserMenu.Visible = false;
			panelEditUserMainTabPage.Visible = false;
			panelEditUserMainProceed.Visible = true;

			string sUser = "";
			// The full name is used only when both parts are non-empty. For example, "Ann", "Lee",
			// "alee" gives "Ann Lee (alee)", while "Ann", "", "alee" gives just "alee".
			if (tabPageUserSettings.GivenName != "" && tabPageUserSettings.SurName != "")
			{
				sUser = tabPageUserSettings.GivenName + " " + tabPageUserSettings.SurName + " (" + tabPageUserSettings.UserName + ")";
			}
			else
			{
				sUser = tabPageUserSettings.UserName;
			}

			labelName.Text = sUser + " " + GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelHasBeenAdded");
			labelProceedMessage.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelProceedMessageBefore") + " <b>" + sUser + "</b> "
				+ GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelProceedMessageBetween") + " \""  + GlobalizationHandler.GetTranslation("GarlaZa.SystemSettingsMenu.labelAdministrativeAccessRightsTitle")
				+ "\" " + GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelProceedMessageAfter");
			buttonAddUser.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.buttonAddUser");
		}

		/// <summary>
		/// Saves new or updated user into the system.
		/// </summary>
		private void SaveUser()
		{
			// All text fields are trimmed before storing, so surrounding blanks never reach the
			// saved user.
			string givenName = tabPageUserSettings.GivenName.Trim();
			string surName = tabPageUserSettings.SurName.Trim();
			string eMail = tabPageUserSettings.EMail.Trim();
			string userName = tabPageUserSettings.UserName.Trim();
			string passWord = tabPageUserSettings.PassWord.Trim();
			string alias = tabPageUserSettings.Alias.Trim();
			DateTime birthDate = tabPageUserSettings.BirthDate;
			System.Globalization.CultureInfo culture = tabPageUserSettings.Culture;
			GroupCollection userGroups = tabPageUserSettings.Groups;

			if (ViewStateTask.Equals(TASK_NEW))
			{
				IUser newUser = Settings.DefaultSecurity.NewUser;
				newUser.GivenName = givenName;
				newUser.SurName = surName;
				newUser.EMail = eMail;
				newUser.BirthDate = birthDate;
				newUser.Culture = culture;
				newUser.UserName = userName;
				newUser.PassWord = passWord;
				newUser.Alias = alias;
				foreach (IGroup group in userGroups)
				{
					newUser.Groups.Add(group);
				}

				// The confirmation panel is shown only after AddUser returns; if AddUser throws,
				// the form stays visible.
				Settings.DefaultSecurity.AddUser(newUser);

				RenderEditUserMainProceed();
			}
			else if (ViewStateTask.Equals(TASK_LOAD))
			{
				// ViewStateUserId is the id taken from the query string on the first request.
				IUser user = Settings.DefaultSecurity.GetUser(ViewStateUserId);

				user.GivenName = givenName;
				user.SurName = surName;
				user.EMail = eMail;
				user.BirthDate = birthDate;
				user.Culture = culture;
				user.UserName = userName;
				// An empty password, including one that is blank after trimming, keeps the
				// existing password.
				if (!string.IsNullOrEmpty(passWord))
				{
					user.PassWord = passWord;
				}
				user.Alias = alias;
				// Membership is cleared and rebuilt, so after saving the user belongs to exactly
				// the groups selected on the tab page.
				user.Groups.Clear();
				foreach (IGroup group in userGroups)
				{
					user.Groups.Add(group);
				}

				Settings.DefaultSecurity.UpdateUser(user);
			}
		}

		/// <summary>
		/// Removes current user.
		/// </summary>
		private void RemoveUser()
		{
			Settings.DefaultSecurity.RemoveUser(Settings.DefaultSecurity.GetUser(ViewStateUserId), true);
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

        private int ViewStateUserId
        {
            get
            {
                // Page_Load stores an int under this key on the first request, so postbacks find a
                // value to unbox.
                return (int)ViewState["userId"];
            }
            set
            {
                ViewState["userId"] = value;
            }
        }
        #region Eventhandlers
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
   
		protected void buttonAddUser_Click(object sender, System.EventArgs e)
		{
			// A new GET request starts with empty ViewState and empty tab page fields, ready for
			// the next user.
			Response.Redirect("EditUser.aspx?task=new");
		}

        private void ButtonSave_Click(object sender, System.EventArgs e)
        {
			ISecurityAccessRights securityAccessRights = Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Security;
			// Creating needs Create and editing needs Change, matching the button states set in
			// CheckAccess.
			bool mayWrite = ViewStateTask.Equals(TASK_NEW) ? securityAccessRights.Create : securityAccessRights.Change;
			if (!securityAccessRights.Read || !mayWrite)
			{
				throw new AccessDeniedException();
			}

			// Make sure that a new user doesn't get the same user name as an existing one,
			// as this isn't allowed (user names are unique in the system).
        	IUser conflictingUser = Settings.DefaultSecurity.GetUserByUserName(tabPageUserSettings.UserName);
			// A user marked Removed does not block the name. When the match has ViewStateUserId's
			// own ID, it is the user being edited. For example, editing user 7 without changing
			// its name finds user 7, so there is no conflict. For a new user the id is 0 when the
			// query gave none.
			if (conflictingUser != null && !conflictingUser.Removed && conflictingUser.ID != ViewStateUserId)
			{
				RequiredFieldValidator validatorUserName = (RequiredFieldValidator)tabPageUserSettings.FindControl("validatorUserName");
				// This manual setting of 'IsValid' to false is needed, as we're not actually validating in
				// normal way here - we're just using the validator to show an error message.
				// If this wasn't done, the method below that would be run would say that we are valid.
				validatorUserName.IsValid = false;
			}

			if (Page.IsValid)
			{
				try
				{
					SaveUser();
				}
				catch (Exception exception)
				{
					panelEditUserError.Visible = true;
					// Any failure in SaveUser is shown in the error panel instead of ending the
					// request with an error.
					labelErrorMessage.Text = exception.Message;
				}
			}
        }

		private void ButtonRemove_Click(object sender, System.EventArgs e)
		{
			ISecurityAccessRights securityAccessRights = Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.Security;
			// A "new" task has no stored user, so removal is refused.
			if (!securityAccessRights.Read || !securityAccessRights.Remove || ViewStateTask.Equals(TASK_NEW))
			{
				throw new AccessDeniedException();
			}

			RemoveUser();
			Response.Redirect("../Blank.aspx");
        }
        #endregion
	}
}
