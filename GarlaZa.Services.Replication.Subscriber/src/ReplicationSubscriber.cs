using System;

using GarlaZa.Services.Replication.Shared;
using GarlaZa.Services.Replication.Shared.Modules;

namespace GarlaZa.Services.Replication.Subscriber
{
	/// <summary>
	/// This subscriber as the replication service sees it: the service calls it back over .NET
	/// Remoting with the other subscribers' requests, and each request raises its event.
	/// </summary>
	public class ReplicationSubscriber : MarshalByRefObject, ISubscriber
	{
		private string m_name;
		private string m_instance;
		private Guid   m_id = Guid.NewGuid();

		public ReplicationSubscriber(string name, string instance)
		{
			m_name     = name;
			m_instance = instance;
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Instance
		{
			get { return m_instance; }
		}

		public Guid ID
		{
			get { return m_id; }
		}

		/// <summary>
		/// The service holds this object for as long as the subscription lasts.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void HandleReplicationRequest(FileRenameRequest request)
		{
			if (FileRenameNotification != null)
			{
				FileRenameNotification(new FileRenameEventArgs(request));
			}
		}

		public void HandleReplicationRequest(FileReplicationRequest request)
		{
			if (FileReplicationNotification != null)
			{
				FileReplicationNotification(new FileReplicationEventArgs(request));
			}
		}

		public void HandleReplicationRequest(CacheReplicationRequest request)
		{
			if (CacheReplicationNotification != null)
			{
				CacheReplicationNotification(new CacheReplicationEventArgs(request));
			}
		}

		public void HandleReplicationRequest(ProtocolObject response)
		{
			if (ProtocolObjectReplicationNotification != null)
			{
				ProtocolObjectReplicationNotification(new ProtocolObjectEventArgs(response));
			}
		}

		public event ProtocolObjectReplicationEventHandler ProtocolObjectReplicationNotification;
		public event CacheReplicationEventHandler          CacheReplicationNotification;
		public event FileReplicationEventHandler           FileReplicationNotification;
		public event FileRenameEventHandler                FileRenameNotification;
	}
}
