/*
 * Checks that seeded English texts reach the pages: the login button's caption before sign-in, and
 * a menu link's text after the administrator signs in. The menu text is matched together with the
 * end of its href and its target, so the text must belong to that particular Security link.
 */
using Xunit;

namespace GarlaZa.Tests.Web
{
    /// <summary>The texts of GarlaZa.Core/sql/050_translations.sql ("en") reach en-US pages, composed keys included.</summary>
    [Collection("Site")]
    public class TranslationTests
    {
        private readonly SiteFixture m_fixture;

        public TranslationTests(SiteFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void PagesShowTheSeededTexts()
        {
            Browser browser = m_fixture.Site.Browser();
            Assert.Contains("value=\"Log in\"", browser.Get("Torletia/Admin/Login.aspx").Html);
            m_fixture.LogIn(browser);
            Assert.Contains("accessRightSectionId=11&amp;securityHandler=GarlaZa\" target=\"main\">Security</a>", browser.Get("Torletia/Admin/Menu.aspx").Html);
        }
    }
}
