// Does the wizard host's part for the mail plug-in, on the stand-in host: registers the steps, moves on
// through them as the user would (ShowStep, ValidateStep), shows the overview and calls Execute.
// Usage: InstallExample <site folder> <web site URL> <SMTP server> [MariaDB connection string]
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using EPiServer.Install.BrireTro;
using EPiServer.Install.BrireTro.Steps;
using EPiServer.Install.Wizard;
using EPiServer.Install.Wizard.Controls;
using EPiServer.Install.Wizard.Data;
using EPiServer.Install.Wizard.Steps;

class Program : IProgressForm
{
    [STAThread]
    static int Main(string[] args)
    {
        DatabaseHelper.ConnectionString = args.Length > 3 ? args[3] : "Server=127.0.0.1;Database=garlaza;User ID=garlaza;Password=garlaza";

        // Nobody watches the (virtual) screen: each message box is answered as Enter would, and its title printed.
        Timer answer = new Timer { Interval = 200 };
        answer.Tick += delegate {
            foreach (Form form in new ArrayList(Application.OpenForms))
                if (form.Modal)
                {
                    Console.WriteLine("[" + form.Text + "] OK");
                    form.DialogResult = DialogResult.OK;
                }
        };
        answer.Start();

        BaseWizard wizard = new BaseWizard();
        wizard.AddStep("sqlserver", new SelectSQLAndIISStep { IISPath = Path.GetFullPath(args[0]) });
        wizard.AddStep("sm_main", new MainStep());
        wizard.AddStep("sm_config", new ConfigurationStep());
        // What the user types into the configuration step; the other fields keep their defaults.
        wizard.GetStep("sm_config").Controls.Find("textBoxWebSiteURL", true)[0].Text = args[1];
        wizard.GetStep("sm_config").Controls.Find("textBoxMailServer", true)[0].Text = args[2];

        wizard.MoveNext();
        while (wizard.CurrentStep != null)
            if (!wizard.Next())
                return 1;

        Closer closer = new Closer(wizard);
        foreach (OverviewItem item in closer.GetOverview())
            Console.WriteLine((item.Selected ? "[x] " : "[ ] ") + item.Text);
        string setupFolder = Path.GetDirectoryName(ResourceHandler.GetSetupResourcePath("em4300"));
        try
        {
            closer.Execute(null, new Program());
        }
        finally
        {
            if (Directory.Exists(setupFolder))
                Directory.Delete(setupFolder, true);
        }
        return 0;
    }

    public void SetProgress(int percent, string text)
    {
        Console.WriteLine("{0,3}% {1}", percent, text);
    }
}
