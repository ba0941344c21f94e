// Stand-in for the install wizard host's InstallationAction.
namespace EPiServer.Install.Wizard
{
    public enum InstallationAction
    {
        Install,
        Upgrade
    }
}
