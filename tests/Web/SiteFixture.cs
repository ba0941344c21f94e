using System;
using Xunit;

namespace GarlaZa.Tests.Web
{
    /// <summary>
    /// One copy of site/ behind the licence, started once for every test class in the collection
    /// "Site" ([Collection("Site")], constructor parameter SiteFixture). Besides the site it serves
    /// SignIn.ashx?user=NAME, which gives the forms cookie of any user without Login.aspx's check.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>The seeded administrator (GarlaZa.Security/sql/030_administrator.sql).</summary>
        public const string AdminName = "admin";
        public const string AdminPassword = "admin-password";

        public SiteFixture()
        {
            Site = new SiteHost();
            Site.WriteFile("SignIn.ashx", "<%@ WebHandler Language=\"C#\" Class=\"SignIn\" %>\n"
                + "public class SignIn : System.Web.IHttpHandler {\n"
                + "  public bool IsReusable { get { return true; } }\n"
                + "  public void ProcessRequest(System.Web.HttpContext context) { System.Web.Security.FormsAuthentication.SetAuthCookie(context.Request.QueryString[\"user\"], false); }\n"
                + "}\n");
            Site.Start();
        }

        public SiteHost Site { get; private set; }

        /// <summary>Logs in through Login.aspx and returns the page it ends on.</summary>
        public WebPage LogIn(Browser browser, string userName = AdminName, string password = AdminPassword)
        {
            return browser.Get("Torletia/Admin/Login.aspx").Set("textBoxUserName", userName).Set("textBoxPassword", password).Submit("buttonLogin");
        }

        /// <summary>Gives the browser the forms cookie of the user (any user, any rights).</summary>
        public void SignIn(Browser browser, string userName)
        {
            browser.Get("SignIn.ashx?user=" + Uri.EscapeDataString(userName));
        }

        public void Dispose()
        {
            Site.Dispose();
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
