// Stand-in for the install wizard host's BaseStep (a user control with a Description label, titles, its
// wizard and the ShowStep/ValidateStep events) and its ShowStepEventHandler/ShowStepEventArgs.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EPiServer.Install.Wizard
{
    public delegate void ShowStepEventHandler(object sender, ShowStepEventArgs e);

    public class ShowStepEventArgs : EventArgs
    {
        public ShowStepEventArgs(BaseWizard.StepDirection direction) {
            Direction = direction;
        }

        public BaseWizard.StepDirection Direction { get; }
    }

    public class BaseStep : UserControl
    {
        protected Label Description;

        public BaseStep() {
            Description = new Label();
            Controls.Add(Description);
        }

        public string StepTitle { get; set; }

        public string StepDescription { get; set; }

        public BaseWizard Wizard { get; internal set; }

        public event ShowStepEventHandler ShowStep;

        public event CancelEventHandler ValidateStep;

        internal void RaiseShowStep(BaseWizard.StepDirection direction) {
            if (ShowStep != null)
                ShowStep(this, new ShowStepEventArgs(direction));
        }

        internal bool RaiseValidateStep() {
            CancelEventArgs e = new CancelEventArgs();
            if (ValidateStep != null)
                ValidateStep(this, e);
            return !e.Cancel;
        }
    }
}
