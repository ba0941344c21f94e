/*
 * Checks that a request's Host header, port included, picks a registered site, and that a page
 * outside the admin then runs in that site's culture. The constructor writes Culture.ashx, a
 * handler that echoes the current UI culture name, into the shared site. The test registers a site
 * under a unique alias, sends a request with that Host, and reads the culture the handler wrote.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using GarlaZa.Core;
using GarlaZa.Core.Modules;
using Xunit;

namespace GarlaZa.Tests.Web
{
    [Collection("Site")]
    public class SiteResolutionTests
    {
        private readonly SiteFixture m_fixture;

        public SiteResolutionTests(SiteFixture fixture)
        {
            TestEnvironment.StartBehindLicence();
            m_fixture = fixture;
            // The handler is rewritten on every construction, and it only writes
            // Thread.CurrentThread.CurrentUICulture.Name.
            m_fixture.Site.WriteFile("Culture.ashx", "<%@ WebHandler Language=\"C#\" Class=\"Culture\" %>\n"
                + "public class Culture : System.Web.IHttpHandler {\n"
                + "  public bool IsReusable { get { return true; } }\n"
                + "  public void ProcessRequest(System.Web.HttpContext context) { context.Response.Write(System.Threading.Thread.CurrentThread.CurrentUICulture.Name); }\n"
                + "}\n");
        }

        [Fact]
        public void HostWithPortResolvesTheSiteWhoseCultureAPageOutsideTheAdminGets()
        {
            // A random host keeps the alias from matching any other site, and ":8080" is part of
            // the alias, so the host and port must match together.
            string host = "shop-" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".test:8080";
            Site site = SiteHandler.AddSite(new Site("Shop", new CultureInfo("sv-SE"), new SiteAliasCollection { new SiteAlias(host) }));
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_fixture.Site.BaseUrl + "Culture.ashx");
                // The request goes to the fixture's real base URL with only the Host header
                // changed, so the header alone decides which site resolves.
                request.Host = host;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    Assert.Equal("sv-SE", reader.ReadToEnd());
            }
            finally
            {
                // Removing the site in finally keeps the alias from staying registered after a
                // failure.
                SiteHandler.RemoveSite(site);
            }
        }
    }
}
