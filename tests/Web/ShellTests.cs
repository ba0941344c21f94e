/*
 * Drives the admin shell over HTTP against the site that SiteFixture runs: the redirect to login,
 * refused logins, the menu's links, sign-out, the access-denied page for a user lacking the
 * GarlaZa right, and ControlWrapper rendering a given control. Each test takes a new Browser from
 * the fixture's site, and a new browser starts unauthenticated, as the first test's redirect
 * shows. Tests that add a user remove it in finally so the shared database is left as it was.
 */
using GarlaZa.Core;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Tests.Security;
using Xunit;

namespace GarlaZa.Tests.Web
{
    /// <summary>
    /// The "Site" collection shares one SiteFixture among these classes, and xUnit runs the classes
    /// of one collection one after another rather than in parallel.
    /// </summary>
    [Collection("Site")]
    public class ShellTests
    {
        private readonly SiteFixture m_fixture;

        public ShellTests(SiteFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void AdministratorLogsInToTheShell()
        {
            // An unauthenticated request for the shell must end on Login.aspx, and the final Url
            // shows where the redirect led.
            WebPage login = m_fixture.Site.Browser().Get("Torletia/Admin/Default.aspx");
            Assert.Equal("/Torletia/Admin/Login.aspx", login.Url.AbsolutePath);
            // The form is posted from the login page that the redirect gave, so a successful login
            // returns to the originally requested Default.aspx.
            WebPage shell = login.Set("textBoxUserName", SiteFixture.AdminName).Set("textBoxPassword", SiteFixture.AdminPassword).Submit("buttonLogin");
            Assert.Equal("/Torletia/Admin/Default.aspx", shell.Url.AbsolutePath);
            // The shell is two frames: the menu's links target "main", as
            // MenuLinksTheSettingsPages checks.
            Assert.Contains("<iframe name=\"menu\" src=\"Menu.aspx\">", shell.Html);
            Assert.Contains("<iframe name=\"main\" src=\"Blank.aspx\">", shell.Html);
            // Finding the logout button under that name shows it is on the shell and can be
            // submitted, as SignOutReturnsToTheLoginPage does.
            Assert.Equal("buttonLogout", shell.NameOf("buttonLogout"));
        }

        /// <summary>
        /// There are two refused cases: the right name with a wrong password, and an empty name
        /// with the right password.
        /// </summary>
        [Theory]
        [InlineData(SiteFixture.AdminName, "wrong")]
        [InlineData("", SiteFixture.AdminPassword)]
        public void FailedLoginShowsTheErrorPanel(string userName, string password)
        {
            WebPage page = m_fixture.LogIn(m_fixture.Site.Browser(), userName, password);
            Assert.Equal("/Torletia/Admin/Login.aspx", page.Url.AbsolutePath);
            Assert.Contains("id=\"panelError\"", page.Html);
        }

        [Fact]
        public void MenuLinksTheSettingsPages()
        {
            Browser browser = m_fixture.Site.Browser();
            m_fixture.LogIn(browser);
            WebPage menu = browser.Get("Torletia/Admin/Menu.aspx");
            // The links are matched as they appear in the markup, so the query separator is
            // written as &amp; here.
            foreach (string link in new[] { "Security/EditUser.aspx?task=new", "Security/EditGroup.aspx?task=new", "Security/SearchGroupsAndUsers.aspx",
                "Security/AdministrativeAccessRights.aspx?accessRightSectionId=1&amp;securityHandler=GarlaZa", "Sites/EditSite.aspx?task=new",
                "Globalization/EditGlobalization.aspx", "Licensing/ActiveLicense.aspx" })
                Assert.Contains("href=\"/Torletia/Admin/" + link + "\" target=\"main\"", menu.Html);
        }

        [Fact]
        public void SignOutReturnsToTheLoginPage()
        {
            Browser browser = m_fixture.Site.Browser();
            // Logout lands on the login page, and a later request to Menu.aspx is sent back to it
            // too, so the session itself has ended.
            WebPage login = m_fixture.LogIn(browser).Submit("buttonLogout");
            Assert.Equal("/Torletia/Admin/Login.aspx", login.Url.AbsolutePath);
            Assert.Equal("/Torletia/Admin/Login.aspx", browser.Get("Torletia/Admin/Menu.aspx").Url.AbsolutePath);
        }

        [Fact]
        public void UserWithoutTheGarlaZaRightIsSentToAccessDenied()
        {
            TestEnvironment.StartBehindLicence();
            IUser user = SecurityTest.AddUser(SecurityTest.Unique("web"), "pw");
            try
            {
                Browser browser = m_fixture.Site.Browser();
                // The login form refuses this user with panelError, so SignIn sets up the session
                // another way; once signed in, the user gets AccessDenied.aspx rather than
                // Login.aspx.
                Assert.Contains("id=\"panelError\"", m_fixture.LogIn(browser, user.UserName, "pw").Html);
                m_fixture.SignIn(browser, user.UserName);
                Assert.Equal("/Torletia/Admin/AccessDenied.aspx", browser.Get("Torletia/Admin/Default.aspx").Url.AbsolutePath);
            }
            finally
            {
                // This runs in finally so the user is removed even when an assertion fails.
                Settings.DefaultSecurity.RemoveUser(user, true);
            }
        }

        [Fact]
        public void ControlWrapperShowsTheControlItIsGiven()
        {
            // The control written into the site evaluates 6 * 7, so "Hello 42" in the output shows
            // ControlWrapper ran the control and did not echo its source.
            m_fixture.Site.WriteFile("Torletia/Admin/Test/Hello.ascx", "<%@ Control Language=\"C#\" %><p>Hello <%= 6 * 7 %></p>");
            Browser browser = m_fixture.Site.Browser();
            m_fixture.LogIn(browser);
            Assert.Contains("<p>Hello 42</p>", browser.Get("Torletia/Admin/ControlWrapper.aspx?control=Test/Hello.ascx").Html);
        }
    }
}
