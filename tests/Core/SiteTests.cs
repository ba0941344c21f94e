/*
 * Exercises SiteHandler against live storage: adding, reading, listing, updating and removing
 * sites, and resolving a host to its site, plus ObjectComparer's sort on several fields. Each test
 * builds its site through AddSite, with a name and aliases that carry the instance's GUID suffix
 * so runs never collide. It then removes the site in a finally block, so a failed assertion leaves
 * no site behind. ResolveSite matches the whole alias string, port included.
 */
using System;
using System.Globalization;
using System.Linq;
using GarlaZa.Core;
using GarlaZa.Core.Modules;
using Xunit;

namespace GarlaZa.Tests.Core
{
    public class SiteTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own suffix.
        /// </summary>
        private readonly string m_id = Guid.NewGuid().ToString("N");

        public SiteTests()
        {
            TestEnvironment.StartBehindLicence();
        }

        /// <summary>
        /// Builds one SiteAlias for each given host string, always with the sv-SE culture, and
        /// returns the Site that AddSite hands back, whose ID the tests use from then on.
        /// </summary>
        private static Site AddSite(string name, params string[] aliases)
        {
            SiteAliasCollection collection = new SiteAliasCollection();
            foreach (string alias in aliases)
                collection.Add(new SiteAlias(alias));
            return SiteHandler.AddSite(new Site(name, new CultureInfo("sv-SE"), collection));
        }

        private static bool IsListed(Site site)
        {
            // GetSiteList is a non-generic collection, hence the Cast; entries are matched by ID
            // rather than by reference.
            return SiteHandler.GetSiteList().Cast<Site>().Any(s => s.ID == site.ID);
        }

        [Fact]
        public void AddedSiteIsReadListedAndResolvedByHostWithPort()
        {
            Site site = AddSite("Add " + m_id, "add-" + m_id + ":8080");
            try
            {
                Site read = SiteHandler.GetSite(site.ID);
                Assert.Equal(new[] { "Add " + m_id, "sv-SE", "add-" + m_id + ":8080" }, new[] { read.Name, read.Culture.Name, read.Alias[0].DomainAddress });
                Assert.True(IsListed(site));
                Assert.Equal(site.ID, SiteHandler.ResolveSite("add-" + m_id + ":8080").ID);
                // Without ":8080" the host matches no alias and null comes back, so resolution
                // needs the exact alias.
                Assert.Null(SiteHandler.ResolveSite("add-" + m_id));
            }
            finally
            {
                SiteHandler.RemoveSite(site);
            }
        }

        [Fact]
        public void UpdateReplacesNameCultureAndAliases()
        {
            Site site = AddSite("Old " + m_id, "old-" + m_id, "kept-" + m_id);
            try
            {
                // Resolving the old alias before the update makes the later null prove that
                // UpdateSite dropped it.
                Assert.NotNull(SiteHandler.ResolveSite("old-" + m_id));
                site.Name = "New " + m_id;
                site.Culture = new CultureInfo("en-GB");
                // The alias list is replaced as a whole: "kept" stays, "old" goes and "new" is
                // added, and they read back in this order.
                site.Alias = new SiteAliasCollection { new SiteAlias("kept-" + m_id), new SiteAlias("new-" + m_id) };
                SiteHandler.UpdateSite(site);
                Site read = SiteHandler.GetSite(site.ID);
                Assert.Equal(new[] { "New " + m_id, "en-GB", "kept-" + m_id, "new-" + m_id },
                    new[] { read.Name, read.Culture.Name, read.Alias[0].DomainAddress, read.Alias[1].DomainAddress });
                Assert.Null(SiteHandler.ResolveSite("old-" + m_id));
                Assert.Equal(site.ID, SiteHandler.ResolveSite("new-" + m_id).ID);
            }
            finally
            {
                SiteHandler.RemoveSite(site);
            }
        }

        [Fact]
        public void RemovedSiteIsGoneFromGetListAndAliases()
        {
            Site site = AddSite("Remove " + m_id, "remove-" + m_id);
            Assert.Equal(site.ID, SiteHandler.ResolveSite("remove-" + m_id).ID);
            Assert.True(IsListed(site));
            SiteHandler.RemoveSite(site);
            // There is no finally here because removal is what is under test; afterwards GetSite
            // returns null rather than throwing.
            Assert.Null(SiteHandler.GetSite(site.ID));
            Assert.False(IsListed(site));
            Assert.Null(SiteHandler.ResolveSite("remove-" + m_id));
        }

        [Fact]
        public void MixedCaseHostFirstNotFoundIsFoundOnceItsAliasIsAdded()
        {
            string host = "Mixed-" + m_id + ":8080";
            // Asking for the mixed-case host before the site exists, and again after its alias is
            // added, shows that an earlier miss does not stick.
            Assert.Null(SiteHandler.ResolveSite(host));
            Site site = AddSite("Mixed " + m_id, host);
            try
            {
                Assert.Equal(site.ID, SiteHandler.ResolveSite(host).ID);
            }
            finally
            {
                SiteHandler.RemoveSite(site);
            }
        }

        [Fact]
        public void SortOnSeveralFieldsGoesOnToTheNextFieldWhenBothAreNull()
        {
            // Both names are null, so the comparer must go on to Culture.Name, where "en-GB" sorts
            // before "sv-SE".
            Site swedish = new Site(null, new CultureInfo("sv-SE"), null), british = new Site(null, new CultureInfo("en-GB"), null);
            Site[] sites = { swedish, british };
            Array.Sort(sites, new ObjectComparer("Name", "Culture.Name"));
            Assert.Equal(new[] { british, swedish }, sites);
        }
    }
}
