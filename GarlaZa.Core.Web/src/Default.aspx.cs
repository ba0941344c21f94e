/*
 * Frame page of the administration area. It refuses users without the GarlaZa administrative right
 * and sets the translated sign-out caption. On sign-out, it clears the forms-authentication cookie
 * and the session, then sends the browser to the login page with a return address back to this
 * page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using System.Xml.Serialization;

using GarlaZa.Core;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.ComponentArt.Web.UI;

namespace GarlaZa.Core.Web
{
	public class _Default : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Default;
		protected System.Web.UI.WebControls.Button buttonLogout;
		protected GarlaZa.Core.ComponentArt.Web.UI.Splitter frameSplitter;
		protected GarlaZa.Core.ComponentArt.Web.UI.SplitterPaneContent SSMenu;
		protected GarlaZa.Core.ComponentArt.Web.UI.SplitterPaneContent SSMain;
	  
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
			this.buttonLogout.Click += new System.EventHandler(this.ButtonLogout_Click);
		}
		#endregion
		
		#region Eventhandling
		protected void Page_Load(object sender, System.EventArgs e)
		{
			GarlaZa.Core.Modules.Security.IUser currentUser = Settings.DefaultSecurity.CurrentUser;
			if (!currentUser.TotalAdministrativeAccessRights.GarlaZa)
				throw new GarlaZa.Security.AccessDeniedException();
			else
				buttonLogout.Text = GarlaZa.Core.Globalization.GlobalizationHandler.GetTranslation("GarlaZa.MenuCategories.SignOut");
		}

		private void ButtonLogout_Click(object sender, System.EventArgs e)
		{
			// Blanking the value and giving the cookie an expiry far in the past makes the browser
			// discard the authentication cookie when this response arrives.
			Response.Cookies[System.Web.Security.FormsAuthentication.FormsCookieName].Value="";
			Response.Cookies[System.Web.Security.FormsAuthentication.FormsCookieName].Expires= System.DateTime.MinValue;
			Session.RemoveAll();
			Session.Clear();
			// Abandon ends the session itself after its items are removed, so the next request
			// starts with a new session.
			Session.Abandon();
			// ReturnUrl points at default.aspx under the configured admin folder, so after a fresh
			// login the user lands back on this page.
			Response.Redirect("Login.aspx?ReturnUrl=" + Settings.AdminFolder + "default.aspx");
		}

		#endregion
	}
}
