/*
 * Drives the install wizard's SQL, main and configuration steps through their Next button, as a
 * user would. The wizard works against a temporary site folder holding a minimal Web.config and
 * against the mail tables in the configured MySQL database. Every test starts with the tables
 * dropped and ends by deleting the site folder, the extracted setup resources and the tables, so
 * no test sees another's leftovers. InstalledVersion seeds an earlier install for the upgrade
 * paths. Answering closes modal dialogs from a timer while the wizard blocks, and FilledIn
 * completes the configuration and returns a Closer whose GetOverview and Execute are then checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EPiServer.Install.BrireTro;
using EPiServer.Install.BrireTro.Steps;
using EPiServer.Install.Wizard;
using EPiServer.Install.Wizard.Controls;
using EPiServer.Install.Wizard.Data;
using EPiServer.Install.Wizard.Steps;
using MySqlConnector;
using Xunit;

namespace GarlaZa.Tests.Installer
{
    // The install-wizard plug-in on the stand-in host, against a temp site folder and the mail
    // tables in garlaza. WinForms needs a display (Xvfb); message boxes are answered with OK.
    public class InstallerTests : IProgressForm, IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the temp path, which the SQL step receives as IISPath and
        /// treats as the site root.
        /// </summary>
        private readonly string m_site = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid());
        private readonly BaseWizard m_wizard = new BaseWizard();
        /// <summary>
        /// Titles of the modal dialogs that Answering has closed, in order; tests read the last
        /// one, or clear the list before the action they check.
        /// </summary>
        private readonly List<string> m_dialogs = new List<string>();

        public InstallerTests()
        {
            // The wizard's DatabaseHelper and the Sql helper below both use this connection
            // string, so it must be set before any step runs.
            DatabaseHelper.ConnectionString = ConfigurationManager.ConnectionStrings["GarlaZa"].ConnectionString;
            m_wizard.AddStep("sqlserver", new SelectSQLAndIISStep { IISPath = m_site });
            m_wizard.AddStep("sm_main", new MainStep());
            m_wizard.AddStep("sm_config", new ConfigurationStep());
            // Steps are added in wizard order and MoveNext makes the SQL step current. From there,
            // one Next reaches sm_main and a second reaches sm_config.
            m_wizard.MoveNext();
            DropMailTables();
            Directory.CreateDirectory(m_site);
            // Each site starts with a uiUrl entry in appSettings and an empty system.web element;
            // a test that needs another shape calls WebConfig again before it reaches Execute.
            WebConfig("<system.web />");
        }

        public void Dispose()
        {
            Directory.Delete(m_site, true);
            // The folder holding the "em4300" setup resource is deleted when present, so the next
            // test starts without it.
            string setup = Path.GetDirectoryName(ResourceHandler.GetSetupResourcePath("em4300"));
            if (Directory.Exists(setup))
                Directory.Delete(setup, true);
            DropMailTables();
        }

        void IProgressForm.SetProgress(int percent, string text) { }

        private static void Sql(string sql, string value = null)
        {
            using (MySqlConnection connection = new MySqlConnection(DatabaseHelper.ConnectionString))
            {
                connection.Open();
                MySqlCommand command = new MySqlCommand(sql, connection);
                command.Parameters.AddWithValue("@p", value);
                command.ExecuteNonQuery();
            }
        }

        private static void DropMailTables()
        {
            Sql("DROP TABLE IF EXISTS tblEPiServerMailMessage; DROP TABLE IF EXISTS tblInstallSetting");
        }

        private static void InstalledVersion(string version)
        {
            // Creates the message table and a tblInstallSetting row with the given
            // episervermail_version, which the main step reads to choose between Install and
            // Upgrade.
            Sql("CREATE TABLE tblEPiServerMailMessage (pkID INT); CREATE TABLE tblInstallSetting (Name VARCHAR(100), Value VARCHAR(255));" +
                "INSERT INTO tblInstallSetting VALUES ('episervermail_version', @p)", version);
        }

        private void WebConfig(string systemWeb)
        {
            File.WriteAllText(Path.Combine(m_site, "Web.config"),
                "<configuration><appSettings><add key=\"uiUrl\" value=\"~/ui/\" /></appSettings>" + systemWeb + "</configuration>");
        }

        private T Step<T>(string key, string control) where T : Control
        {
            // Controls.Find with true searches the step's whole control tree; [0] throws when no
            // control has that name, which fails the test.
            return (T)m_wizard.GetStep(key).Controls.Find(control, true)[0];
        }

        // Runs the action, answering each message box with OK and keeping its title.
        private void Answering(Action action)
        {
            // A WinForms Timer ticks through the message loop, which a modal dialog keeps pumping,
            // so the tick can close dialogs while action is blocked inside one.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate {
                    // OpenForms is copied into an ArrayList so that the loop does not walk the
                    // live collection while dialogs close.
                    foreach (Form form in new ArrayList(Application.OpenForms))
                        if (form.Modal)
                        {
                            m_dialogs.Add(form.Text);
                            // Setting DialogResult on a modal form closes it with that result, as
                            // if OK had been pressed.
                            form.DialogResult = DialogResult.OK;
                        }
                };
                timer.Start();
                action();
            }
        }

        // The Next button, pressed the given number of times unless a step refuses.
        private bool Next(int times = 1)
        {
            bool moved = true;
            Answering(() => {
                // Stops at the first step that refuses. For example, Next(3) with a refusal on the
                // second press makes only two calls, returns false and leaves the wizard on the
                // refusing step.
                for (int i = 0; i < times && moved; i++)
                    moved = m_wizard.Next();
            });
            return moved;
        }

        private Closer FilledIn()
        {
            Step<TextBox>("sm_config", "textBoxWebSiteURL").Text = "http://www.example.com";
            Step<TextBox>("sm_config", "textBoxMailServer").Text = "smtp.example.com";
            // CurrentStep becomes null once the last step is passed, and every press must succeed,
            // so the two filled-in fields plus the step's other defaults pass validation.
            while (m_wizard.CurrentStep != null)
                Assert.True(Next());
            return new Closer(m_wizard);
        }

        [Fact]
        public void MainStepOffersInstallOnFreshDatabase()
        {
            // A single press from the SQL step reaches the main step, which has then looked at the
            // empty database.
            Next();
            MainStep main = (MainStep)m_wizard.GetStep("sm_main");
            Assert.Equal(InstallationAction.Install, main.InstallationAction);
            Assert.True(main.RunDbScript);
        }

        [Theory]
        [InlineData("4.0.0.0", InstallationAction.Upgrade, true)]
        [InlineData("4.3.0.0", InstallationAction.Install, false)]
        public void MainStepReadsInstalledVersion(string version, InstallationAction action, bool runDbScript)
        {
            InstalledVersion(version);
            Next();
            MainStep main = (MainStep)m_wizard.GetStep("sm_main");
            Assert.Equal(action, main.InstallationAction);
            Assert.Equal(runDbScript, main.RunDbScript);
        }

        [Fact]
        public void ConfigurationStepRefusesEmptyFromAddressAndSplitsBroker()
        {
            Step<TextBox>("sm_config", "textBoxMailServer").Text = "smtp.example.com";
            // With From Address emptied, Next(2) reaches the configuration step, and the third
            // press is refused with a "Missing Information" box while the wizard stays on
            // sm_config.
            Step<TextBox>("sm_config", "textBoxFromAddress").Text = "";
            Assert.True(Next(2));
            Assert.False(Next());
            Assert.Equal("Missing Information", m_dialogs.Last());
            Assert.Same(m_wizard.GetStep("sm_config"), m_wizard.CurrentStep);

            Step<TextBox>("sm_config", "textBoxFromAddress").Text = "news@example.com";
            // A broker given as name@host is split at the @, here into BrokerName "acme" and
            // BrokerHostName "broker.example.org".
            Step<TextBox>("sm_config", "textBoxBrokerName").Text = "acme@broker.example.org";
            Assert.True(Next());
            ConfigurationStep config = (ConfigurationStep)m_wizard.GetStep("sm_config");
            Assert.Equal("acme", config.BrokerName);
            Assert.Equal("broker.example.org", config.BrokerHostName);
        }

        [Fact]
        public void GetOverviewListsActionAndSettings()
        {
            string[] overview = FilledIn().GetOverview().Select(item => item.Text).ToArray();
            // A fresh install lists ten entries, against four for an upgrade; the web site URL is
            // shown with a trailing slash added.
            Assert.Equal(10, overview.Length);
            Assert.Equal("Action: Install", overview[0]);
            Assert.Contains("Mail Server: smtp.example.com", overview);
            Assert.Contains("Web Site URL: http://www.example.com/", overview);
        }

        [Fact]
        public void ExecuteInstallsFilesConfigAndDatabase()
        {
            Next();
            // With the integration box ticked, Execute is expected to also write Community.txt and
            // the episervermail_sc_attribute setting.
            Step<CheckBox>("sm_main", "checkBoxStarCommunityIntegration").Checked = true;
            Closer closer = FilledIn();
            // The test itself is passed as the IProgressForm, whose SetProgress ignores every
            // report.
            closer.Execute(null, this);

            Assert.True(File.Exists(Path.Combine(m_site, "EPiServerMail/pixel.gif")));
            Assert.True(File.Exists(Path.Combine(m_site, "ui/Mail/Community.txt")));
            XmlDocument mail = new XmlDocument();
            mail.Load(Path.Combine(m_site, "ui/Mail/EPiServerMail.config"));
            Assert.Equal("http://www.example.com/EPiServerMail/GoMail.aspx", mail.SelectSingleNode("//GoMailURL").InnerText);
            Assert.Equal("smtp.example.com", mail.SelectSingleNode("//SMTPServer/Name").InnerText);
            // From Address was never filled in, so this is the configuration step's default value.
            Assert.Equal("noreply@example.com", mail.SelectSingleNode("//DefaultFromAddress").InnerText);
            XmlDocument web = new XmlDocument();
            web.Load(Path.Combine(m_site, "Web.config"));
            // Execute adds httpRuntime maxRequestLength to system.web, plus a location block that
            // admits only the listed roles to ui/Mail and denies everyone else.
            Assert.Equal("102400", web.SelectSingleNode("/configuration/system.web/httpRuntime/@maxRequestLength").Value);
            XmlNode authorization = web.SelectSingleNode("/configuration/location[@path='ui/Mail']/system.web/authorization");
            Assert.Equal("MailEditors, WebEditors, WebAdmins, Administrators", authorization.SelectSingleNode("allow/@roles").Value);
            Assert.Equal("*", authorization.SelectSingleNode("deny/@users").Value);

            Assert.True(DatabaseHelper.TableExists("tblEPiServerMailMessage"));
            Assert.Equal("4.3.0.0", DatabaseHelper.GetSetting("episervermail_version"));
            Assert.Equal("EPiServerMailUserSubscribed", DatabaseHelper.GetSetting("episervermail_sc_attribute"));
        }

        [Fact]
        public void ExecuteLeavesUnreadableWebConfigWhenTheUserGoesOn()
        {
            // With no system.web element, Execute asks with a "Replace Web.config" box. Answering
            // OK lets it go on, leaving Web.config without httpRuntime, while the database part
            // still runs.
            WebConfig("");
            Closer closer = FilledIn();
            // Clears the titles left by FilledIn's presses, so only the dialogs raised by Execute
            // are compared.
            m_dialogs.Clear();
            Answering(() => closer.Execute(null, this));
            Assert.Equal(new[] { "Replace Web.config" }, m_dialogs);
            Assert.DoesNotContain("httpRuntime", File.ReadAllText(Path.Combine(m_site, "Web.config")));
            Assert.True(DatabaseHelper.TableExists("tblEPiServerMailMessage"));
        }

        [Fact]
        public void UpgradePassesOverConfigurationAndExecuteRefuses()
        {
            InstalledVersion("4.0.0.0");
            // For an upgrade the configuration step is passed over, so two presses from the SQL
            // step end the wizard.
            Assert.True(Next(2));
            Assert.Null(m_wizard.CurrentStep);
            Closer closer = new Closer(m_wizard);
            // The upgrade overview has four entries, and Execute throws NotSupportedException for
            // an upgrade.
            Assert.Equal(4, closer.GetOverview().Count);
            Assert.Throws<NotSupportedException>(() => closer.Execute(null, this));
        }
    }
}
