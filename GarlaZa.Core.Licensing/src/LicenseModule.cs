namespace GarlaZa.Core.Licensing
{
    /// <summary>
    /// Sites counts passed to LicenseProvider.Validate(numSites, numUsers) by modules that add
    /// something other than a site.
    /// </summary>
    public static class LicenseModule
    {
        public const int ADD_USER = 0;
    }
}
