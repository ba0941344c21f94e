namespace GarlaZa.Services.Replication.Shared
{
	using GarlaZa.Services.Replication.Shared.Modules;


	/// <summary>
	/// Defines methods for handling replication requests.
	/// This kind of methods responsible for implementation of all replication logic.
	/// </summary>
	public interface IRequestHandler
	{
		#region Diagnostic methods
		void Ping();
		#endregion
		#region One-way calls. Responsible for putting replication requests to the queue.
		/// <summary>
		/// Each overload only queues the request. Replication happens later, so a return does not
		/// mean the copy is done.
		/// </summary>
		void EnqueueForReplication(FileRenameRequest request);
		void EnqueueForReplication(FileReplicationRequest request);
		void EnqueueForReplication(CacheReplicationRequest request);
		#endregion
		#region Request-response calls
		object RequestProtocolObject(ProtocolObject request);
		object RespondProtocolObject(ProtocolObject response);
		#endregion
		#region Subscribe and notification mechanism
		void Subscribe(ISubscriber subscriber);
		void EndSubscription();
		/// <summary>
		/// Lets a subscriber collect the requests it missed.
		/// </summary>
		IReplicationRequest[] GetMissedReplicationRequests();
		#endregion
	}
}
