/*
 * Signs a user in with forms authentication. Valid credentials alone are not enough: the user must
 * also hold the GarlaZa administrative right. Both kinds of failure show the same error message.
 * On success an authentication ticket cookie is issued and the browser is sent on from the login
 * page.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;

using GarlaZa.Core;
using GarlaZa.Core.Web;
using GarlaZa.Core.Globalization;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web
{
	public class Login : Page
	{
		protected System.Web.UI.WebControls.Panel panelError;
		protected System.Web.UI.WebControls.Label labelErrorMessage;
		protected System.Web.UI.WebControls.TextBox textBoxUserName;
		protected System.Web.UI.WebControls.TextBox textBoxPassword;
		protected System.Web.UI.WebControls.CheckBox checkBoxPersistentCookie;
		protected System.Web.UI.WebControls.Button buttonLogin;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
            if (!IsPostBack)
            {
                // Control texts are kept in view state, so they are set only on the first request.
                InitGlobalization();
            }
		}

		#region Event handlers
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
		#endregion
	
        #region Methods
        private void InitGlobalization()
        {
            checkBoxPersistentCookie.Text =
                GlobalizationHandler.GetTranslation("GarlaZa.Login.labelPersistentCookie");
            buttonLogin.Text =
                GlobalizationHandler.GetTranslation("GarlaZa.Login.buttonLogin");
        }

        protected void ButtonLogin_Click(object sender, System.EventArgs e)
        {
            // Check authentication:
            IUser user = null;
            bool authenticates = Settings.DefaultSecurity.AuthenticateUser(textBoxUserName.Text, textBoxPassword.Text, out user);
            if (authenticates)
            {
                // A user with a correct password but without the GarlaZa right is treated the same
                // as a failed login.
                authenticates = user.TotalAdministrativeAccessRights.GarlaZa;
            }
            if (authenticates)
            {
                FormsAuthenticationTicket ticket = new FormsAuthenticationTicket
                    (user.UserName, checkBoxPersistentCookie.Checked, (int)FormsAuthentication.Timeout.TotalMinutes);
                string cookieAuth = FormsAuthentication.Encrypt(ticket);
                HttpCookie cookieAuthentication = new HttpCookie(FormsAuthentication.FormsCookieName, cookieAuth);
                // Path "/" makes the cookie sent for every path on the site.
                cookieAuthentication.Path = "/";
                Response.Cookies.Add(cookieAuthentication);
                // Redirects to the requested return URL, or to the default page when there is
                // none.
                FormsAuthentication.RedirectFromLoginPage(user.UserName, checkBoxPersistentCookie.Checked);
            }
            else
            {
                panelError.Visible = true;
                labelErrorMessage.Text = GlobalizationHandler.GetTranslation("GarlaZa.Login.labelErrorMessage");
            }
        }
        #endregion
	}
}
