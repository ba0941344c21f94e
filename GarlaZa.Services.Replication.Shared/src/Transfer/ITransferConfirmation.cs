namespace GarlaZa.Services.Replication.Shared.Transfer
{
	using System;
	using System.Runtime.Remoting.Messaging;


	/// <summary>
	/// Defines methods for confirming progress at the transfering instance side.
	/// </summary>
	public interface ITransferConfirmation
	{
		void Progress(int percent);
		/// <summary>
		/// Under Remoting, callers of this method neither wait for it nor see its exceptions.
		/// </summary>
		[OneWay]
		void OneWayProgress(int percent);
		void Transfered();
	}
}
