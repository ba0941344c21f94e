using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;
using GarlaZa.Core.Licensing;

namespace GarlaZa.Tests
{
    /// <summary>
    /// Runs library code as the site would: an HttpContext with its cache, the connection strings of
    /// this assembly's App.config, and (by the test's own call) a licence set behind the licence check.
    /// </summary>
    public static class TestEnvironment
    {
        private static readonly object s_lock = new object();
        private static bool s_ready;
        private static bool s_started;

        public static string RepositoryRoot
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Directory.Build.props"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static void Init()
        {
            lock (s_lock)
            {
                if (s_ready) return;
                // Under Mono, System.Web swaps the configuration system for the web one as soon as
                // HttpRuntime is touched, and outside a web host that one never reads this
                // assembly's App.config: its connection strings are copied over.
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                string appId = HttpRuntime.AppDomainAppId;
                ConnectionStringSettingsCollection live = ConfigurationManager.ConnectionStrings;
                Configuration own = ConfigurationManager.OpenExeConfiguration(typeof(TestEnvironment).Assembly.Location);
                typeof(ConfigurationElement).GetField("readOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(live, false);
                foreach (ConnectionStringSettings settings in own.ConnectionStrings.ConnectionStrings)
                {
                    if (live[settings.Name] == null)
                        live.Add(new ConnectionStringSettings(settings.Name, settings.ConnectionString, settings.ProviderName));
                }
                // The cache handler takes the cache of the current request; the rest runs without one.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
                CacheHandler.InitializeCache();
                HttpContext.Current = null;
                s_ready = true;
            }
        }

        /// <summary>
        /// Sets an active licence (the test's own, built by reflection since License's constructor
        /// is internal) with the given limits (0 = none), and runs the start-up steps that follow
        /// the licence check: entity providers, security handlers, modules and globalization.
        /// </summary>
        public static void StartBehindLicence(int maxSites = 0, int maxUsers = 0)
        {
            Init();
            lock (s_lock)
            {
                SetLicence(maxSites, maxUsers);
                if (s_started) return;
                using (Stream config = File.OpenRead(Path.Combine(RepositoryRoot, "site", "Torletia", "EntityProviders.config")))
                    EntityProviderHandler.LoadEntityProviders(config);
                Type settings = typeof(GarlaZa.Core.Settings);
                // The security handler is looked for among the loaded assemblies, as the site loads bin/*.dll.
                Assembly.Load("GarlaZa.Security.Internal");
                foreach (string step in new[] { "LoadSecurityHandlers", "LoadModules" })
                    settings.GetMethod(step, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                typeof(GarlaZa.Core.Globalization.GlobalizationHandler).GetMethod("LoadGlobalization", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                settings.GetField("m_startUpException", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                s_started = true;
            }
        }

        public static void SetLicence(int maxSites, int maxUsers)
        {
            List<RestrictionGroup> groups = new List<RestrictionGroup>();
            if (maxSites > 0)
                groups.Add(new RestrictionGroup(new Restriction[] { new SitesRestriction(delegate { return GarlaZa.Core.SiteHandler.GetSiteList().Count; }, maxSites) }, RestrictionCondition.ALL));
            if (maxUsers > 0)
                groups.Add(new RestrictionGroup(new Restriction[] { new UsersRestriction(delegate { return GarlaZa.Core.Settings.DefaultSecurity.UserCount; }, maxUsers) }, RestrictionCondition.ALL));
            SetLicence(groups.ToArray());
        }

        public static void SetLicence(params RestrictionGroup[] groups)
        {
            SetLicence("Test licence holder", new List<ProductLicense>(), groups);
        }

        /// <summary>A licence issued today to the holder, with its products and restriction groups.</summary>
        public static void SetLicence(string issuedTo, IList<ProductLicense> products, params RestrictionGroup[] groups)
        {
            License license = (License)Activator.CreateInstance(typeof(License), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { issuedTo, DateTime.Today, groups, products }, null);
            typeof(LicenseProvider).GetField("m_license", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, license);
        }
    }
}
