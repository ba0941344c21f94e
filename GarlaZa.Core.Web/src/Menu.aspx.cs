using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web
{
	/// <summary>
	/// Summary description for Menu.
	/// </summary>
	public class Menu : Page
	{
		protected MenuControl menuControl;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Only users whose combined administrative rights include the GarlaZa flag may see
			// this page; everyone else gets an access-denied exception before the menu control
			// renders.
			IUser user = Settings.DefaultSecurity.CurrentUser;

			// The check runs on every request, postbacks included, so a user whose rights are
			// revoked loses access on the next request.
			if(user == null || !user.TotalAdministrativeAccessRights.GarlaZa)
			{
				throw new GarlaZa.Security.AccessDeniedException();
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
    }
}
