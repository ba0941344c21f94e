/*
 * Lets an administrator store a new translation made of a key, its text and a culture picked from
 * every culture the framework knows. On the first load, the labels are filled from translations
 * and the culture list is bound and preselected. On postbacks, only the button handler does work.
 * Both required-field validators are switched off on every load and switched on only inside the
 * click handler, so other postbacks on the hosting page are never blocked by these empty boxes.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using GarlaZa.Core;
using GarlaZa.Core.Globalization;

namespace GarlaZa.Core.Web
{
	public class AddTranslationControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Panel panelAdd;
		protected System.Web.UI.WebControls.Panel panelValidationSummary;
		protected System.Web.UI.WebControls.Label labelAdd;
		protected System.Web.UI.WebControls.TextBox textBoxNewKey;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorAddRequired;
		protected System.Web.UI.WebControls.Label labelText;
		protected System.Web.UI.WebControls.TextBox textBoxText;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorAddTextRequired;
		protected System.Web.UI.WebControls.Label labelCulture;
		protected System.Web.UI.WebControls.DropDownList dropDownListCulture;
		protected System.Web.UI.WebControls.Button buttonAddTranslation;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Disabled on every request before anything else runs, so validation started by other
			// controls on the page cannot fail on these fields; the click handler turns them back
			// on when it needs them.
			validatorAddRequired.Enabled = false;
			validatorAddTextRequired.Enabled = false;
			// Labels and the culture list keep their contents in view state across postbacks, so
			// they are filled only on the first request.
			if (!IsPostBack)
			{
				InitGlobalization();
				BindCulture();
			}
		}

		private void InitGlobalization() 
		{
			labelAdd.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.labelAdd") + ":";
			labelText.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.labelAddText") + ":";
			labelCulture.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.labelCulture") + ":";
			buttonAddTranslation.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.buttonAddTranslation");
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
			this.buttonAddTranslation.Click += new System.EventHandler(this.buttonAddTranslation_Click);
		}
		#endregion

		// Binds the cultures to a dropDown
		private void BindCulture() 
		{
			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
			// Sorted by English name through ObjectComparer so the list reads alphabetically; the
			// item value is the culture Name, which the click handler turns back into a
			// CultureInfo.
			Array.Sort(cultures, new ObjectComparer(new string[] { "EnglishName" }));

			dropDownListCulture.DataTextField = "EnglishName";
			dropDownListCulture.DataValueField = "Name";
			dropDownListCulture.DataSource = cultures;
			dropDownListCulture.DataBind();
			dropDownListCulture.SelectedValue = CultureInfo.CurrentCulture.Name;
		}

		private void buttonAddTranslation_Click(object sender, System.EventArgs e)
		{
			validatorAddRequired.Enabled = true;
			validatorAddTextRequired.Enabled = true;
			// Validate must run after the validators are enabled, because IsValid reflects only
			// the validators that were active when Validate ran.
			this.Page.Validate();
			if (this.Page.IsValid) 
			{
				string newKey = textBoxNewKey.Text;
				string text = textBoxText.Text;
				CultureInfo culture = new CultureInfo(dropDownListCulture.SelectedValue);
				// The boxes are cleared only after SetTranslation returns, so if it throws the
				// entered key and text stay on the page.
				GlobalizationHandler.SetTranslation(newKey, text, culture);
				textBoxText.Text = "";
				textBoxNewKey.Text = "";
				// Switched off again now that the boxes are empty, so the rendered page carries no
				// active check for them.
				validatorAddRequired.Enabled = false;
				validatorAddTextRequired.Enabled = false;
			}
		}
	}
}
