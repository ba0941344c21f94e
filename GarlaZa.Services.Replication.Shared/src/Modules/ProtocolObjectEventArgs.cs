/*
 * Event data carrying one ProtocolObject, exposed as ReplicationRequest and fixed at construction.
 */
namespace GarlaZa.Services.Replication.Shared.Modules
{
	using System;


	public class ProtocolObjectEventArgs : EventArgs
	{
		private ProtocolObject m_request;

		public ProtocolObjectEventArgs(ProtocolObject request)
		{
			m_request = request;
		}

		public ProtocolObject ReplicationRequest
		{
			get { return m_request; }
		}
	}
}
