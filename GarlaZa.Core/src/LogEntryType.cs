namespace GarlaZa.Core
{
	/// <summary>
	/// Event log entry type.
	/// </summary>
	public enum LogEntryType
	{
		/// <summary>
		/// Error entry.
		/// </summary>
		Error=1, 
		/// <summary>
		/// Warning entry.
		/// </summary>
		Warning=2, 
		/// <summary>
		/// Information entry.
		/// </summary>
		Information=4
	}
}
