/*
 * Hosts a user control whose path comes from the "control" query-string value, placing it in a
 * placeholder on this page. It does so only for users whose total administrative rights include
 * the GarlaZa right; anyone else gets an AccessDeniedException before any control is loaded. The
 * menu builds links to this page for module nodes whose URL ends in ".ascx".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using GarlaZa.Core;

namespace GarlaZa.Core.Web
{
	public class ControlWrapper : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.PlaceHolder placeHolderControl;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			GarlaZa.Core.Modules.Security.IUser currentUser = Settings.DefaultSecurity.CurrentUser;
			if (!currentUser.TotalAdministrativeAccessRights.GarlaZa)
				throw new GarlaZa.Security.AccessDeniedException();
			else
				placeHolderControl.Controls.Add(LoadControl(Request.QueryString["control"]));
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
	}
}
