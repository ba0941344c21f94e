namespace GarlaZa.Core.Licensing
{
	/// <summary>
	/// Get environment information delegate
	/// </summary>
	public delegate int LicenseEnvironmentInformationGetter();
}
