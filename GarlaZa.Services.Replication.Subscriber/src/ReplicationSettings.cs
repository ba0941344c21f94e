/*
 * Immutable subscriber configuration. The base class holds the subscriber and instance names. The
 * file variant adds the host and port of the remote replication service. All values are fixed at
 * construction and only read afterwards.
 */
namespace GarlaZa.Services.Replication.Subscriber
{
	public class ReplicationSettings
	{
		private string m_subscriberName;
		private string m_instanceName;

		public ReplicationSettings(string subscriberName, string instanceName)
		{
			m_subscriberName = subscriberName;
			m_instanceName   = instanceName;
		}

		public string SubscriberName
		{
			get { return m_subscriberName; }
		}

		public string InstanceName
		{
			get { return m_instanceName; }
		}
	}


	public class FileReplicationSettings : ReplicationSettings
	{
		private string m_address;
		private int    m_port;

		/// <summary>
		/// The address and port are joined into the tcp URL of the RequestHandler proxy when file
		/// replication starts.
		/// </summary>
		public FileReplicationSettings(string subscriberName, string instanceName, string remoteServerAddress, int remoteServerPort) : base(subscriberName, instanceName)
		{
			m_address = remoteServerAddress;
			m_port    = remoteServerPort;
		}

		public string ServerAddress
		{
			get { return m_address; }
		}

		public int ServerPort
		{
			get { return m_port; }
		}
	}
}
