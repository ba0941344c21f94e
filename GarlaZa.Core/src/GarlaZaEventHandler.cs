namespace GarlaZa.Core
{
	/// <summary>
	/// Event handler delegate.
	/// </summary>
	public delegate void GarlaZaEventHandler(string sender, GarlaZaEventArgs e);
}
