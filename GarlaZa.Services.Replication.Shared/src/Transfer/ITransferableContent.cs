namespace GarlaZa.Services.Replication.Shared.Transfer
{
	/// <summary>
	/// Represents binary content that can be transfered in portions
	/// and according to transfer progress.
	/// </summary>
	public interface ITransferableContent
	{
		/// <summary>
		/// Each call continues after the previous portion, so the order of calls matters.
		/// </summary>
		byte[] GetNextPortion(int portionSize);
	}
}
