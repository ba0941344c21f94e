/*
 * Starts a SiteHost of its own in each test instead of using the shared "Site" fixture, because
 * each test needs a different start. One start has no licence files and expects the licence
 * exception as a 500 page; the other goes through the HttpModule and expects the administrator's
 * login to reach the shell. Each host lives only inside its using block.
 */
using Xunit;

namespace GarlaZa.Tests.Web
{
    /// <summary>Starts of their own: without the licence, and through the HttpModule.</summary>
    public class StartTests
    {
        [Fact]
        public void StartWithoutLicenceFilesEndsInTheLicenceError()
        {
            // Judging by the assertions, SiteHost(false) is a start without the licence files.
            using (SiteHost site = new SiteHost(false).Start())
            {
                WebPage page = site.Browser().Get("Torletia/Admin/Login.aspx");
                // The licence failure surfaces as a 500 error page whose HTML names the exception
                // type and its message.
                Assert.Equal(500, page.Status);
                Assert.Contains("GarlaZa.Core.Licensing.LicenseException", page.Html);
                Assert.Contains("No trusted assemblies license file could be found.", page.Html);
            }
        }

        [Fact]
        public void SiteStartedThroughTheHttpModuleServesTheShell()
        {
            using (SiteHost site = new SiteHost())
            {
                // UseHttpModule is called before Start, the order this test needs.
                site.UseHttpModule();
                site.Start();
                // This is the same login form sequence as AdministratorLogsInToTheShell, run
                // against this host.
                WebPage shell = site.Browser().Get("Torletia/Admin/Login.aspx").Set("textBoxUserName", SiteFixture.AdminName)
                    .Set("textBoxPassword", SiteFixture.AdminPassword).Submit("buttonLogin");
                Assert.Equal("/Torletia/Admin/Default.aspx", shell.Url.AbsolutePath);
                Assert.Equal("buttonLogout", shell.NameOf("buttonLogout"));
            }
        }
    }
}
