/*
 * Exercises the translation admin over HTTP as the administrator, whom the constructor signs into
 * m_admin. Keys are added per culture, found by search, edited and removed in the key editor
 * opened through ControlWrapper; an empty search is refused; a user with only SystemSettings.Read
 * is denied changes. Add, OpenEditor and RemoveTarget read links and postback targets out of the
 * rendered HTML, as a browser would follow them. SetSiteLicence is called inside the site through
 * Licence.ashx so the licence page shows a known licence; a call without a holder restores the
 * harness licence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using GarlaZa.Core;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Tests.Security;
using GarlaZa.Tests.Web;
using Xunit;

namespace GarlaZa.Tests.WebGlobalization
{
    /// <summary>The translation pages (find, add, the key editor in ControlWrapper) and the licence page.</summary>
    [Collection("Site")]
    public class GlobalizationPagesTests
    {
        private const string Globalization = "Torletia/Admin/Globalization/EditGlobalization.aspx";
        private readonly SiteFixture m_site;
        private readonly Browser m_admin;

        public GlobalizationPagesTests(SiteFixture site)
        {
            TestEnvironment.Init();
            m_site = site;
            m_admin = site.Site.Browser();
            site.LogIn(m_admin);
        }

        private static WebPage Add(WebPage page, string key, string text, string culture)
        {
            // The add form is posted from the given page, so calls chain on each returned page.
            return page.Set("textBoxNewKey", key).Set("textBoxText", text).Set("dropDownListCulture", culture).Submit("buttonAddTranslation");
        }

        /// <summary>The key editor, through the link the find list gives the key.</summary>
        private WebPage OpenEditor(WebPage list, string key, Browser browser = null)
        {
            // The href is matched with the key URL-encoded, as the list writes it; a key of
            // letters, digits and dots such as "Test.WebGlobalization.<guid>.a" encodes unchanged.
            Match link = Regex.Match(list.Html, "href=\"([^\"]*ControlWrapper.aspx[^\"]*key=" + Regex.Escape(HttpUtility.UrlEncode(key)) + ")\"");
            // If the link is missing, the failure message is the list's HTML.
            Assert.True(link.Success, list.Html);
            // HtmlDecode turns &amp; in the href back into & before the link is resolved against
            // the list's URL, so relative links work.
            return (browser ?? m_admin).Get(new Uri(list.Url, HttpUtility.HtmlDecode(link.Groups[1].Value)).ToString());
        }

        /// <summary>The __doPostBack target of the list's remove link of key.</summary>
        private static string RemoveTarget(WebPage list, string key)
        {
            // The regex finds the cell that ends with key, then the nearest __doPostBack after it,
            // whose quote may be written as ' or &#39;, and captures up to the next quote or
            // ampersand. With no match, Groups[1].Value is the empty string.
            return Regex.Match(list.Html, Regex.Escape(key) + "</td>.*?__doPostBack\\((?:'|&#39;)([^'&]+)", RegexOptions.Singleline).Groups[1].Value;
        }

        [Fact]
        public void KeysAreAddedFoundEditedAndRemoved()
        {
            // The GUID makes the keys unique, so the search returns only this test's keys.
            string prefix = "Test.WebGlobalization." + Guid.NewGuid().ToString("N");
            string a = prefix + ".a", b = prefix + ".b";
            WebPage page = m_admin.Get(Globalization);
            // Three adds are made: key a in en and sv, and key b in en.
            page = Add(Add(Add(page, a, "Hello", "en"), a, "Hej", "sv"), b, "Bye", "en");
            WebPage list = page.Set("textBoxSearch", prefix).Submit("buttonSearch");
            // The list HTML-encodes the keys, so the expected text is encoded too.
            Assert.Contains(HttpUtility.HtmlEncode(b), list.Html);

            WebPage editor = OpenEditor(list, a);
            // The editor names its text boxes textbox_{key}_{culture}.
            Assert.Equal("Hello", editor.Value("textbox_" + a + "_en"));
            Assert.Equal("Hej", editor.Value("textbox_" + a + "_sv"));
            Match image = Regex.Match(editor.Html, "<img src=\"([^\"]*remove\\.png)\"");
            // The remove icon's src, resolved against the editor's URL, must return 200.
            Assert.True(image.Success && m_admin.Get(new Uri(editor.Url, image.Groups[1].Value).ToString()).Status == 200, image.Value);
            // A removal keeps the unsaved text of another row.
            editor = editor.Set("textbox_" + a + "_en", "Hello again").PostBack("removebutton_" + a + "_sv");
            // The removal postback drops the sv row but keeps the unsaved en text in the page.
            Assert.DoesNotContain("textbox_" + a + "_sv", editor.Html);
            Assert.Equal("Hello again", editor.Value("textbox_" + a + "_en"));
            // Choosing a culture posts back and adds a de text box, which is then filled before
            // saving.
            editor = editor.Set("dropDownListNewCulture", "de").PostBack("dropDownListNewCulture");
            // A successful save answers with a script that closes the window.
            Assert.Contains("window.close()", editor.Set("textbox_" + a + "_de", "Hallo").Submit("buttonSave").Html);
            // Reopening the editor from the old list shows what was stored: en changed, de added,
            // sv gone.
            editor = OpenEditor(list, a);
            Assert.Equal("Hello again", editor.Value("textbox_" + a + "_en"));
            Assert.Equal("Hallo", editor.Value("textbox_" + a + "_de"));
            Assert.DoesNotContain("textbox_" + a + "_sv", editor.Html);

            // The list's remove link of b, then the editor's Remove of a.
            list = list.PostBack(RemoveTarget(list, b));
            Assert.DoesNotContain(HttpUtility.HtmlEncode(b), list.Html);
            // The editor's Remove also ends with the closing script.
            Assert.Contains("window.close()", OpenEditor(list, a).Submit("buttonRemove").Html);
            // The editor's closing script posts the list back as it is, which searches again.
            Assert.DoesNotContain("id=\"findTranslation_panelResult\"", m_admin.Post(list.Url.ToString(), list.Fields).Html);
            // FindTranslation checks the store itself, so both removals are confirmed beyond the
            // page.
            Assert.Empty(GarlaZa.Core.Globalization.GlobalizationHandler.FindTranslation(prefix));
        }

        [Fact]
        public void SystemSettingsReadAloneNeitherRemovesNorChangesAKey()
        {
            TestEnvironment.StartBehindLicence();
            string key = "Test.WebGlobalization." + Guid.NewGuid().ToString("N");
            // The administrator adds the key and searches, so list is an admin page whose editor
            // link the reader's browser follows later.
            WebPage list = Add(m_admin.Get(Globalization), key, "Hello", "en").Set("textBoxSearch", key).Submit("buttonSearch");
            IUser reader = SecurityTest.NewUser(SecurityTest.Unique("reader"), "pw");
            // The reader gets the GarlaZa right and SystemSettings.Read, and no other right.
            reader.AdministrativeAccessRights.GarlaZa = reader.AdministrativeAccessRights.SystemSettings.Read = true;
            reader = Settings.DefaultSecurity.AddUser(reader);
            try
            {
                Browser browser = m_site.Site.Browser();
                m_site.LogIn(browser, reader.UserName, "pw");
                WebPage own = browser.Get(Globalization).Set("textBoxSearch", key).Submit("buttonSearch");
                // The reader's own list still gives a remove postback target, but posting it leads
                // to AccessDenied.aspx.
                Assert.EndsWith("/AccessDenied.aspx", own.PostBack(RemoveTarget(own, key)).Url.AbsolutePath);
                WebPage editor = OpenEditor(list, key, browser);
                // Remove and Save in the editor are both denied for the reader.
                Assert.EndsWith("/AccessDenied.aspx", editor.Submit("buttonRemove").Url.AbsolutePath);
                Assert.EndsWith("/AccessDenied.aspx", editor.Set("textbox_" + key + "_en", "Changed").Submit("buttonSave").Url.AbsolutePath);
                // The administrator's editor still shows the original text, so the denied save
                // changed nothing.
                Assert.Equal("Hello", OpenEditor(list, key).Value("textbox_" + key + "_en"));
            }
            finally
            {
                Settings.DefaultSecurity.RemoveUser(reader, true);
            }
        }

        [Fact]
        public void EmptySearchIsRefusedByItsValidator()
        {
            WebPage page = m_admin.Get(Globalization);
            // The validator's span is absent before any submit.
            Assert.DoesNotContain("id=\"findTranslation_validatorSearch\"", page.Html);
            page = page.Submit("buttonSearch");
            // Submitting an empty search renders the validator with "*" and no result panel.
            Assert.Matches("<span id=\"findTranslation_validatorSearch\"[^>]*>\\*</span>", page.Html);
            Assert.DoesNotContain("id=\"findTranslation_panelResult\"", page.Html);
        }

        /// <summary>Run in the site (Licence.ashx): the licence the page test shows, or the harness's again.</summary>
        public static void SetSiteLicence(string holder)
        {
            // A null holder, which Licence.ashx passes when the query has no holder, restores the
            // harness licence through SetLicence(0, 0).
            if (holder == null)
            {
                TestEnvironment.SetLicence(0, 0);
                return;
            }
            // LicensedAssembly and ProductLicense are built through their non-public instance
            // constructors by reflection.
            BindingFlags internals = BindingFlags.Instance | BindingFlags.NonPublic;
            Hashtable assemblies = new Hashtable();
            // GarlaZa.Core gets DateTime.MinValue and GarlaZa.Core.Web gets today plus three days;
            // the licence page then lists Core without a date and Core.Web with that date.
            foreach (KeyValuePair<string, DateTime> assembly in new Dictionary<string, DateTime> { { "GarlaZa.Core", DateTime.MinValue }, { "GarlaZa.Core.Web", DateTime.Today.AddDays(3) } })
                assemblies[assembly.Key] = Activator.CreateInstance(typeof(LicensedAssembly), internals, null, new object[] { assembly.Key, assembly.Value }, null);
            ProductLicense product = (ProductLicense)Activator.CreateInstance(typeof(ProductLicense), internals, null, new object[] { "Test product", DateTime.MinValue, assemblies }, null);
            // Sites up to 1000, users up to 1, a time limit three days ahead and two IPs, all
            // required by ALL; these are the values LicencePageShowsTheLicence expects on the
            // page.
            TestEnvironment.SetLicence(holder, new List<ProductLicense> { product }, new RestrictionGroup(new Restriction[] {
                new SitesRestriction(delegate { return 0; }, 1000), new UsersRestriction(delegate { return 0; }, 1),
                new TimeRestriction(DateTime.Today.AddDays(3)), new IpRestriction("192.0.2.7"), new IpRestriction("192.0.2.8") }, RestrictionCondition.ALL));
        }

        [Fact]
        public void LicencePageShowsTheLicence()
        {
            // The handler calls SetSiteLicence by the class's full name, so the licence is set
            // inside the site, where the licence page reads it.
            m_site.Site.WriteFile("Licence.ashx", "<%@ WebHandler Language=\"C#\" Class=\"Licence\" %>\n"
                + "public class Licence : System.Web.IHttpHandler {\n"
                + "  public bool IsReusable { get { return true; } }\n"
                + "  public void ProcessRequest(System.Web.HttpContext context) { " + typeof(GlobalizationPagesTests).FullName + ".SetSiteLicence(context.Request.QueryString[\"holder\"]); }\n"
                + "}\n");
            string holder = "Holder " + Guid.NewGuid().ToString("N");
            // A 200 confirms the licence was set before the page is read.
            Assert.Equal(200, m_admin.Get("Licence.ashx?holder=" + holder).Status);
            try
            {
                string html = m_admin.Get("Torletia/Admin/Licensing/ActiveLicense.aspx").Html;
                CultureInfo admin = new CultureInfo("en-US");
                Assert.Contains("<span id=\"labelIssuedTo\">" + holder + "</span>", html);
                // Dates are formatted as en-US short dates, the format the admin pages use, and
                // the issue date shown is today.
                Assert.Contains("<span id=\"labelIssued\">" + DateTime.Today.ToString("d", admin) + "</span>", html);
                // The expiry three days ahead and the one-user limit carry licenseWarning; the
                // 1000-site limit does not.
                Assert.Matches("<td id=\"tdExpires\" class=\"td licenseWarning\">\\s*<span id=\"labelExpires\">" + Regex.Escape(DateTime.Today.AddDays(3).ToString("d", admin)), html);
                Assert.Matches("<td id=\"tdMaxSites\" class=\"td\">\\s*<span id=\"labelMaxNumSites\">1000</span>", html);
                Assert.Matches("<td id=\"tdMaxUsers\" class=\"td licenseWarning\">\\s*<span id=\"labelMaxNumUsers\">1</span>", html);
                Assert.Contains("<span id=\"labelIPs\">192.0.2.7, 192.0.2.8</span>", html);
                Assert.Matches("class=\"table licenseWarning\"[^>]*>[\\s\\S]*src=\"../images/pixel.gif\"[\\s\\S]*>Test product</span>", html);
                Assert.Contains("<option value=\"GarlaZa.Core\">GarlaZa.Core</option>", html);
                Assert.Contains("<option value=\"GarlaZa.Core.Web\">GarlaZa.Core.Web (" + DateTime.Today.AddDays(3).ToString("d", admin) + ")</option>", html);
            }
            finally
            {
                // A request without holder restores the harness licence even after a failed
                // assertion.
                m_admin.Get("Licence.ashx");
            }
        }
    }
}
