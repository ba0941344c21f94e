/*
 * A user-editing control that shows a person's names, e-mail, birth date, language, login data and
 * group membership, and hands the entered values to its host through read-only properties. On the
 * first request Page_Load stores the query-string task and user id in view state, and
 * RenderTabPage fills the labels and lists either empty ("new") or from the stored user ("load").
 * On each postback Page_Load copies the three birth-date dropdowns into the m_userBirth fields,
 * which BirthDate later combines, and writes both password texts back into their value attributes.
 * The year and month change handlers rebuild the day list, while the add and remove buttons move
 * group items between the two list boxes that Groups reads.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web
{
	public class EditUserTabPageUserSettings : System.Web.UI.UserControl
	{
		#region Input Controls
		protected System.Web.UI.WebControls.Label labelGivenName;
		protected System.Web.UI.WebControls.TextBox textBoxGivenName;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorGivenName1;
		protected System.Web.UI.WebControls.RegularExpressionValidator validatorGivenName2;

		protected System.Web.UI.WebControls.Label labelSurName;
		protected System.Web.UI.WebControls.TextBox textBoxSurName;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorSurName1;
		protected System.Web.UI.WebControls.RegularExpressionValidator validatorSurName2;

		protected System.Web.UI.WebControls.Label labelEmail;
		protected System.Web.UI.WebControls.TextBox textBoxEmail;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorEmail1;
		protected System.Web.UI.WebControls.RegularExpressionValidator validatorEmail2;

		protected System.Web.UI.WebControls.Label labelDateOfBirth;
		protected System.Web.UI.WebControls.DropDownList dropDownListDateYear;
		protected System.Web.UI.WebControls.CompareValidator validatorDateYear;
		protected System.Web.UI.WebControls.DropDownList dropDownListDateMonth;
		protected System.Web.UI.WebControls.CompareValidator validatorDateMonth;
		protected System.Web.UI.WebControls.DropDownList dropDownListDateDay;
		protected System.Web.UI.WebControls.CompareValidator validatorDateDay;

		protected System.Web.UI.WebControls.Label labelLanguage;
		protected System.Web.UI.WebControls.DropDownList dropDownListLanguage;

		protected System.Web.UI.WebControls.Label labelUserName;
		protected System.Web.UI.WebControls.TextBox textBoxUserName;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorUserName;

		protected System.Web.UI.WebControls.Label labelAlias;
		protected System.Web.UI.WebControls.TextBox textBoxAlias;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorAlias;

		protected System.Web.UI.WebControls.Label labelPassword;
		protected System.Web.UI.WebControls.TextBox textBoxPassword;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorPassword;

		protected System.Web.UI.WebControls.Label labelConfirmPassword;
		protected System.Web.UI.WebControls.TextBox textBoxConfirmPassword;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorConfirmPassword1;
		protected System.Web.UI.WebControls.CompareValidator validatorConfirmPassword2;

		protected System.Web.UI.WebControls.Label labelAvailableGroups;
		protected System.Web.UI.WebControls.Label labelSelectedGroups;
		protected System.Web.UI.WebControls.ListBox listBoxAvailableGroups;
		protected System.Web.UI.WebControls.Button buttonAddGroupToList;
		protected System.Web.UI.WebControls.ListBox listBoxSelectedGroups;
		protected System.Web.UI.WebControls.LinkButton linkButtonRemoveGroupFromList;
		#endregion

		/// <summary>
		/// Values expected in the "task" query-string parameter; RenderTabPage compares against
		/// them, and any other value fills only the labels and the available groups.
		/// </summary>
		private const string TASK_NEW = "new";
		private const string TASK_LOAD = "load";

		/// <summary>
		/// Birth date parts kept as plain numbers; set by the LoadSelectedDate methods on the first
		/// load and from the dropdowns on every postback. Zero stands for the empty placeholder
		/// item.
		/// </summary>
		private int m_userBirthYear;
		private int m_userBirthMonth;
		private int m_userBirthDay;

		#region Event Handlers
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// Runs on the first request only. Query-string values move into view state so that
				// postbacks keep them. A missing userId converts to 0, but RenderTabPage calls
				// Equals on the task, so the task parameter must be present.
				SaveViewStateTask(Request.QueryString["task"]);
				SaveViewStateUserId(Convert.ToInt32(Request.QueryString["userId"]));
				RenderTabPage(GetViewStateTask());
			}
			else
			{
				// Page_Load runs before the SelectedIndexChanged handlers, so these are the values
				// the browser posted. A placeholder selection yields 0.
				m_userBirthDay = Convert.ToInt32(dropDownListDateDay.SelectedItem.Value);
				m_userBirthMonth = Convert.ToInt32(dropDownListDateMonth.SelectedItem.Value);
				m_userBirthYear = Convert.ToInt32(dropDownListDateYear.SelectedItem.Value);
				
				// Copies the posted text into the rendered value attribute so both password fields
				// still show what was typed after a postback such as a date change or a group
				// move.
				textBoxPassword.Attributes.Add("value", textBoxPassword.Text);
				textBoxConfirmPassword.Attributes.Add("value", textBoxConfirmPassword.Text);
			}

			// Registered on every request, first load and postback alike, so focus returns to the
			// given-name box each time the page comes back.
			SetFocusOnTextBox();
		}

		/// <summary>
		/// Builds a client script that focuses the given-name box, using document.getElementById
		/// and falling back to document.all. Its ClientID is inserted so the lookup matches the
		/// rendered id inside the control's naming container.
		/// </summary>
		private void SetFocusOnTextBox()
		{
			StringBuilder javascriptBlock = new StringBuilder();

			javascriptBlock.Append("<script language=\"javascript\">");
			javascriptBlock.Append("if(document.getElementById) {");
			javascriptBlock.Append("var textBox = document.getElementById(\"" + textBoxGivenName.ClientID + "\");");
			javascriptBlock.Append("if(textBox != null) { textBox.focus(); }}");
			javascriptBlock.Append("else if(document.all) {");
			javascriptBlock.Append("var textBox = document.all[\"" + textBoxGivenName.ClientID + "\"];");
			javascriptBlock.Append("if(textBox != null) { textBox.focus(); }}");
			javascriptBlock.Append("</script>");

			// The "focus" key registers the block once per page; a second registration with the
			// same key is ignored.
			Page.RegisterStartupScript("focus", javascriptBlock.ToString());
		}

		/// <summary>
		/// Empty year text means the placeholder was chosen. That disables the month and resets the
		/// day list; any other year enables the month and rebuilds the days through the month
		/// handler.
		/// </summary>
		protected void dropDownListDateYear_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (dropDownListDateYear.SelectedItem.Text != "")
			{
				dropDownListDateMonth.Enabled = true;

				// The days of the chosen month depend on the year (29 February), so they are listed
				// again; the chosen day stays when the month still has it.
				string day = dropDownListDateDay.SelectedValue;
				// Example: with February and day 29 chosen, switching from 2000 to 2004 keeps 29.
				// Switching to 2001 gives only 28 days, so FindByValue fails and the rebuilt list
				// shows its first day.
				dropDownListDateMonth_SelectedIndexChanged(sender, e);
				if (dropDownListDateDay.Items.FindByValue(day) != null)
					dropDownListDateDay.SelectedValue = day;
			}
			else
			{
				// The day list goes back to a single empty item with value "0". The month
				// handler's count-of-one test relies on this to recognise an unfilled list.
				dropDownListDateMonth.SelectedIndex = 0;
				dropDownListDateMonth.Enabled = false;

				dropDownListDateDay.Items.Clear();
				dropDownListDateDay.Items.Add(new ListItem("", "0"));
				dropDownListDateDay.Enabled = false;
			}
		}

		/// <summary>
		/// Fills the day dropdown with 1 to the number of days in the chosen month of the chosen
		/// year. It is also called by the year handler, so it reads the year from the dropdown
		/// rather than from the field.
		/// </summary>
		protected void dropDownListDateMonth_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (dropDownListDateMonth.SelectedItem.Text != "")
			{
				int year = Convert.ToInt32(dropDownListDateYear.SelectedItem.Value);
				int month = Convert.ToInt32(dropDownListDateMonth.SelectedItem.Value);
				// Example: year 2000 and month 2 give 29 days, 2001 and month 2 give 28, and month
				// 4 gives 30.
				int days = DateTime.DaysInMonth(year, month);

				// A single item can only be the "0" placeholder, because every month has at least
				// 28 days. The days are appended first and the placeholder at index 0 is removed
				// afterwards, leaving exactly 1..days.
				if (dropDownListDateDay.Items.Count == 1)
				{
					//on the first occasion, add the days to the dropdownlist
					for (int i=1; i <= days; i++)
					{
						dropDownListDateDay.Items.Add(i.ToString());
					}

					//and remove the empty item from the dropdown list
					dropDownListDateDay.Items.RemoveAt(0);	
				}
				else
				{
					//after the first occasion, remove the days from the dropdownlist
					dropDownListDateDay.Items.Clear();

					//and add them again, with changed amount
					for (int i=1; i <= days; i++)
					{
						dropDownListDateDay.Items.Add(i.ToString());
					}
				}

				dropDownListDateDay.Enabled = true;
			}
			else
			{
				dropDownListDateDay.Items.Clear();
				dropDownListDateDay.Items.Add(new ListItem("", "0"));
				dropDownListDateDay.Enabled = false;
			}
		}

		/// <summary>
		/// Attached to the button in InitializeComponent rather than by name, as are the remove
		/// handler below.
		/// </summary>
		private void buttonAddGroupToList_Click(object sender, EventArgs e)
		{
			AddGroupToList();
		}

		private void linkButtonRemoveGroupFromList_Click(object sender, EventArgs e)
		{
			RemoveGroupFromList();
		}
		#endregion

		#region Persistant Interface
		/// <summary>
		/// The properties read the controls directly, so they return whatever the last postback
		/// carried. No checks happen here; the validators on the page do that.
		/// </summary>
		public string GivenName
		{
			get
			{
				return textBoxGivenName.Text;
			}
		}

		public string SurName
		{
			get
			{
				return textBoxSurName.Text;
			}
		}

		public string EMail
		{
			get
			{
				return textBoxEmail.Text;
			}
		}

		public string UserName
		{
			get
			{
				return textBoxUserName.Text;
			}
		}

		public string Alias
		{
			get
			{
				return textBoxAlias.Text;
			}
		}

		public string PassWord
		{
			get
			{
				return textBoxPassword.Text;
			}
		}

		/// <summary>
		/// Combines the three fields. For example, 2004, 2 and 29 give 29 February 2004. If any
		/// part is still 0 from a placeholder, the DateTime constructor throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public DateTime BirthDate
		{
			get
			{
				return new DateTime(m_userBirthYear, m_userBirthMonth, m_userBirthDay);
			}
		}

		public CultureInfo Culture
		{
			get
			{
				// The item value is the culture's Name, as bound in LoadAvailableLanguage or set
				// in LoadSelectedLanguage, so a new CultureInfo is built from that name.
				return new CultureInfo(dropDownListLanguage.SelectedItem.Value);
			}
		}

		/// <summary>
		/// Builds a new collection on every call, with one security lookup per selected item. The
		/// lookup uses the numeric group ID that LoadAvailableGroups and LoadSelectedGroups store
		/// as the item value.
		/// </summary>
		public GroupCollection Groups
		{
			get
			{
				GroupCollection groups = new GroupCollection();
				IGroup group;

				foreach (ListItem item in listBoxSelectedGroups.Items)
				{
					group = Settings.DefaultSecurity.GetGroup(Convert.ToInt32(item.Value));
					groups.Add(group);
				}

				return groups;
			}
		}
		#endregion

		#region Load Content
		/// <summary>
		/// Starts with the "0" placeholder, then adds the years 1900 up to the current year, each
		/// with the same text and value.
		/// </summary>
		private void LoadAvailableDateYear()
		{
			dropDownListDateYear.Items.Add(new ListItem("", "0"));

			for (int i = 1900; i <= DateTime.Now.Year; i++)
			{
				dropDownListDateYear.Items.Add(i.ToString());
			}
		}

		/// <summary>
		/// Adds no placeholder, so a loaded user's year cannot be cleared. If the birth year lies
		/// outside 1900..now, no item is selected and the field still keeps the user's year.
		/// </summary>
		private void LoadSelectedDateYear(IUser user)
		{
			m_userBirthYear = user.BirthDate.Year;

			for (int i = 1900; i <= DateTime.Now.Year; i++)
			{
				dropDownListDateYear.Items.Add(i.ToString());

				if (i == m_userBirthYear)
				{
					dropDownListDateYear.SelectedIndex = dropDownListDateYear.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// Month names come from a fixed date formatted "MMMM" in the current culture; the item
		/// values are 1 to 12.
		/// </summary>
		private void LoadAvailableDateMonth()
		{
			dropDownListDateMonth.Items.Add(new ListItem("", "0"));

			for (int i = 1; i <= 12; i++)
			{
				string monthName = new DateTime(1900, i, 1).ToString("MMMM");
				dropDownListDateMonth.Items.Add(new ListItem(monthName, i.ToString()));
			}
		}

		private void LoadSelectedDateMonth(IUser user)
		{
			m_userBirthMonth = user.BirthDate.Month;

			for (int i = 1; i <= 12; i++)
			{
				string monthName = new DateTime(1900, i, 1).ToString("MMMM");
				dropDownListDateMonth.Items.Add(new ListItem(monthName, i.ToString()));

				if (m_userBirthMonth == i)
				{
					dropDownListDateMonth.SelectedIndex = dropDownListDateMonth.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// Only the placeholder at first; dropDownListDateMonth_SelectedIndexChanged fills in the
		/// real days.
		/// </summary>
		private void LoadAvailableDateDay()
		{
			dropDownListDateDay.Items.Add(new ListItem("", "0"));
		}

		/// <summary>
		/// Uses m_userBirthYear and m_userBirthMonth to count days, so LoadSelectedDateYear and
		/// LoadSelectedDateMonth must run before it.
		/// </summary>
		private void LoadSelectedDateDay(IUser user)
		{
			m_userBirthDay = user.BirthDate.Day;
			int days = DateTime.DaysInMonth(m_userBirthYear, m_userBirthMonth);

			for (int i = 1; i <= days; i++)
			{
				dropDownListDateDay.Items.Add(i.ToString());

				if (m_userBirthDay == i)
				{
					dropDownListDateDay.SelectedIndex = dropDownListDateDay.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// All cultures are sorted by EnglishName through ObjectComparer and data-bound, and the
		/// current culture is then preselected by name.
		/// </summary>
		private void LoadAvailableLanguage()
		{
			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
			Array.Sort(cultures, new ObjectComparer(new string[] {"EnglishName"}));

			dropDownListLanguage.DataTextField = "EnglishName";
			dropDownListLanguage.DataValueField = "Name";
			dropDownListLanguage.DataSource = cultures;
			dropDownListLanguage.DataBind();

			dropDownListLanguage.SelectedValue = CultureInfo.CurrentCulture.Name;
		}

		/// <summary>
		/// Builds the items by hand so that it can select the one whose culture equals the user's
		/// culture while adding it.
		/// </summary>
		private void LoadSelectedLanguage(IUser user)
		{
			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
			Array.Sort(cultures, new ObjectComparer(new string[] {"EnglishName"}));
			
			foreach (CultureInfo culture in cultures)
			{
				ListItem item = new ListItem(culture.EnglishName, culture.Name);
				dropDownListLanguage.Items.Add(item);
			
				if (culture.Equals(user.Culture))
				{
					dropDownListLanguage.SelectedIndex = dropDownListLanguage.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// Binds every group from the security settings, with ID as the value and Name as the text.
		/// Groups later parses these values as integers.
		/// </summary>
		private void LoadAvailableGroups()
		{
			listBoxAvailableGroups.DataSource = Settings.DefaultSecurity.GetGroups();
			listBoxAvailableGroups.DataValueField = "ID";
			listBoxAvailableGroups.DataTextField = "Name";
			listBoxAvailableGroups.DataBind();
		}

		private void LoadSelectedGroups(IUser user)
		{
			listBoxSelectedGroups.DataSource = user.Groups;
			listBoxSelectedGroups.DataValueField = "ID";
			listBoxSelectedGroups.DataTextField = "Name";
			listBoxSelectedGroups.DataBind();
		}
		#endregion

		#region List Managers
		/// <summary>
		/// Copies each selected available group that is not already listed. ListItem.Equals
		/// compares Text and Value. The same ListItem object goes into both lists, and clearing
		/// Selected first keeps it from appearing selected in the target list.
		/// </summary>
		private void AddGroupToList()
		{
            if (listBoxAvailableGroups.Items.Count != 0)
            {
                bool add;

                foreach (ListItem item in listBoxAvailableGroups.Items)
                {
                    if (item.Selected)
                    {
                        add = true;
                        foreach (ListItem i in listBoxSelectedGroups.Items)
                        {
                            if (item.Equals(i))
                            {
                                add = false;
                                break;
                            }
                        }

                        if (add)
                        {
                            item.Selected = false;
                            listBoxSelectedGroups.Items.Add(item);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Gathers the selected items first and removes them afterwards, because changing Items
		/// inside the foreach would invalidate its enumerator.
		/// </summary>
		private void RemoveGroupFromList()
		{
			if (listBoxSelectedGroups.Items.Count != 0)
			{
				System.Collections.ArrayList remove = new System.Collections.ArrayList();

				foreach (ListItem item in listBoxSelectedGroups.Items)
				{
					if (item.Selected)
					{
						remove.Add(item);
					}
				}

				if (remove.Count != 0)
				{
					for (int i = 0; i != remove.Count; i++)
					{
						listBoxSelectedGroups.Items.Remove((ListItem) remove[i]);
					}
				}
			}
		}
		#endregion

		#region ViewState
		/// <summary>
		/// View state carries the task and user id across postbacks. GetViewStateUserId unboxes to
		/// int, so it relies on SaveViewStateUserId having run on the first request.
		/// </summary>
		private void SaveViewStateTask(string task)
		{
			ViewState["task"] = task;
		}

		private string GetViewStateTask()
		{
			return (string) ViewState["task"];
		}

		private void SaveViewStateUserId(int userId)
		{
			ViewState["userId"] = userId;
		}

		private int GetViewStateUserId()
		{
			return (int) ViewState["userId"];
		}
		#endregion

		#region RenderTabPage
		/// <summary>
		/// Translates the labels first, then loads the available groups for every task, and finally
		/// fills the rest according to the task.
		/// </summary>
		private void RenderTabPage(string task)
		{
			#region Globalization

			labelGivenName.Text		= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelGivenName");
			labelSurName.Text		= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelSurName");
			labelEmail.Text			= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelEmail");
			labelDateOfBirth.Text	= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelDateOfBirth");
			labelLanguage.Text		= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelLanguage");
			labelUserName.Text		= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelUserName");
			labelPassword.Text		= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelPassword");
			labelConfirmPassword.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelConfirmPassword");
			labelAvailableGroups.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelAvailableGroups");
			labelSelectedGroups.Text  = GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelSelectedGroups");
			labelAlias.Text			= GlobalizationHandler.GetTranslation("GarlaZa.EditUser.labelAlias");

			#endregion

			LoadAvailableGroups();

			// A new user starts with placeholders, and month and day stay disabled until a year is
			// chosen.
			if (task.Equals(TASK_NEW))
			{
				LoadAvailableDateYear();
				LoadAvailableDateMonth();
				LoadAvailableDateDay();

				LoadAvailableLanguage();

				dropDownListDateMonth.Enabled = false;
				dropDownListDateDay.Enabled = false;
			}

			if (task.Equals(TASK_LOAD))
			{
				// The user is looked up by the id saved in view state on this first request.
				IUser user = Settings.DefaultSecurity.GetUser(GetViewStateUserId());
				
				textBoxGivenName.Text = user.GivenName;
				textBoxSurName.Text = user.SurName;
				textBoxEmail.Text = user.EMail;

				// Year and month must come before day, because LoadSelectedDateDay reads the
				// fields these two set.
				LoadSelectedDateYear(user);
				LoadSelectedDateMonth(user);
				LoadSelectedDateDay(user);
				LoadSelectedLanguage(user);

				textBoxUserName.Text = user.UserName;
				textBoxAlias.Text = user.Alias;
				LoadSelectedGroups(user);

				// Only the required validators are turned off, so an existing user can be saved
				// without retyping the password; validatorConfirmPassword2 stays enabled.
				validatorPassword.Enabled = false;
				validatorConfirmPassword1.Enabled = false;
			}
		}
		#endregion

		#region Page Layout
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent attaches the click handlers before the base OnInit runs.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.buttonAddGroupToList.Click += new System.EventHandler(this.buttonAddGroupToList_Click);
			this.linkButtonRemoveGroupFromList.Click += new System.EventHandler(this.linkButtonRemoveGroupFromList_Click);
		}
		#endregion
	}
}
