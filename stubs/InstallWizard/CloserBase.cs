// Stand-in for the install wizard host's CloserBase, the last step that performs a plug-in's install:
// what a closer overrides, and the helpers it calls (the site's UI path, the installed version mark,
// location and binding-redirect entries in Web.config).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Xml;
using EPiServer.Install.Wizard.Controls;

namespace EPiServer.Install.Wizard
{
    public abstract class CloserBase
    {
        protected CloserBase(BaseWizard wizard) {
            Wizard = wizard;
        }

        public BaseWizard Wizard { get; }

        public abstract OverviewCollection GetOverview();

        public abstract void Execute(SqlTransaction transaction, IProgressForm progressForm);

        public abstract Version InstallVersion { get; }

        public abstract string BaseName { get; }

        /// <summary>
        /// The site's UI paths: each appSettings value under the key "uiUrl" in its Web.config, without "~".
        /// </summary>
        protected string[] ResolveEPiServerUiPath(string iisPath) {
            List<string> paths = new List<string>();
            string webConfig = Path.Combine(iisPath, "Web.config");
            if (File.Exists(webConfig)) {
                XmlDocument doc = new XmlDocument();
                doc.Load(webConfig);
                foreach (XmlAttribute value in doc.SelectNodes("/configuration/appSettings/add[@key='uiUrl']/@value"))
                    paths.Add(value.Value.TrimStart('~'));
            }
            return paths.ToArray();
        }

        /// <summary>
        /// Marks the site with the installed version: the file BaseName.version holding InstallVersion.
        /// </summary>
        protected void UpdateInstalledVersionIdentifier(string iisPath) {
            File.WriteAllText(Path.Combine(iisPath, BaseName + ".version"), InstallVersion.ToString());
        }

        /// <summary>
        /// Sets the authorization of &lt;location path="path"&gt;: an allow, then a deny, of the users and
        /// roles given (null leaves one out).
        /// </summary>
        protected void ConfigureLocation(XmlDocument doc, string path, string allowUsers, string allowRoles, string denyUsers, string denyRoles) {
            XmlElement location = null;
            foreach (XmlElement element in doc.DocumentElement.SelectNodes("location"))
                if (element.GetAttribute("path") == path)
                    location = element;
            if (location == null) {
                location = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("location"));
                location.SetAttribute("path", path);
            }
            XmlElement authorization = GetChild(GetChild(location, "system.web"), "authorization");
            authorization.RemoveAll();
            AddRule(authorization, "allow", allowUsers, allowRoles);
            AddRule(authorization, "deny", denyUsers, denyRoles);
        }

        /// <summary>
        /// Adds to the site's Web.config a redirect of the assembly's versions in oldVersionRange to its own.
        /// </summary>
        protected void ConfigureBindingRedirect(string iisPath, string oldVersionRange, Assembly assembly) {
            const string ns = "urn:schemas-microsoft-com:asm.v1";
            string webConfig = Path.Combine(iisPath, "Web.config");
            XmlDocument doc = new XmlDocument();
            doc.Load(webConfig);
            AssemblyName name = assembly.GetName();
            XmlElement binding = (XmlElement)GetChild(doc.DocumentElement, "runtime").AppendChild(doc.CreateElement("assemblyBinding", ns));
            XmlElement dependent = (XmlElement)binding.AppendChild(doc.CreateElement("dependentAssembly", ns));
            XmlElement identity = (XmlElement)dependent.AppendChild(doc.CreateElement("assemblyIdentity", ns));
            identity.SetAttribute("name", name.Name);
            identity.SetAttribute("publicKeyToken", BitConverter.ToString(name.GetPublicKeyToken() ?? new byte[0]).Replace("-", "").ToLowerInvariant());
            XmlElement redirect = (XmlElement)dependent.AppendChild(doc.CreateElement("bindingRedirect", ns));
            redirect.SetAttribute("oldVersion", oldVersionRange);
            redirect.SetAttribute("newVersion", name.Version.ToString());
            doc.Save(webConfig);
        }

        private static XmlElement GetChild(XmlElement parent, string name) {
            XmlElement child = parent[name];
            return child ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        private static void AddRule(XmlElement authorization, string name, string users, string roles) {
            if (users == null && roles == null)
                return;
            XmlElement rule = (XmlElement)authorization.AppendChild(authorization.OwnerDocument.CreateElement(name));
            if (users != null)
                rule.SetAttribute("users", users);
            if (roles != null)
                rule.SetAttribute("roles", roles);
        }
    }
}
