/*
 * A wizard step page that collects mail-sending settings in text boxes and exposes them through
 * read-only properties derived from that text. The broker name box is split at its first '@' into
 * a broker name and a host name, and the web site URL always gets a trailing slash. The validate
 * handler gathers every empty required box into one error message and cancels the step. When the
 * step is shown during an upgrade, it skips itself by moving on in the direction it was entered
 * from.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

using EPiServer.Install.Wizard;

namespace EPiServer.Install.BrireTro.Steps
{
	/// <summary>
	/// This step collects the mail settings.
	/// </summary>
	public class ConfigurationStep : BaseStep
	{
		#region Fields

		private GroupBox groupBoxWebOptions;
		private Label labelBrokerName;
		private Label labelFromAddress;
		private Label labelFromName;
		private Label labelWebSiteAddress;
		private Label labelMailServer;
		private TextBox textBoxBrokerName;
		private TextBox textBoxFromAddress;
		private TextBox textBoxFromName;
		private TextBox textBoxWebSiteURL;
		private TextBox textBoxMailServer;
		private TextBox textBoxBounceAddress;
		private Label labelBounceAddress;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.IContainer components;

		#endregion

		/// <summary>
		/// Create a new instance of ConfigurationStep
		/// </summary>
		public ConfigurationStep()
		{
			InitializeComponent();

		}

		#region Properties

		public string BrokerName
		{
			get 
			{ 
				if(textBoxBrokerName.Text.Contains("@"))
					return textBoxBrokerName.Text.Substring(0, textBoxBrokerName.Text.IndexOf('@'));
				else
					return textBoxBrokerName.Text;
			}
		}

        public string BrokerHostName
        {
            get 
            { 
                if(textBoxBrokerName.Text.Contains("@"))
                    return textBoxBrokerName.Text.Substring(textBoxBrokerName.Text.IndexOf('@') + 1);
                else
                    return null;
            }
        }

        public string FromAddress
		{
			get { return textBoxFromAddress.Text; }
		}

		public string FromName
		{
			get { return textBoxFromName.Text; }
		}

		public string WebSiteURL
		{
			get 
			{ 
				if (textBoxWebSiteURL.Text.EndsWith(@"/"))
				{
					return textBoxWebSiteURL.Text;
				}
				else
				{
					return textBoxWebSiteURL.Text + @"/";
				} 
			}
		}

		public string MailServer
		{
			get { return textBoxMailServer.Text; }
		}

		public string TechnicalAddress
		{
			get { return textBoxBounceAddress.Text; }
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
			this.groupBoxWebOptions = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxBounceAddress = new System.Windows.Forms.TextBox();
			this.labelBounceAddress = new System.Windows.Forms.Label();
			this.textBoxMailServer = new System.Windows.Forms.TextBox();
			this.textBoxWebSiteURL = new System.Windows.Forms.TextBox();
			this.textBoxFromName = new System.Windows.Forms.TextBox();
			this.textBoxFromAddress = new System.Windows.Forms.TextBox();
			this.textBoxBrokerName = new System.Windows.Forms.TextBox();
			this.labelMailServer = new System.Windows.Forms.Label();
			this.labelWebSiteAddress = new System.Windows.Forms.Label();
			this.labelFromName = new System.Windows.Forms.Label();
			this.labelFromAddress = new System.Windows.Forms.Label();
			this.labelBrokerName = new System.Windows.Forms.Label();
			this.groupBoxWebOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// Description
			// 
			this.Description.Text = "Choose how you wish to configure EPiServer Mail™";
			// 
			// groupBoxWebOptions
			// 
			this.groupBoxWebOptions.Controls.Add(this.label1);
			this.groupBoxWebOptions.Controls.Add(this.textBoxBounceAddress);
			this.groupBoxWebOptions.Controls.Add(this.labelBounceAddress);
			this.groupBoxWebOptions.Controls.Add(this.textBoxMailServer);
			this.groupBoxWebOptions.Controls.Add(this.textBoxWebSiteURL);
			this.groupBoxWebOptions.Controls.Add(this.textBoxFromName);
			this.groupBoxWebOptions.Controls.Add(this.textBoxFromAddress);
			this.groupBoxWebOptions.Controls.Add(this.textBoxBrokerName);
			this.groupBoxWebOptions.Controls.Add(this.labelMailServer);
			this.groupBoxWebOptions.Controls.Add(this.labelWebSiteAddress);
			this.groupBoxWebOptions.Controls.Add(this.labelFromName);
			this.groupBoxWebOptions.Controls.Add(this.labelFromAddress);
			this.groupBoxWebOptions.Controls.Add(this.labelBrokerName);
			this.groupBoxWebOptions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxWebOptions.Location = new System.Drawing.Point(40, 8);
			this.groupBoxWebOptions.Name = "groupBoxWebOptions";
			this.groupBoxWebOptions.Size = new System.Drawing.Size(392, 197);
			this.groupBoxWebOptions.TabIndex = 4;
			this.groupBoxWebOptions.TabStop = false;
			this.groupBoxWebOptions.Text = "Options";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(107, 39);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(244, 27);
			this.label1.TabIndex = 13;
			this.label1.Text = "Existing customers: Enter your broker name. \r\nNew customers: Leave broker name e" +
				"mpty.";
			// 
			// textBoxBounceAddress
			// 
			this.textBoxBounceAddress.Location = new System.Drawing.Point(110, 165);
			this.textBoxBounceAddress.Name = "textBoxBounceAddress";
			this.textBoxBounceAddress.Size = new System.Drawing.Size(274, 20);
			this.textBoxBounceAddress.TabIndex = 8;
			this.textBoxBounceAddress.Text = "webmaster@example.com";
			// 
			// labelBounceAddress
			// 
			this.labelBounceAddress.Location = new System.Drawing.Point(8, 165);
			this.labelBounceAddress.Name = "labelBounceAddress";
			this.labelBounceAddress.Size = new System.Drawing.Size(107, 24);
			this.labelBounceAddress.TabIndex = 12;
			this.labelBounceAddress.Text = "Technical Address:";
			this.labelBounceAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxMailServer
			// 
			this.textBoxMailServer.Location = new System.Drawing.Point(110, 141);
			this.textBoxMailServer.Name = "textBoxMailServer";
			this.textBoxMailServer.Size = new System.Drawing.Size(274, 20);
			this.textBoxMailServer.TabIndex = 6;
			// 
			// textBoxWebSiteURL
			// 
			this.textBoxWebSiteURL.Location = new System.Drawing.Point(110, 117);
			this.textBoxWebSiteURL.Name = "textBoxWebSiteURL";
			this.textBoxWebSiteURL.Size = new System.Drawing.Size(274, 20);
			this.textBoxWebSiteURL.TabIndex = 5;
			this.textBoxWebSiteURL.Text = "http://";
			// 
			// textBoxFromName
			// 
			this.textBoxFromName.Location = new System.Drawing.Point(110, 93);
			this.textBoxFromName.Name = "textBoxFromName";
			this.textBoxFromName.Size = new System.Drawing.Size(274, 20);
			this.textBoxFromName.TabIndex = 4;
			this.textBoxFromName.Text = "EPiServer Mail";
			// 
			// textBoxFromAddress
			// 
			this.textBoxFromAddress.Location = new System.Drawing.Point(110, 69);
			this.textBoxFromAddress.Name = "textBoxFromAddress";
			this.textBoxFromAddress.Size = new System.Drawing.Size(274, 20);
			this.textBoxFromAddress.TabIndex = 3;
			this.textBoxFromAddress.Text = "noreply@example.com";
			// 
			// textBoxBrokerName
			// 
			this.textBoxBrokerName.Location = new System.Drawing.Point(110, 16);
			this.textBoxBrokerName.Name = "textBoxBrokerName";
			this.textBoxBrokerName.Size = new System.Drawing.Size(274, 20);
			this.textBoxBrokerName.TabIndex = 2;
			// 
			// labelMailServer
			// 
			this.labelMailServer.Location = new System.Drawing.Point(8, 141);
			this.labelMailServer.Name = "labelMailServer";
			this.labelMailServer.Size = new System.Drawing.Size(107, 25);
			this.labelMailServer.TabIndex = 4;
			this.labelMailServer.Text = "Mail Server (SMTP):";
			this.labelMailServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelWebSiteAddress
			// 
			this.labelWebSiteAddress.Location = new System.Drawing.Point(8, 117);
			this.labelWebSiteAddress.Name = "labelWebSiteAddress";
			this.labelWebSiteAddress.Size = new System.Drawing.Size(96, 25);
			this.labelWebSiteAddress.TabIndex = 3;
			this.labelWebSiteAddress.Text = "Web Site URL:";
			this.labelWebSiteAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelFromName
			// 
			this.labelFromName.Location = new System.Drawing.Point(8, 93);
			this.labelFromName.Name = "labelFromName";
			this.labelFromName.Size = new System.Drawing.Size(96, 25);
			this.labelFromName.TabIndex = 2;
			this.labelFromName.Text = "From Name:";
			this.labelFromName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelFromAddress
			// 
			this.labelFromAddress.Location = new System.Drawing.Point(8, 69);
			this.labelFromAddress.Name = "labelFromAddress";
			this.labelFromAddress.Size = new System.Drawing.Size(96, 25);
			this.labelFromAddress.TabIndex = 1;
			this.labelFromAddress.Text = "From Address:";
			this.labelFromAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelBrokerName
			// 
			this.labelBrokerName.Location = new System.Drawing.Point(8, 16);
			this.labelBrokerName.Name = "labelBrokerName";
			this.labelBrokerName.Size = new System.Drawing.Size(96, 23);
			this.labelBrokerName.TabIndex = 0;
			this.labelBrokerName.Text = "Broker Name:";
			this.labelBrokerName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ConfigurationStep
			// 
			this.Controls.Add(this.groupBoxWebOptions);
			this.Name = "ConfigurationStep";
			this.Size = new System.Drawing.Size(472, 280);
			this.StepDescription = "Choose how you wish to configure EPiServer Mail™";
			this.StepTitle = "EPiServer Mail™";
			this.ShowStep += new EPiServer.Install.Wizard.ShowStepEventHandler(this.ConfigurationStep_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigurationStep_ValidateStep);
			this.Controls.SetChildIndex(this.groupBoxWebOptions, 0);
			this.Controls.SetChildIndex(this.Description, 0);
			this.groupBoxWebOptions.ResumeLayout(false);
			this.groupBoxWebOptions.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// The broker name is not checked here because it may be left empty. Only exactly empty
		/// text counts as missing, so whitespace passes.
		/// </summary>
		private void ConfigurationStep_ValidateStep(object sender, CancelEventArgs e)
		{
			StringBuilder missingItems = new StringBuilder();
			if (textBoxFromAddress.Text == "")
			{
				missingItems.Append(Environment.NewLine + "From Address");
			}
			if (textBoxFromName.Text == "")
			{
				missingItems.Append(Environment.NewLine + "From Name");
			}
			if (textBoxMailServer.Text == "")
			{
				missingItems.Append(Environment.NewLine + "Mail Server");
			}
			if (textBoxWebSiteURL.Text == "")
			{
				missingItems.Append(Environment.NewLine + "Web Site URL");
			}
			if (textBoxBounceAddress.Text == "")
			{
				missingItems.Append(Environment.NewLine + "Technical bounce address");
			}
			if (missingItems.Length > 0)
			{
				MessageBox.Show("Please enter the following to continue:" + Environment.NewLine + missingItems.ToString(), "Missing Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Cancelling keeps the wizard on this step until the listed boxes are filled.
				e.Cancel = true;
			}
		}

		#endregion

		/// <summary>
		/// The install action is read from the step registered as "sm_main". On an upgrade with
		/// neither Back nor Forward as the direction, the step stays visible.
		/// </summary>
		private void ConfigurationStep_ShowStep(object sender, ShowStepEventArgs e)
		{
			MainStep mainStep = ((MainStep)(this.Wizard.GetStep("sm_main")));

			if (mainStep.InstallationAction == InstallationAction.Upgrade)
			{
				// do not show this step, existing information will be used
				// move next or back depending on direction
				if (e.Direction == BaseWizard.StepDirection.Back)
				{
					Wizard.MoveBack();
				}
				else if (e.Direction == BaseWizard.StepDirection.Forward)
				{
					Wizard.MoveNext();
				}
			}
		}

    }
}
