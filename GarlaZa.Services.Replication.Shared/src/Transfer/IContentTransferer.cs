namespace GarlaZa.Services.Replication.Shared.Transfer
{
	/// <summary>
	/// Represents methods for transfering binary content to another side.
	/// </summary>
	public interface IContentTransferer
	{
		/// <summary>
		/// Because totalSize is an int, content is capped at int.MaxValue bytes.
		/// </summary>
		void TransferContent(ITransferableContent content, int totalSize, ITransferConfirmation confirmation);
	}
}
