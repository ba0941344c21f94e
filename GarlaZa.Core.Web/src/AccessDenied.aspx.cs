using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using GarlaZa.Core;

namespace GarlaZa.Core.Web
{
	/// <summary>
	/// Summary description for AccessDenied.
	/// </summary>
	public class AccessDenied : Page
	{
		protected Label labelErrorMessage;
		protected Panel panelAccessDenied;

		/// <summary>
		/// Only fills the message text from the translation table; the page itself does no access
		/// check and can be shown to anyone.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			labelErrorMessage.Text = Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.AccessDenied.labelErrorMessage");
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Designer wiring runs before base.OnInit, matching the other pages of this suite.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}
