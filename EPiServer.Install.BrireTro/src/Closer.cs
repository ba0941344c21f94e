/*
 * Installs the mail module into a chosen web site as one closer step of a setup wizard. Execute
 * unpacks the main zip resource and, depending on the wizard's choices, two integration zips, then
 * dispatches on the chosen action. ExecuteInstall copies the unpacked files into the site and the
 * UI folder. It then writes the module settings, patches Web.config if it could be read and
 * verified, and runs the SQL scripts inside the caller's transaction. All options are read back
 * from wizard steps looked up by key ("sm_main", "sm_config", "sqlserver"), so those steps must be
 * filled in before Execute runs.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using EPiServer.Install.Wizard;
using EPiServer.Install.Wizard.Controls;
using EPiServer.Install.Wizard.Data;
using EPiServer.Install.Wizard.Steps;
using EPiServer.Mail.Core;
using System.Data.SqlClient;
using EPiServer.Install.BrireTro.Steps;


namespace EPiServer.Install.BrireTro
{
    /// <summary>
    /// Closer for the mail package; the version and base name it reports let the wizard group
    /// installers of different versions under one name.
    /// </summary>
    public class Closer : CloserBase
    {
        /// <summary>
        /// Key for the main package; it names both the embedded zip and the folder that
        /// ResourceHandler unpacks it into.
        /// </summary>
        internal const string RESOURCE_NAME = "em4300";
        /// <summary>
        /// Key for the StarCommunity integration package, handled only when that option is chosen.
        /// </summary>
        internal const string RESOURCE_NAME_SC = "em4300sc";
        /// <summary>
        /// Key for the StarCommunity Search integration package, handled only when that option is
        /// chosen.
        /// </summary>
        internal const string RESOURCE_NAME_SCS = "em4300scs";
        /// <summary>
        /// The %EPISERVERUI% token is replaced with the resolved UI root folder in ExecuteInstall
        /// to locate EPiServerMail.config.
        /// </summary>
        internal const string EPISERVERMAIL_PATH = @"%EPISERVERUI%\Mail";
        /// <summary>
        /// Substituted for the $SUBSCRIBER_ATTRIBUTE_NAME$ placeholder in the StarCommunity SQL
        /// script.
        /// </summary>
        internal const string EPIMAIL_SC_ATTRIBUTE_NAME = "EPiServerMailUserSubscribed";
        internal const string STARMAIL_VERSION_KEY = "episervermail_version";
        /// <summary>
        /// Parsed by InstallVersion; with its dots removed it also forms part of every embedded
        /// resource name.
        /// </summary>
        internal const string INSTALL_VERSION = "4.3.0.0";
        internal const string BASE_NAME = "EPiServerMail";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="wizard">Wizard hosting this closer.</param>
        public Closer(BaseWizard wizard)
            : base(wizard)
        {}

        /// <summary>
        /// Returns overview of actions to be performed when executing this closer.
        /// </summary>
        /// <returns>OverviewCollection - list of actions to be performed.</returns>
        public override OverviewCollection GetOverview()
        {
            // Reads the user's choices back from the wizard steps; the casts fail if a key maps to
            // a step of another type.
            MainStep mainStep = (MainStep)Wizard.GetStep("sm_main");
            ConfigurationStep configurationStep = (ConfigurationStep)Wizard.GetStep("sm_config");
            SelectSQLAndIISStep sqlIIsStep = (SelectSQLAndIISStep)Wizard.GetStep("sqlserver");
            string iisPath = sqlIIsStep.IISPath;

            OverviewCollection overview = new OverviewCollection();

            // The action line and the settings lines always pass true, while the optional items
            // pass the matching MainStep flag.
            overview.Add(new OverviewItem("Action: " + mainStep.InstallationAction.ToString(), true));
            overview.Add(new OverviewItem("Tables and Stored Procedures", mainStep.RunDbScript));
            overview.Add(new OverviewItem("StarCommunity Integration", mainStep.StarCommunityIntegration));
            overview.Add(new OverviewItem("StarCommunity Search Integration", mainStep.StarCommunitySearchIntegration));
            // Settings are listed only for Install, because ExecuteInstall is the only path that
            // writes them.
            if (mainStep.InstallationAction == InstallationAction.Install)
            {
                overview.Add(new OverviewItem(String.Format("Broker Address: {0}", configurationStep.BrokerName), true));
                overview.Add(new OverviewItem(String.Format("From Address: {0}", configurationStep.FromAddress), true));
                overview.Add(new OverviewItem(String.Format("From Name: {0}", configurationStep.FromName), true));
                overview.Add(new OverviewItem(String.Format("Web Site URL: {0}", configurationStep.WebSiteURL), true));
                overview.Add(new OverviewItem(String.Format("Mail Server: {0}", configurationStep.MailServer), true));
                overview.Add(new OverviewItem(String.Format("Techical Address: {0}", configurationStep.TechnicalAddress), true));
            }

            return overview;
        }

        /// <summary>
        /// Executes the actions of this closer.
        /// </summary>
        /// <param name="progressForm">The progress form.</param>
        public override void Execute(SqlTransaction transaction, IProgressForm progressForm)
        {
            // Unpacking runs before the action is checked, so it also happens for Upgrade.
            MainStep mainStep = (MainStep)Wizard.GetStep("sm_main");
            bool installSC = mainStep.StarCommunityIntegration;
            bool installSCS = mainStep.StarCommunitySearchIntegration;

            Stream resourceFile = GetType().Assembly.GetManifestResourceStream("EPiServer.Install.EPiServerMail" + INSTALL_VERSION.Replace(".", "") + ".Resources." + RESOURCE_NAME + ".zip");
            progressForm.SetProgress(0, "Unpacking EPiServer Mail™...");
            // Unpacks to the setup resource path keyed by RESOURCE_NAME, which ExecuteInstall
            // later reads through GetSetupResourcePath.
            ResourceHandler.DeflateSetupResource(resourceFile, RESOURCE_NAME, progressForm);

            // The integration zips share the main naming pattern and are unpacked only when their
            // MainStep flag is set.
            if (installSC)
            {
                Stream scResourceFile = GetType().Assembly.GetManifestResourceStream("EPiServer.Install.EPiServerMail" + INSTALL_VERSION.Replace(".", "") + ".Resources." + RESOURCE_NAME_SC + ".zip");
                progressForm.SetProgress(0, "Unpacking EPiServer Mail™ StarCommunity Integration...");
                ResourceHandler.DeflateSetupResource(scResourceFile, RESOURCE_NAME_SC, progressForm);
            }

            if (installSCS)
            {
                Stream scsResourceFile = GetType().Assembly.GetManifestResourceStream("EPiServer.Install.EPiServerMail" + INSTALL_VERSION.Replace(".", "") + ".Resources." + RESOURCE_NAME_SCS + ".zip");
                progressForm.SetProgress(0, "Unpacking EPiServer Mail™ StarCommunity Search Integration...");
                ResourceHandler.DeflateSetupResource(scsResourceFile, RESOURCE_NAME_SCS, progressForm);
            }

            // Any action other than Install or Upgrade does nothing after unpacking.
            if (mainStep.InstallationAction == InstallationAction.Install)
                ExecuteInstall(transaction, progressForm);
            else if (mainStep.InstallationAction == InstallationAction.Upgrade)
                ExecuteUpgrade(transaction, progressForm);
        }

        private void ExecuteInstall(SqlTransaction transaction, IProgressForm progressForm)
        {
            SelectSQLAndIISStep sqlStep = (SelectSQLAndIISStep)Wizard.GetStep("sqlserver");
            MainStep mainStep = (MainStep)Wizard.GetStep("sm_main");

            string iisPath = sqlStep.IISPath;
            string webConfigPath = Path.Combine(iisPath, "Web.config");
            string uiPath = null;
            // Exactly one candidate UI path is required; zero or several candidates abort the
            // install with an exception.
            string[] paths = ResolveEPiServerUiPath(iisPath);
            if (paths.Length == 1)
            {
                // Strips surrounding slashes, for example "/ui/" becomes "ui", so the value can be
                // joined to a file path and reused as a location path below.
                uiPath = paths[0].TrimStart('/').TrimEnd('/');
            }
            else
            {
                throw new ApplicationException("Install failed, can't determine EPiServer CMS UI path");
            }
            string uiRoot = Path.Combine(iisPath, uiPath.Replace('/', Path.DirectorySeparatorChar));
            bool installSC = mainStep.StarCommunityIntegration;
            bool installSCS = mainStep.StarCommunitySearchIntegration;

            XmlDataDocument doc = null;
            // Stays false unless Web.config both loads and passes VerifyWebConfig; the Web.config
            // edits further down run only when it is true.
            bool webConfigVerified = false;

            if (File.Exists(webConfigPath))
            {
                doc = new XmlDataDocument();
                FileStream file = null;

                try
                {
                    file = File.OpenRead(webConfigPath);
                    XmlTextReader reader = new XmlTextReader(file);
                    // With no resolver, external DTDs or entities named in the file are not
                    // fetched while it loads.
                    reader.XmlResolver = null;
                    doc.Load(reader);
                    VerifyWebConfig(doc);
                    webConfigVerified = true;
                }
                catch (Exception ex)
                {
                    // Any failure to open, parse or verify lands here; OK continues with
                    // webConfigVerified still false, and Cancel aborts the install.
                    DialogResult overwrite = MessageBox.Show("Setup found a present Web.config in the installation folder but could not read it because:\r\n" + ex.Message +
                            "\r\n\r\nSetup will replace it with it's own Web.config or cancel the setup process.", "Replace Web.config",
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (overwrite == DialogResult.Cancel)
                        throw new ApplicationException("Installation was aborted by the user.");
                }
                finally
                {
                    if (file != null)
                        file.Close();
                }
            }

            // Copying files
            progressForm.SetProgress(0, "Copying files...");
            // Files come from the folder where Execute unpacked the main resource: its Install\Web
            // part goes to the site root and Install\UI goes to the UI root.
            string resourcePath = ResourceHandler.GetSetupResourcePath(RESOURCE_NAME);
            string webPath = Path.Combine(resourcePath, @"Install\Web");
            string cmsUiPath = Path.Combine(resourcePath, @"Install\UI");
            progressForm.SetProgress(25, null);
            ResourceHandler.CopyDirectoryContents(new DirectoryInfo(webPath), new DirectoryInfo(iisPath));
            ResourceHandler.CopyDirectoryContents(new DirectoryInfo(cmsUiPath), new DirectoryInfo(uiRoot));

            // Integration files are copied after the main files, so on a shared name the
            // integration copy is the one left in place.
            if (installSC)
            {
                ResourceHandler.CopyDirectoryContents(new DirectoryInfo(Path.Combine(ResourceHandler.GetSetupResourcePath(RESOURCE_NAME_SC), "Web")), new DirectoryInfo(iisPath));
                ResourceHandler.CopyDirectoryContents(new DirectoryInfo(Path.Combine(ResourceHandler.GetSetupResourcePath(RESOURCE_NAME_SC), "UI")), new DirectoryInfo(uiRoot));
            }
            if (installSCS)
            {
                ResourceHandler.CopyDirectoryContents(new DirectoryInfo(Path.Combine(ResourceHandler.GetSetupResourcePath(RESOURCE_NAME_SCS), "Web")), new DirectoryInfo(iisPath));
            }

            // Progress moves through 0, 25, 50, 75 and 100 over copying, configuration and
            // database work.
            UpdateInstalledVersionIdentifier(iisPath);
            progressForm.SetProgress(50, null);

            // Writing Config Files
            ConfigurationStep configStep = (ConfigurationStep)Wizard.GetStep("sm_config");

            // Set up the EPiServer.Mail configuration
            string epiServerMailConfig = Path.Combine(EPISERVERMAIL_PATH.Replace("%EPISERVERUI%", uiRoot), "EPiServerMail.config");
            SettingsData settingData = new SettingsData();
            settingData.ReadXml(epiServerMailConfig);
            // Assumes the copied EPiServerMail.config has at least one EPiServerMail row; only the
            // first row is changed.
            SettingsData.EPiServerMailRow settings = (SettingsData.EPiServerMailRow)settingData.EPiServerMail.Rows[0];

            settings.BrokerName = configStep.BrokerName;
            // A blank broker host name leaves the value from the shipped config unchanged.
            if (!String.IsNullOrEmpty(configStep.BrokerHostName))
                settings.BrokerHostName = configStep.BrokerHostName;
            settings.DefaultFromAddress = configStep.FromAddress;
            settings.DefaultFromName = configStep.FromName;
            // WebSiteURL is joined with no separator, so it must already end with '/' for these
            // page, image and service URLs to be valid.
            settings.GoMailURL = configStep.WebSiteURL + "EPiServerMail/GoMail.aspx";
            settings.GoMailImageURL = configStep.WebSiteURL + "EPiServerMail/pixel.gif";
            // Only the first SMTP server row gets the mail server name.
            settings.GetSMTPServerRows()[0].Name = configStep.MailServer;
            settings.EPiServerMailFromAddress = configStep.TechnicalAddress;
            settings.EditorWebServiceUrl = configStep.WebSiteURL + "EPiServerMail/EPiServerMailService.asmx";

            // Written back before Web.config is touched, so these settings persist even if a later
            // step throws.
            settingData.WriteXml(epiServerMailConfig);

            if (webConfigVerified)
            {
                // VerifyWebConfig has already confirmed that both of these elements exist, so
                // neither lookup returns null here.
                XmlElement config = (XmlElement)doc.SelectSingleNode("child::configuration");
                XmlElement webConfigSystemWeb = (XmlElement)config.SelectSingleNode("child::system.web");

                // Add httpRuntime element
                XmlElement httpRuntime = (XmlElement)webConfigSystemWeb.SelectSingleNode("child::httpRuntime");
                if (httpRuntime == null)
                {
                    httpRuntime = doc.CreateElement("httpRuntime");
                    webConfigSystemWeb.AppendChild(httpRuntime);
                }
                // ASP.NET reads maxRequestLength in kilobytes, so 102400 allows requests of up to
                // 100 MB.
                httpRuntime.SetAttribute("maxRequestLength", "102400");

                // Add location settings
                ConfigureLocation(doc, uiPath + "/Mail", null, "MailEditors, WebEditors, WebAdmins, Administrators", "*", null);

                // FileMode.Create truncates the existing Web.config before the modified document
                // is written.
                FileStream result = new FileStream(webConfigPath, FileMode.Create);
                try
                {
                    doc.Save(result);
                }
                finally
                {
                    result.Close();
                }
            }

            // Create database tables and run stored procedures
            if (mainStep.RunDbScript)
            {
                // The main script runs first, and the integration scripts after it, all within the
                // caller's transaction so the caller decides whether to commit.
                string sqlScript = Path.Combine(resourcePath, @"Install\DB\EPiServer Mail 4.3.0.0.sql");

                progressForm.SetProgress(75, "Creating Tables and Stored Procedures...");

                StreamReader sr = new StreamReader(sqlScript);
                // One helper instance is shared by all three scripts; each reader is closed in a
                // finally block even if a batch fails.
                DatabaseHelper db = new DatabaseHelper();
                try
                {
                    db.ExecuteNonQueryBatch(sr, transaction);
                }
                finally
                {
                    sr.Close();
                }

                if (installSC)
                {
                    string scSqlScript = Path.Combine(ResourceHandler.GetSetupResourcePath(RESOURCE_NAME_SC), @"DB\EPiServer Mail 4.3.0.0 SC.sql");
                    // The StarCommunity script is the only one given a placeholder replacement.
                    NameValueCollection replacements = new NameValueCollection();
                    replacements.Add("$SUBSCRIBER_ATTRIBUTE_NAME$", EPIMAIL_SC_ATTRIBUTE_NAME);
                    StreamReader scReader = new StreamReader(scSqlScript);
                    try
                    {
                        db.ExecuteNonQueryBatch(scReader, transaction, replacements);
                    }
                    finally
                    {
                        scReader.Close();
                    }
                }

                if (installSCS)
                {
                    string starCommunitySearchSqlScript = Path.Combine(ResourceHandler.GetSetupResourcePath(RESOURCE_NAME_SCS), @"DB\EPiServer Mail 4.3.0.0 SCS.sql");
                    StreamReader scsReader = new StreamReader(starCommunitySearchSqlScript);
                    try
                    {
                        db.ExecuteNonQueryBatch(scsReader, transaction);
                    }
                    finally
                    {
                        scsReader.Close();
                    }
                }
            }

            progressForm.SetProgress(100, null);
        }

        private void ExecuteUpgrade(SqlTransaction transaction, IProgressForm progressForm)
        {
            // Every upgrade attempt throws, after Execute has already unpacked the resources.
            throw new NotSupportedException("Cannot perform upgrade!");
        }

        /// <summary>
        /// Checks only the structure that ExecuteInstall later edits: a root configuration element
        /// with a system.web child, and throws ApplicationException if either is missing.
        /// </summary>
        private void VerifyWebConfig(XmlDataDocument doc)
        {
            // Verify that doc is a web.config
            XmlElement config = (XmlElement)doc.SelectSingleNode("child::configuration");
            if (config == null)
                throw new ApplicationException("Missing <configuration> element");

            XmlElement systemWeb = (XmlElement)config.SelectSingleNode("child::system.web");
            if (systemWeb == null)
                throw new ApplicationException("Missing <system.web> element");
        }

        /// <summary>
        /// Gets the EPiServer Mail install version.
        /// </summary>
        /// <value>The EPiServer Mail install version.</value>
        public override Version InstallVersion
        {
            // Built from INSTALL_VERSION on each call, so the reported version always matches the
            // resource names used in Execute.
            get { return new Version(INSTALL_VERSION); }
        }

        /// <summary>
        /// Gets the base name joining together multiple installers of different versions.
        /// </summary>
        /// <value>The EPiServer Mail base name.</value>
        public override string BaseName
        {
            get { return BASE_NAME; }
        }

        private bool InstallOverwriteFile(DirectoryInfo sourceDir, DirectoryInfo destDir, string fileName)
        {
            Debug.LogInfoFormat("About to overwrite {0} in {1}", fileName, destDir);

            if (sourceDir.Name.Equals("bin", StringComparison.InvariantCultureIgnoreCase) &&
                sourceDir.Parent.Name.Equals("Web", StringComparison.InvariantCultureIgnoreCase))
            {
                if (fileName.StartsWith("EPiServer.Mail.", StringComparison.InvariantCultureIgnoreCase) && 
                    fileName.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Loads the assembly from the source copy rather than from the site.
                    Assembly loadedAssembly = Assembly.LoadFrom(Path.Combine(sourceDir.FullName, fileName));
                    SelectSQLAndIISStep sqlStep = (SelectSQLAndIISStep)Wizard.GetStep("sqlserver");
                    string iisPath = sqlStep.IISPath;
                    ConfigureBindingRedirect(iisPath, "4.0.0.0-4.65535.65535.65535", loadedAssembly);
                }
            }
            return true;
        }

    }
}
