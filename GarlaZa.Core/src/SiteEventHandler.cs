namespace GarlaZa.Core
{
	/// <summary>
	/// Site event handler delegate.
	/// </summary>
	public delegate void SiteEventHandler(SiteEventArgs args);
}
