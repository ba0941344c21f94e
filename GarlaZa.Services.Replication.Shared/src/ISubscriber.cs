namespace GarlaZa.Services.Replication.Shared
{
	using System;
	using GarlaZa.Services.Replication.Shared.Modules;


	/// <summary>
	/// Represents main logic of a replication subscriber.
	/// Provides methods for subscribe and unsubscribe.
	/// Provides series of events according diferent kind of requests.
	/// </summary>
	public interface ISubscriber
	{
		string Name
		{ get; }
		string Instance
		{ get; }
		Guid ID
		{ get; }
		void HandleReplicationRequest(FileRenameRequest request);
		void HandleReplicationRequest(FileReplicationRequest request);
		void HandleReplicationRequest(CacheReplicationRequest request);
		/// <summary>
		/// Unlike the other overloads, this one receives a protocol object response rather than a
		/// replication request.
		/// </summary>
		void HandleReplicationRequest(ProtocolObject response);
		/// <summary>
		/// There is one event per request kind, matching the handler overloads above.
		/// </summary>
		event ProtocolObjectReplicationEventHandler ProtocolObjectReplicationNotification;
		event CacheReplicationEventHandler CacheReplicationNotification;
		event FileReplicationEventHandler FileReplicationNotification;
		event FileRenameEventHandler FileRenameNotification;
	}
}
