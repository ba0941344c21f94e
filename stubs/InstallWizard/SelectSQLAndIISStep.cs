// Stand-in for the install wizard host's own first step, where the user chooses the database and the
// site: here only the site folder, IISPath (the database is DatabaseHelper.ConnectionString).
namespace EPiServer.Install.Wizard.Steps
{
    public class SelectSQLAndIISStep : BaseStep
    {
        public string IISPath { get; set; }
    }
}
