/*
 * Edits a group's name and the groups it contains, as a tab page whose results are read through
 * GroupName and Groups. On the first request the task and group ID from the query string go to
 * view state; with task load, the stored name and member groups are shown. All groups are offered
 * in the available list, and the add and remove buttons move selections between the two list
 * boxes, whose items persist across postbacks through their own view state.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using GarlaZa.Core;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Core.Globalization;
using System.Collections;

namespace GarlaZa.Core.Web.Security
{
	public class EditGroupTabPageGroupSettings : UserControl
	{
		protected System.Web.UI.WebControls.Label labelGroupName;
		protected System.Web.UI.WebControls.TextBox textBoxGroupName;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorGroupName;
		protected System.Web.UI.WebControls.Label labelAvailableGroups;
		protected System.Web.UI.WebControls.Label labelSelectedGroups;
		protected System.Web.UI.WebControls.ListBox listBoxAvailableGroups;
		protected System.Web.UI.WebControls.Button buttonAddGroupToList;
		protected System.Web.UI.WebControls.ListBox listBoxSelectedGroups;
		protected System.Web.UI.WebControls.LinkButton linkButtonRemoveGroupFromList;
	
		private const String TASK_NEW = "new";
		private const String TASK_LOAD = "load";

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				SaveViewStateTask(Request.QueryString["task"]);
				// Convert.ToInt32 turns a missing groupId into 0; the ID is only used when the
				// task is load.
				SaveViewStateGroupId(Convert.ToInt32(Request.QueryString["groupId"]));
				RenderTabPage();
			}
			// Runs on every request so that the focus script is registered again after each
			// postback; ClientID gives the rendered id inside naming containers, and document.all
			// covers browsers without getElementById.
			SetFocusOnTextBox();
		}

		private void SetFocusOnTextBox()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append("<script language=\"javascript\">");
			buffer.Append("if(document.getElementById) {");
			buffer.Append("var textBox = document.getElementById(\"" + textBoxGroupName.ClientID + "\");");
			buffer.Append("if(textBox != null) { textBox.focus(); }}");
			buffer.Append("else if(document.all) {");
			buffer.Append("var textBox = document.all[\"" + textBoxGroupName.ClientID + "\"];");
			buffer.Append("if(textBox != null) { textBox.focus(); }}");
			buffer.Append("</script>");
			Page.RegisterStartupScript("focus", buffer.ToString());
		}

		private void RenderTabPage()
		{
				labelGroupName.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelGroupName");
				labelAvailableGroups.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelAvailableGroups");
				labelSelectedGroups.Text = GlobalizationHandler.GetTranslation("GarlaZa.EditGroup.labelSelectedGroups");
		
				this.LoadAvailableGroups();
				
				// Any task other than load, such as new, leaves the name blank and the selected
				// list empty.
				if(GetViewStateTask().Equals(TASK_LOAD))
				{
					IGroup group = Settings.DefaultSecurity.GetGroup(this.GetViewStateGroupId());
					textBoxGroupName.Text = group.Name;
					this.LoadSelectedGroups(group);
				}
		}

		private void LoadAvailableGroups()
		{
			listBoxAvailableGroups.DataSource = Settings.DefaultSecurity.GetGroups();
			listBoxAvailableGroups.DataValueField = "ID";
			listBoxAvailableGroups.DataTextField = "Name";
			listBoxAvailableGroups.DataBind();
		}

		private void LoadSelectedGroups(IGroup group)
		{
			listBoxSelectedGroups.DataSource = group.Groups;
			listBoxSelectedGroups.DataValueField = "ID";
			listBoxSelectedGroups.DataTextField = "Name";
			listBoxSelectedGroups.DataBind();
		}

		private void AddGroupToList()
		{
			if(listBoxAvailableGroups.Items.Count != 0)
			{
				foreach(ListItem listItem in listBoxAvailableGroups.Items)
				{
					if(listItem.Selected)
					{
						Boolean add = true;
						// ListItem equality compares Value and Text, so a group that is already
						// selected is not added twice.
						foreach(ListItem itemSelected in listBoxSelectedGroups.Items)
						{
							if(listItem.Equals(itemSelected))
							{
								add = false;
								break;
							}
						}
						if(add)
						{
							// The same item object is added, so it also stays listed as available;
							// clearing Selected first keeps it from showing as highlighted in
							// either list.
							listItem.Selected = false;
							listBoxSelectedGroups.Items.Add(listItem);
						}
					}
				}
			}
		}

		private void RemoveGroupFromList()
		{
			if(listBoxSelectedGroups.Items.Count != 0)
			{
				// Selected items are gathered first and removed afterwards, because removing from
				// Items inside the foreach would break the enumeration.
				ArrayList arrayList = new ArrayList();
				foreach(ListItem listItem in listBoxSelectedGroups.Items)
				{
					if(listItem.Selected)
					{
						arrayList.Add(listItem);
					}
				}
				if(arrayList.Count != 0)
				{
					for(int intIndex = 0; intIndex != arrayList.Count; intIndex++)
					{
						listBoxSelectedGroups.Items.Remove((ListItem)arrayList[intIndex]);
					}
				}
			}
		}

		private void SaveViewStateTask(String task)
		{
			this.ViewState["task"] = task;
		}

		private String GetViewStateTask()
		{
			return (String)this.ViewState["task"];
		}

		private void SaveViewStateGroupId(int groupId)
		{
			this.ViewState["groupId"] = groupId;
		}
	
		private int GetViewStateGroupId()
		{
			// Unboxes the int that SaveViewStateGroupId stored on the first request.
			return (int)this.ViewState["groupId"];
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
			this.buttonAddGroupToList.Click += new EventHandler(buttonAddGroupToList_Click);
			this.linkButtonRemoveGroupFromList.Click += new EventHandler(linkButtonRemoveGroupFromList_Click);
		}

		private void buttonAddGroupToList_Click(object sender, EventArgs e)
		{
			this.AddGroupToList();
		}

		private void linkButtonRemoveGroupFromList_Click(object sender, EventArgs e)
		{
			this.RemoveGroupFromList();
		}
		#endregion

		public String GroupName
		{
			get
			{
				return this.textBoxGroupName.Text;
			}
		}

		public GroupCollection Groups
		{
			get
			{
				// Each selected item's value is a group ID, bound from ID in LoadSelectedGroups or
				// carried over from the available list, and every read fetches the groups again to
				// build a new collection.
				GroupCollection groupCollection = new GroupCollection();
				IGroup group;

				foreach(ListItem listItem in listBoxSelectedGroups.Items)
				{
					group = Settings.DefaultSecurity.GetGroup(Convert.ToInt32(listItem.Value));
					groupCollection.Add(group);
				}
				return groupCollection;
			}
		}
	}
}
