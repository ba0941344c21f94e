// Stand-in for the install wizard host's BaseWizard: the steps by key (GetStep), MoveNext, MoveBack and
// StepDirection that the plug-ins call, plus what the host's own window does with them: AddStep,
// CurrentStep and Next (the Next button: the shown step's ValidateStep, then MoveNext).
using System.Collections.Generic;

namespace EPiServer.Install.Wizard
{
    public class BaseWizard
    {
        public enum StepDirection { Back, Forward }

        private readonly List<BaseStep> m_steps = new List<BaseStep>();
        private readonly Dictionary<string, BaseStep> m_keys = new Dictionary<string, BaseStep>();
        private int m_current = -1;

        public void AddStep(string key, BaseStep step) {
            step.Wizard = this;
            m_steps.Add(step);
            m_keys.Add(key, step);
        }

        public BaseStep GetStep(string key) {
            return m_keys[key];
        }

        /// <summary>
        /// The step shown; null before the first MoveNext and after the last step.
        /// </summary>
        public BaseStep CurrentStep {
            get { return m_current >= 0 && m_current < m_steps.Count ? m_steps[m_current] : null; }
        }

        /// <summary>
        /// Moves on unless the shown step's ValidateStep cancels; false when it does.
        /// </summary>
        public bool Next() {
            if (CurrentStep != null && !CurrentStep.RaiseValidateStep())
                return false;
            MoveNext();
            return true;
        }

        public void MoveNext() {
            if (m_current < m_steps.Count)
                m_current++;
            if (CurrentStep != null)
                CurrentStep.RaiseShowStep(StepDirection.Forward);
        }

        public void MoveBack() {
            if (m_current > 0) {
                m_current--;
                CurrentStep.RaiseShowStep(StepDirection.Back);
            }
        }
    }
}
