// Stand-in for the install wizard host's progress window (IProgressForm) and the overview list a closer
// returns (OverviewCollection of OverviewItem: a line and whether it is ticked).
using System.Collections.ObjectModel;

namespace EPiServer.Install.Wizard.Controls
{
    public interface IProgressForm
    {
        void SetProgress(int percent, string text);
    }

    public class OverviewCollection : Collection<OverviewItem>
    {
    }

    public class OverviewItem
    {
        public OverviewItem(string text, bool selected) {
            Text = text;
            Selected = selected;
        }

        public string Text { get; }

        public bool Selected { get; }
    }
}
