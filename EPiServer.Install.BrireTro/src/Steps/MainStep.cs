/*
 * Presets the install-or-upgrade choice, the SQL script option and the two community integration
 * options each time this wizard step is shown going forward. It does this by reading the database
 * state and checking files in the site's bin folder. The site root comes from the step registered
 * as "sqlserver", so that step must be filled in first. The database version setting is compared
 * with Closer.INSTALL_VERSION to pick the action. Checks for missing or outdated prerequisite
 * assemblies only show message boxes and never block the step. Later steps read the results
 * through the read-only properties, which return the live control state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using EPiServer.Install.Wizard;
using EPiServer.Install.Wizard.Data;
using Debug = EPiServer.Install.Wizard.Debug;

namespace EPiServer.Install.BrireTro.Steps
{
	/// <summary>
	/// This step determines whether to install or upgrade and which integrations to install.
	/// </summary>
	public class MainStep : BaseStep
	{
		#region Fields

		/// <summary>
		/// Container for the three option checkboxes, laid out top to bottom: script, community
		/// integration, search integration.
		/// </summary>
		private GroupBox groupBoxSQLScriptOptions;
		private CheckBox checkBoxRunScript;
		private System.ComponentModel.IContainer components;
		private Label labelAction;
		private Label labelActionText;
		private CheckBox checkBoxStarCommunityIntegration;
		private CheckBox checkBoxStarCommunitySearchIntegration;
		/// <summary>
		/// Items are added in the order "Install", "Upgrade", so the InstallationAction property
		/// depends on index 0 being Install.
		/// </summary>
		private ComboBox comboBoxAction;

		#endregion

		/// <summary>
		/// Create a new instance of MainStep
		/// </summary>
		public MainStep()
		{
			InitializeComponent();
		}

        #region Properties

        /// <summary>
        /// Reports Checked whether or not the box is enabled, so a disabled box still returns its
        /// last checked state; it starts checked.
        /// </summary>
        public bool RunDbScript
        {
            get { return checkBoxRunScript.Checked; }
        }

        /// <summary>
        /// Unchecked by default and preset by MainStep_ShowStep from whether the community core
        /// assembly exists.
        /// </summary>
        public bool StarCommunityIntegration
        {
            get { return checkBoxStarCommunityIntegration.Checked; }
        }

        public bool StarCommunitySearchIntegration
        {
            get { return checkBoxStarCommunitySearchIntegration.Checked; }
        }

        /// <summary>
        /// Index 0 means Install. Any other index means Upgrade, including -1 when nothing has been
        /// selected yet.
        /// </summary>
        public InstallationAction InstallationAction
        {
            get
            {
                if (comboBoxAction.SelectedIndex == 0)
                {
                    return InstallationAction.Install;
                }
                return InstallationAction.Upgrade;
            }
        }
        #endregion

        #region Dispose 
              
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components is never assigned in InitializeComponent, so it can be null here.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

        #region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBoxSQLScriptOptions = new System.Windows.Forms.GroupBox();
            this.checkBoxStarCommunitySearchIntegration = new System.Windows.Forms.CheckBox();
            this.checkBoxStarCommunityIntegration = new System.Windows.Forms.CheckBox();
            this.checkBoxRunScript = new System.Windows.Forms.CheckBox();
            this.labelAction = new System.Windows.Forms.Label();
            this.labelActionText = new System.Windows.Forms.Label();
            this.comboBoxAction = new System.Windows.Forms.ComboBox();
            this.groupBoxSQLScriptOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // Description
            // 
            this.Description.Text = "Choose how you wish to configure EPiServer Mail™";
            // 
            // groupBoxSQLScriptOptions
            // 
            this.groupBoxSQLScriptOptions.Controls.Add(this.checkBoxStarCommunitySearchIntegration);
            this.groupBoxSQLScriptOptions.Controls.Add(this.checkBoxStarCommunityIntegration);
            this.groupBoxSQLScriptOptions.Controls.Add(this.checkBoxRunScript);
            this.groupBoxSQLScriptOptions.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxSQLScriptOptions.Location = new System.Drawing.Point(40, 32);
            this.groupBoxSQLScriptOptions.Name = "groupBoxSQLScriptOptions";
            this.groupBoxSQLScriptOptions.Size = new System.Drawing.Size(392, 86);
            this.groupBoxSQLScriptOptions.TabIndex = 3;
            this.groupBoxSQLScriptOptions.TabStop = false;
            this.groupBoxSQLScriptOptions.Text = "Installation Options";
            // 
            // checkBoxStarCommunitySearchIntegration
            // 
            this.checkBoxStarCommunitySearchIntegration.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxStarCommunitySearchIntegration.Location = new System.Drawing.Point(8, 58);
            this.checkBoxStarCommunitySearchIntegration.Name = "checkBoxStarCommunitySearchIntegration";
            this.checkBoxStarCommunitySearchIntegration.Size = new System.Drawing.Size(320, 24);
            this.checkBoxStarCommunitySearchIntegration.TabIndex = 4;
            this.checkBoxStarCommunitySearchIntegration.Text = "Install EPiServer Community Search Integration";
            // 
            // checkBoxStarCommunityIntegration
            // 
            this.checkBoxStarCommunityIntegration.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxStarCommunityIntegration.Location = new System.Drawing.Point(8, 37);
            this.checkBoxStarCommunityIntegration.Name = "checkBoxStarCommunityIntegration";
            this.checkBoxStarCommunityIntegration.Size = new System.Drawing.Size(320, 24);
            this.checkBoxStarCommunityIntegration.TabIndex = 3;
            this.checkBoxStarCommunityIntegration.Text = "Install EPiServer Community Integration";
            // 
            // checkBoxRunScript
            // 
            this.checkBoxRunScript.Checked = true;
            this.checkBoxRunScript.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRunScript.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxRunScript.Location = new System.Drawing.Point(8, 16);
            this.checkBoxRunScript.Name = "checkBoxRunScript";
            this.checkBoxRunScript.Size = new System.Drawing.Size(320, 24);
            this.checkBoxRunScript.TabIndex = 1;
            this.checkBoxRunScript.Text = "Create Tables and Stored Procedures";
            // 
            // labelAction
            // 
            this.labelAction.Location = new System.Drawing.Point(40, 0);
            this.labelAction.Name = "labelAction";
            this.labelAction.Size = new System.Drawing.Size(48, 23);
            this.labelAction.TabIndex = 5;
            this.labelAction.Text = "Action:";
            this.labelAction.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelActionText
            // 
            this.labelActionText.Location = new System.Drawing.Point(88, 0);
            this.labelActionText.Name = "labelActionText";
            this.labelActionText.Size = new System.Drawing.Size(336, 23);
            this.labelActionText.TabIndex = 6;
            this.labelActionText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxAction
            // 
            this.comboBoxAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAction.Items.AddRange(new object[] {
            "Install",
            "Upgrade"});
            this.comboBoxAction.Location = new System.Drawing.Point(88, 0);
            this.comboBoxAction.Name = "comboBoxAction";
            this.comboBoxAction.Size = new System.Drawing.Size(120, 21);
            this.comboBoxAction.TabIndex = 7;
            // 
            // MainStep
            // 
            this.Controls.Add(this.comboBoxAction);
            this.Controls.Add(this.labelActionText);
            this.Controls.Add(this.labelAction);
            this.Controls.Add(this.groupBoxSQLScriptOptions);
            this.Name = "MainStep";
            this.StepDescription = "Choose how you wish to configure EPiServer Mail™";
            this.StepTitle = "EPiServer Mail™";
            this.ShowStep += new EPiServer.Install.Wizard.ShowStepEventHandler(this.MainStep_ShowStep);
            this.Controls.SetChildIndex(this.groupBoxSQLScriptOptions, 0);
            this.Controls.SetChildIndex(this.labelAction, 0);
            this.Controls.SetChildIndex(this.labelActionText, 0);
            this.Controls.SetChildIndex(this.comboBoxAction, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.groupBoxSQLScriptOptions.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Raised by the wizard when this step is displayed; all detection and presetting happens
		/// here.
		/// </summary>
		private void MainStep_ShowStep(object sender, EPiServer.Install.Wizard.ShowStepEventArgs e)
		{

			// Detection runs only when the step is reached going forward or first shown. Coming
			// back keeps whatever the user already chose.
			if (e.Direction != BaseWizard.StepDirection.Back)
			{
				
				// The cast assumes the "sqlserver" step is a SelectSQLAndIISStep; its IISPath is
				// used below to locate the site's bin folder.
				EPiServer.Install.Wizard.Steps.SelectSQLAndIISStep sqlAndIISStep = ((EPiServer.Install.Wizard.Steps.SelectSQLAndIISStep)(Wizard.GetStep("sqlserver")));
				try
				{
					// check for table tblEPiServerMailMessage and compare version
					bool tableExists = DatabaseHelper.TableExists("tblEPiServerMailMessage");
					string dbVersion = DatabaseHelper.GetSetting("episervermail_version") as string;
					if (null == dbVersion || "" == dbVersion)
					{
						dbVersion = "3.0.0.0";
					}
					// Version parsing throws on a malformed string, and that exception is handled
					// by the catch below, which shows a message box.
					Version version = new Version(Closer.INSTALL_VERSION);
					Version dbVersionNumber = new Version(dbVersion);
					// Run sql script only when the database version is older than this release
					checkBoxRunScript.Enabled = (dbVersionNumber < version);
					// Three outcomes: the table exists and is older (forced upgrade), the table
					// exists and is current or newer (install selectable, script off), or there is
					// no table (fresh install).
					if (tableExists)
					{
						if (dbVersionNumber < version)
						{
							// The label and the combo box share the same position, so hiding the
							// combo box reveals the label text in its place.
							comboBoxAction.Visible = false; 
							labelActionText.Text = string.Format("Upgrade {0} to {1}.", dbVersion, Closer.INSTALL_VERSION);
							// The combo is hidden but its index still drives InstallationAction,
							// so this makes the property return Upgrade.
							comboBoxAction.SelectedIndex = 1; // upgrade
						}
						else
						{
							comboBoxAction.Visible = true;
							comboBoxAction.SelectedIndex = 0; // install
							checkBoxRunScript.Checked = false; 
						}
					}
					else
					{
						// The script box keeps its default checked state here, and its Enabled
						// value comes from the version comparison above.
						comboBoxAction.SelectedIndex = 0; // install
						comboBoxAction.Visible = false; 
						labelActionText.Text = "Complete Install";
					}
				}
				catch(Exception exception)
				{
					// After a failure the action selection is left as it was, and the script
					// option is enabled so the user can decide.
					MessageBox.Show(exception.Message, "Could not determine database state", MessageBoxButtons.OK, MessageBoxIcon.Error);                
					checkBoxRunScript.Enabled = true;
				}

				string siteRoot = sqlAndIISStep.IISPath;
				// All three paths are under the bin folder of the IIS path chosen in the sqlserver
				// step.
				string communityAssembly = System.IO.Path.Combine(siteRoot, @"bin\StarCommunity.Core.dll");
				string cmsAssemblyPath = System.IO.Path.Combine(sqlAndIISStep.IISPath, @"bin\EPiServer.dll");
				string assemblyPath2 = System.IO.Path.Combine(sqlAndIISStep.IISPath, @"bin\Bradezo.Licensing.dll");

				// Check assembly version of EPi CMS
                if (File.Exists(cmsAssemblyPath))
                {
                    Debug.LogInfo("Detected EPiServer.dll, checking version of assembly...");
                    try
                    {
                        // we load the assembly to get its version
                        Assembly cmsAssembly = Assembly.LoadFrom(cmsAssemblyPath);
                        // ToString(4) logs all four parts, for example 5.1.422.256.
                        Debug.LogInfoFormat("EPiServer.dll assembly version is {0}", cmsAssembly.GetName().Version.ToString(4));
						// The minimum is compared against the assembly version, not the file
						// version. A version below it only warns; the step still continues.
						if (cmsAssembly.GetName().Version < new Version("5.1.422.256"))
						{
							Debug.LogInfo("EPiServer.dll is incompatible with the installer");
							MessageBox.Show("EPiServer Mail requires EPiServer CMS SP2 to be installed.", "EPiServer CMS SP2 Required", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
                    }
					catch (BadImageFormatException){}
					catch (FileNotFoundException) { }
					catch (FileLoadException) { }
					catch (System.Security.SecurityException) { }
                }
                else
                {
                    Debug.LogInfo("EPiServer CMS not found.");
                    MessageBox.Show("EPiServer Mail requires EPiServer CMS to be installed.", "EPiServer CMS Required", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

				// Check file version of the licensing assembly
                if (File.Exists(assemblyPath2))
                {
                    Debug.LogInfo("Detected Bradezo.Licensing.dll, checking file version...");
                    // Load and version errors are swallowed, so an unreadable file skips the check
                    // without a message.
                    try
                    {
						// read the file version of the assembly
						FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assemblyPath2);
                        Debug.LogInfoFormat("Bradezo.Licensing.dll file version is {0}", fileVersionInfo.FileVersion);
                        if (new Version(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart) < new Version("5.1.422.257"))
                        {
							Debug.LogInfo("Bradezo.Licensing.dll is incompatible with the installer");
							MessageBox.Show("EPiServer Mail requires EPiServer Create+ License Hotfix to be installed.", "EPiServer Create+ License Hotfix Required", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
					}
					catch (BadImageFormatException) { }
					catch (FileNotFoundException) { }
					catch (FileLoadException) { }
					catch (System.Security.SecurityException) { }
				}
				else
				{
					// This is the same message as when EPiServer.dll is missing, shown here
					// because Bradezo.Licensing.dll is absent.
					Debug.LogInfo("EPiServer CMS not found.");
					MessageBox.Show("EPiServer Mail requires EPiServer CMS to be installed.", "EPiServer CMS Required", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}

                // Both integrations are preselected only when the community core assembly is
                // present in the site bin folder. The user can still clear either one.
                checkBoxStarCommunityIntegration.Checked = File.Exists(communityAssembly);
                // Both boxes use the same existence test, so they are always preset together;
                // going back to this step does not reset them.
                checkBoxStarCommunitySearchIntegration.Checked = File.Exists(communityAssembly);
			}
		}

    }
}
