/*
 * User control that searches the translation table, lists the matching keys and lets the user
 * remove a key. The search term is stored in ViewState, not read from the text box, so Page_Load
 * can rerun the last search on every postback and the repeater stays bound after removals and
 * other events. The validator is disabled except during an explicit search, so other postbacks
 * show no required-field error.
 */
namespace GarlaZa.Core.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using GarlaZa.Core.Globalization;

	public class FindTranslationControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Panel panelSearch;
		protected System.Web.UI.WebControls.Label labelSearch;
		protected System.Web.UI.WebControls.TextBox textBoxSearch;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorSearch;
		protected System.Web.UI.WebControls.Button buttonSearch;
		protected System.Web.UI.WebControls.Panel panelResult;
		protected System.Web.UI.WebControls.Repeater repeaterSearchResult;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Makes the page render its client postback script even if no other control asks for
			// it.
			Page.ClientScript.GetPostBackEventReference(this, null);
			Search(false);
			if (!IsPostBack)
				InitGlobalization();
		}

		private void InitGlobalization()
		{
			this.labelSearch.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.labelSearch") + ":";
			this.buttonSearch.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.buttonSearch");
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
		/// The validator is turned on only for Page.Validate, so an empty box fails validation. It
		/// is turned off again when the page is valid or when displayValidators is false, which
		/// hides its message. Results are rebound only for a stored term that is not empty.
		/// </summary>
		private void Search(bool displayValidators)
		{
			this.validatorSearch.Enabled = true;
			Page.Validate();
			if (Page.IsValid)
			{
				string search = (string)ViewState["search"];
				if (search != "" && search != null) 
				{
					string[] searchResult = GlobalizationHandler.FindTranslation(search); 
					this.repeaterSearchResult.DataSource = searchResult;
					this.repeaterSearchResult.DataBind();
					this.panelResult.Visible = searchResult.Length > 0;
				}
				this.validatorSearch.Enabled = false;
			}
			if (!displayValidators)
				this.validatorSearch.Enabled = false;
		}

		private void BeginSearch()
		{
			ViewState["search"] = this.textBoxSearch.Text;
			Search(true);
		}

		protected void buttonSearch_Click(object sender, System.EventArgs e)
		{
			BeginSearch();
		}

		protected void LinkButtonRemoveKey_Command(object sender, System.Web.UI.WebControls.CommandEventArgs args)
		{
			// Removing a key needs the change right, not just read. The search is then rerun so
			// the removed key disappears from the results.
			if (!Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.SystemSettings.Change)
				throw new GarlaZa.Security.AccessDeniedException();
			string key = (string)args.CommandArgument;
			GlobalizationHandler.RemoveKey(key);
			Search(false);
		}

	}
}
