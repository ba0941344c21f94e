/*
 * Defines the handlers and event data for cache replication, file replication and file rename
 * events, plus the exception for a duplicate subscription. Each args class wraps one request given
 * to its constructor and exposes it read-only. Unlike EventHandler, these delegates take only the
 * args and no sender.
 */
namespace GarlaZa.Services.Replication.Shared
{
	using System;


	public delegate void CacheReplicationEventHandler(CacheReplicationEventArgs args);
	public delegate void FileReplicationEventHandler(FileReplicationEventArgs args);
	public delegate void FileRenameEventHandler(FileRenameEventArgs args);

	public class CacheReplicationEventArgs : EventArgs
	{
		private CacheReplicationRequest m_request;

		public CacheReplicationEventArgs(CacheReplicationRequest request)
		{
			m_request = request;
		}

		public CacheReplicationRequest ReplicationRequest
		{
			get { return m_request; }
		}
	}

	public class FileReplicationEventArgs : EventArgs
	{
		private FileReplicationRequest m_request;

		public FileReplicationEventArgs(FileReplicationRequest request)
		{
			m_request = request;
		}

		public FileReplicationRequest ReplicationRequest
		{
			get { return m_request; }
		}
	}

	public class FileRenameEventArgs : EventArgs
	{
		private FileRenameRequest m_request;

		public FileRenameEventArgs(FileRenameRequest request)
		{
			m_request = request;
		}

		public FileRenameRequest RenameRequest
		{
			get { return m_request; }
		}
	}

	/// <summary>
	/// Thrown by the replication service when a subscriber with the same name and instance is
	/// already subscribed.
	/// </summary>
	[Serializable]
	public class AlreadySubscribedException : Exception
	{
		/// <summary>
		/// The message is fixed; the name and instance of the duplicate subscriber are not
		/// included.
		/// </summary>
		public AlreadySubscribedException() : base("The subscriber is already subscribed.")
		{
		}

		/// <summary>
		/// This serialization constructor pairs with [Serializable], so the exception can be
		/// rebuilt after crossing a serialization boundary.
		/// </summary>
		protected AlreadySubscribedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
