/*
 * Builds ASP.NET application domains over a fresh copy of the site, one plain and one reconfigured
 * for integration, and runs test code inside them. Each domain is created once per process behind
 * a lock and then reused by every test class. Creation copies the files, writes this test assembly
 * and its neighbours into bin, optionally rewrites system.web in web.config, hosts the directory,
 * and then starts the application behind the test licence inside it. Request serves one
 * forms-signed-in request and must be called from code already running in the domain.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace GarlaZa.Tests.Authorization
{
    /// <summary>
    /// An ASP.NET application domain over a copy of site/ (this assembly added to its bin, Global.asax
    /// left out: the domain starts behind the test licence instead), so Membership and Roles read
    /// the site's web.config as in the site. Run takes capture-free lambdas, which cross domains.
    /// </summary>
    public class SiteDomain : MarshalByRefObject
    {
        /// <summary>
        /// Lazily created domains, guarded by the type lock so that concurrent test classes never
        /// build the same directory twice.
        /// </summary>
        private static SiteDomain s_site, s_integration;

        public static SiteDomain Site
        {
            get { lock (typeof(SiteDomain)) return s_site ?? (s_site = Create("site", null)); }
        }

        /// <summary>The site with the README's integration lines: IntegrationMembershipProvider wraps
        /// the test provider "Other", whose role provider is the default one, and the module runs.</summary>
        public static SiteDomain Integration
        {
            get { lock (typeof(SiteDomain)) return s_integration ?? (s_integration = Create("integration", IntegrationConfig)); }
        }

        /// <summary>
        /// Expects the site's system.web to already contain membership and roleManager elements.
        /// They are replaced outright, while httpModules is created only if it is absent.
        /// </summary>
        private static void IntegrationConfig(XElement web)
        {
            web.Element("membership").ReplaceWith(XElement.Parse(@"<membership defaultProvider=""Integration""><providers><clear/>
                <add name=""Integration"" type=""GarlaZa.Core.Web.Authorization.IntegrationMembershipProvider, GarlaZa.Core.Web.Authorization"" provider=""Other"" roleToSynchronize1=""Staff"" />
                <add name=""Other"" type=""GarlaZa.Tests.Authorization.OtherMembershipProvider, GarlaZa.Tests"" /></providers></membership>"));
            web.Element("roleManager").ReplaceWith(XElement.Parse(@"<roleManager enabled=""true"" defaultProvider=""Other""><providers><clear/>
                <add name=""Other"" type=""GarlaZa.Tests.Authorization.OtherRoleProvider, GarlaZa.Tests"" /></providers></roleManager>"));
            if (web.Element("httpModules") == null) web.Add(new XElement("httpModules"));
            web.Element("httpModules").Add(XElement.Parse(@"<add name=""Integration"" type=""GarlaZa.Core.Web.Authorization.IntegrationHttpModule, GarlaZa.Core.Web.Authorization"" />"));
        }

        private static SiteDomain Create(string name, Action<XElement> editWeb)
        {
            string site = Path.Combine(TestEnvironment.RepositoryRoot, "site"), own = AppDomain.CurrentDomain.BaseDirectory;
            string dir = Path.Combine(own, "Authorization", name);
            // Clears any copy left by an earlier run, so files removed from the site do not
            // linger.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            foreach (string file in Directory.GetFiles(site, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dir, file.Substring(site.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // The directory is still created for Global.asax, but the file itself is skipped.
                if (Path.GetFileName(file) != "Global.asax") File.Copy(file, target);
            }
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            foreach (string file in Directory.GetFiles(own, "*.dll"))
                File.Copy(file, Path.Combine(dir, "bin", Path.GetFileName(file)), true);
            if (editWeb != null)
            {
                XDocument config = XDocument.Load(Path.Combine(dir, "web.config"));
                editWeb(config.Root.Element("system.web"));
                config.Save(Path.Combine(dir, "web.config"));
            }
            SiteDomain domain = (SiteDomain)ApplicationHost.CreateApplicationHost(typeof(SiteDomain), "/", dir);
            // The licence start runs inside the new domain, because that domain's static state is
            // what the tests will use.
            domain.Run(() => TestEnvironment.StartBehindLicence());
            return domain;
        }

        /// <summary>
        /// A null lease keeps the cross-domain proxy alive for the whole test run instead of
        /// letting it expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Run(Action test)
        {
            // Rethrows as a plain Exception carrying the full text of the failure, so the message
            // and stack trace survive the return to the calling domain whatever the original
            // exception type.
            try { test(); }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        /// <summary>Serves one request for path in this domain, signed in as userName.</summary>
        public static void Request(string path, string userName)
        {
            // A non-persistent forms ticket for userName. Its name=value pair becomes the
            // request's cookie header.
            HttpCookie cookie = System.Web.Security.FormsAuthentication.GetAuthCookie(userName, false);
            SignedInRequest request = new SignedInRequest(path, cookie.Name + "=" + cookie.Value);
            // Processing may finish on another thread. EndOfRequest signals Done, and the call
            // waits for that signal for up to 30 seconds.
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(30000);
        }

        private class SignedInRequest : SimpleWorkerRequest
        {
            private readonly string m_cookie;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            /// <summary>
            /// Passes an empty query and discards the response body.
            /// </summary>
            public SignedInRequest(string path, string cookie) : base(path, "", TextWriter.Null) { m_cookie = cookie; }

            public override string GetKnownRequestHeader(int index)
            {
                // Only the cookie header is supplied. Every other known header falls back to the
                // base request.
                return index == HeaderCookie ? m_cookie : base.GetKnownRequestHeader(index);
            }

            public override void EndOfRequest()
            {
                Done.Set();
            }
        }
    }
}
