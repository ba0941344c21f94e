/*
 * Declares a callback type that returns two integer counts through out parameters.
 */
namespace GarlaZa.Core.Licensing
{
    /// <summary>
    /// Any method bound to this must assign both numSites and numUsers before returning.
    /// </summary>
    public delegate void LicenseValidationGetter(out int numSites, out int numUsers);
}
