/*
 * Tests licence enforcement: startup with no licence files stops with a remembered exception, site
 * and user counts past the licence limits are refused, and a time restriction behaves differently
 * in ALL and ANY groups. Each test that changes the licence resets it with SetLicence(0, 0) in
 * finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using GarlaZa.Core;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Modules;
using Xunit;

namespace GarlaZa.Tests.Core
{
    public class LicensingTests
    {
        public LicensingTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void StartUpWithoutLicenceFilesStopsAtTheLicence()
        {
            // Gives LoadSettings a current request context. It is cleared in finally so later
            // tests on the thread do not inherit it.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                LicenseException e = Assert.Throws<LicenseException>(() => Settings.LoadSettings());
                Assert.Equal("No trusted assemblies license file could be found.", e.Message);
                // The same exception instance must be kept as the startup failure.
                Assert.Same(e, Settings.StartUpException);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SitesAndUsersPastTheLicenceLimitsAreRefused()
        {
            TestEnvironment.StartBehindLicence();
            Site site = SiteHandler.AddSite(new Site("Licence " + Guid.NewGuid(), new CultureInfo("en-GB"), new SiteAliasCollection()));
            int sites = SiteHandler.GetSiteList().Count;
            try
            {
                // Sets the site limit to exactly the current count and the user limit to 3, so the
                // current numbers pass and one more is refused.
                TestEnvironment.SetLicence(sites, 3);
                LicenseProvider.Validate(sites, 3);
                Assert.Throws<LicenseException>(() => SiteHandler.AddSite(new Site("Refused", new CultureInfo("en-GB"), new SiteAliasCollection())));
                // The refused site must not have been added.
                Assert.Equal(sites, SiteHandler.GetSiteList().Count);
                Assert.Throws<LicenseException>(() => LicenseProvider.ValidateNumUsers(4));
            }
            finally
            {
                TestEnvironment.SetLicence(0, 0);
                SiteHandler.RemoveSite(site);
            }
        }

        [Fact]
        public void ExpiredTimeRestrictionFailsAnAllGroupButNotAnAnyGroup()
        {
            // One restriction ended yesterday and one ends today.
            Restriction[] times = { new TimeRestriction(DateTime.Today.AddDays(-1)), new TimeRestriction(DateTime.Today) };
            try
            {
                TestEnvironment.SetLicence(new RestrictionGroup(times, RestrictionCondition.ALL));
                // Under ALL, the expired restriction alone fails the group with a "has expired"
                // message.
                Assert.Contains("has expired", Assert.Throws<LicenseException>(() => LicenseProvider.ActiveLicense.Validate()).Message);
                TestEnvironment.SetLicence(new RestrictionGroup(times, RestrictionCondition.ANY));
                // Under ANY, the group passes, because not every restriction has expired.
                LicenseProvider.ActiveLicense.Validate();
            }
            finally
            {
                TestEnvironment.SetLicence(0, 0);
            }
        }
    }
}
