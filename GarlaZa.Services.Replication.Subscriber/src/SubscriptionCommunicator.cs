/*
 * Connects a subscriber to replication in two independent ways. Cache keys travel as UDP datagrams
 * sent to a broadcast address on two ports, and a background receive loop turns datagrams from
 * other subscribers into CacheReplicationNotification events. File, rename and protocol-object
 * requests go through a .NET Remoting proxy to the replication service, which calls back through a
 * ReplicationSubscriber whose events are filtered here and raised again. While the service is
 * unreachable, m_retrying is set and one retry thread resubscribes every 10 seconds. Meanwhile
 * file requests wait in m_disconnectedQueue, and each successful subscribe starts a thread that
 * flushes that queue and replays what was missed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using GarlaZa.Services.Replication.Shared;
using GarlaZa.Services.Replication.Shared.Modules;

namespace GarlaZa.Services.Replication.Subscriber
{
	public class CacheReplicationSettings : ReplicationSettings
	{
		private int    m_subscriberPort;
		private int  m_altSubscriberPort;
		private string m_broadcastAddress;
		/// <summary>
		/// A zero in either port leaves cache replication switched off, because
		/// StartCacheReplication then creates no socket.
		/// </summary>
		public CacheReplicationSettings(string subscriberName, string instanceName, int subscriberPort, int altSubscriberPort, string broadcastAddress) : base(subscriberName, instanceName)
		{
			m_subscriberPort  = subscriberPort;
			m_altSubscriberPort = altSubscriberPort;
			m_broadcastAddress = broadcastAddress;
		}

		public int SubscriberPort
		{
			get { return m_subscriberPort; }
		}

		public int AlternateSubscriberPort
		{
			get { return m_altSubscriberPort; }
		}
		
		public string BroadcastAddress
		{
			get { return m_broadcastAddress; }
		}
	}

	public class SubscriptionCommunicator
	{
		/// <summary>
		/// Synchronized because callers add to it while the missed-request thread peeks and
		/// dequeues from it on another thread.
		/// </summary>
		private Queue m_disconnectedQueue = Queue.Synchronized( new Queue() );

		#region Cache Replication

		private static SubscriptionCommunicator m_communicator;
		public SubscriptionCommunicator()
		{
		}

		/// <summary>
		/// Every cache datagram is read into this single buffer, so one datagram can be at most
		/// 4096 bytes. The receives never overlap, because each one is started only after the
		/// previous one has ended.
		/// </summary>
		private byte[] m_cacheBuff = new byte[4096];
		private IRequestHandler m_requestHandler;
		private ISubscriber     m_subscriber;
		private IPEndPoint      m_cacheEndPoint, m_altCacheEndPoint;
		private EndPoint        m_cacheReceiveEndPoint;
		private Socket          m_cacheSocket;
		private EndPoint        m_endPoint;
		private FileReplicationSettings  m_fileReplicationSettings;
		private CacheReplicationSettings m_cacheReplicationSettings;

		public void StartCacheReplication(CacheReplicationSettings settings)
		{
			// The settings are stored even when they are null or a port is zero.
			// EnqueueForReplication checks only for null and then skips sending because
			// m_cacheSocket stays null.
			m_cacheReplicationSettings = settings;
			if (settings != null && settings.SubscriberPort != 0 && settings.AlternateSubscriberPort != 0)
			{
				m_cacheSocket  = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				m_cacheEndPoint = new IPEndPoint( IPAddress.Parse(settings.BroadcastAddress), settings.SubscriberPort);
				m_altCacheEndPoint = new IPEndPoint( IPAddress.Parse(settings.BroadcastAddress), settings.AlternateSubscriberPort);

				m_cacheSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
				m_cacheSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 64 * 1024);
				m_cacheSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 64 * 1024);
				// This call blocks until one of the two ports binds, so StartCacheReplication does
				// not return before then.
				BindSocket();
				SetupCacheDatagramReceive();
			}
		}

		/// <summary>
		/// Tries the primary port, then the alternate port, every 200 ms with no limit. Two
		/// processes on one host can then both listen, since senders always send to both ports.
		/// </summary>
		private void BindSocket()
		{
			while (true)
			{
				if (BindPrimarySocket())
				{
					WriteLogEntry("Successfully bound to primary cache socket.", EventLogEntryType.Information);
					return;
				}

				if (BindAlternateSocket())
				{
					WriteLogEntry("Successfully bound to alternate cache socket.", EventLogEntryType.Information);
					return;
				}

				Thread.Sleep(200);
			}
		}

		private bool BindPrimarySocket()
		{
			try
			{
				m_cacheReceiveEndPoint = new IPEndPoint(IPAddress.Any, m_cacheReplicationSettings.SubscriberPort);
				m_cacheSocket.Bind(m_cacheReceiveEndPoint);
				return true;
			}
			catch (Exception e)
			{
				WriteLogEntry("Failed to bind primary cache socket: " + e.Message + " " + e.StackTrace, EventLogEntryType.Warning);
			}

			return false;
		}

		private bool BindAlternateSocket()
		{
			try
			{
				m_cacheReceiveEndPoint = new IPEndPoint(IPAddress.Any, m_cacheReplicationSettings.AlternateSubscriberPort);
				m_cacheSocket.Bind(m_cacheReceiveEndPoint);
				return true;
			}
			catch (Exception e)
			{
				WriteLogEntry("Failed to bind alternate cache socket: " + e.Message + " " + e.StackTrace, EventLogEntryType.Warning);
			}

			return false;
		}

		private void SetupCacheDatagramReceive()
		{
			m_endPoint = new IPEndPoint(IPAddress.Any, 0);
			// m_endPoint is passed by ref and overwritten with the sender's address when the
			// receive completes. It is reset here before every receive.
			m_cacheSocket.BeginReceiveFrom(m_cacheBuff, 0, m_cacheBuff.Length, SocketFlags.None, ref m_endPoint, new AsyncCallback(this.OnReceiveCacheDatagram), null);
		}

		private void OnReceiveCacheDatagram(IAsyncResult ar)
		{
			try
			{
				// GetCacheKey throws on a malformed packet. The catch below only logs it, and the
				// receive is started again either way, so one bad datagram does not stop
				// listening.
				int received = m_cacheSocket.EndReceiveFrom(ar, ref m_endPoint);
				string key = GetCacheKey(m_cacheBuff, received);
				if (key != null)
				{
					this.HandleCacheReplicationNotification(new CacheReplicationEventArgs(new CacheReplicationRequest(key)));
				}
			}
			catch (Exception e)
			{
				WriteLogEntry("Failed to receive Cache Datagram: " + e.Message + " " + e.StackTrace, EventLogEntryType.Warning);
			}

			try
			{
				SetupCacheDatagramReceive();
			}
			catch (Exception e)
			{
				WriteLogEntry("Failed to setup asynchronous receive: " + e.Message + " " + e.StackTrace, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Cache keys bypass the Remoting service and the disconnected queue. They are sent once to
		/// each port, and a failed send is logged, not retried.
		/// </summary>
		public void EnqueueForReplication(CacheReplicationRequest request)
		{
			if (m_cacheReplicationSettings == null)
			{
				return;
			}

			try
			{
				byte[] buff = GetCacheDatagram(request.Key);

				if (m_cacheSocket != null)
				{
					m_cacheSocket.SendTo(buff, m_cacheEndPoint);
					m_cacheSocket.SendTo(buff, m_altCacheEndPoint);
				}
			}
			catch (Exception e)
			{
				WriteLogEntry("Failed to send Cache Datagram: " + e.Message + "|" + e.StackTrace, EventLogEntryType.Warning);
			}
		}

		private byte[] GetCacheDatagram(string key)
		{
			// The datagram text is "CRQ10 ", the sender's subscriber name, a newline, then the
			// key. The sender tags itself so that it can ignore its own broadcast on receipt.
			return Encoding.Default.GetBytes("CRQ10 " + m_cacheReplicationSettings.SubscriberName + Environment.NewLine + key);
		}

		private string GetCacheKey(byte[] buff, int received)
		{
			string message = Encoding.Default.GetString(buff, 0, received);
			if (!message.StartsWith("CRQ10") || message.IndexOf(Environment.NewLine) < 0)
			{
				throw new Exception("Invalid Cache Packet, Expected Version 1.0 but got:" + Environment.NewLine + message);
			}

			// For example, with "CRQ10 web1", then a newline, then "user:42": the first space is
			// at 5 and the newline at 10. The name is then Substring(6, 4) = "web1", and the key
			// is everything after the newline, "user:42".
			int beginSubscriberName = message.IndexOf(" ");
			int endSubscriberName   = message.IndexOf(Environment.NewLine);
			int beginKey            = endSubscriberName + Environment.NewLine.Length;

			string subscriberName = message.Substring(beginSubscriberName + 1, endSubscriberName - (beginSubscriberName + 1));
			string key = message.Substring(beginKey);

			// If this replication is coming from the same subscriber this subscriber should not replicate from it
			// This is done for throughput reasons and is completely safe.
			if (subscriberName == m_cacheReplicationSettings.SubscriberName)
			{
				return null;
			}

			return key;
		}

		private void HandleCacheReplicationNotification(CacheReplicationEventArgs args)
		{
			if (CacheReplicationNotification != null)
			{
				CacheReplicationNotification(args);
			}
		}

		/// <summary>
		/// Does nothing until StartFileReplication has created the proxy, and any failure of the
		/// remote call is ignored.
		/// </summary>
		public void Ping()
		{
			if (m_requestHandler != null)
			{
				try
				{
					m_requestHandler.Ping();
				}
				catch {}
			}
		}

		#endregion

		#region IRequestHandler
		
		/// <summary>
		/// Set only by StartSubscriptionRetry and cleared only by RetrySubscription. While it is
		/// true, file requests are queued and protocol-object calls throw
		/// SubscriptionDownException.
		/// </summary>
		private bool m_retrying = false;
		public bool IsConnectionReestablishing
		{
			get
			{
				return m_retrying;
			}
		}

		/// <summary>
		/// Reaches the replication service over .NET Remoting and subscribes to it; the service
		/// calls the subscriber back on a channel of its own.
		/// </summary>
		public ISubscriber StartFileReplication(FileReplicationSettings settings)
		{
			m_fileReplicationSettings = settings;
			// Port 0 lets the channel take any free port, so the service can call the subscriber
			// back.
			ChannelServices.RegisterChannel(new TcpChannel(0), false);
			m_requestHandler = (IRequestHandler)Activator.GetObject(typeof(IRequestHandler), "tcp://" + settings.ServerAddress + ":" + settings.ServerPort + "/RequestHandler");
			ReplicationSubscriber subscriber = new ReplicationSubscriber(settings.SubscriberName, settings.InstanceName);
			subscriber.FileReplicationNotification           += new FileReplicationEventHandler(HandleFileReplicationNotification);
			subscriber.FileRenameNotification                += new FileRenameEventHandler(HandleFileRenameNotification);
			subscriber.CacheReplicationNotification          += new CacheReplicationEventHandler(HandleCacheReplicationNotification);
			subscriber.ProtocolObjectReplicationNotification += new ProtocolObjectReplicationEventHandler(HandleProtocolObjectNotification);
			m_subscriber = subscriber;
			// The subscriber is returned even if this first subscribe fails, because a retry
			// thread is then already running.
			return Subscribe();
		}

		public ISubscriber Subscribe()
		{
			try
			{
				Subscribe(m_subscriber);
				WriteLogEntry("Subscribed to Replication Service", EventLogEntryType.Information);
			}
			catch (Exception e)
			{
				WriteLogEntry("Failed to Subscribe to Replication Service" + Environment.NewLine + e.Message + " " + e.StackTrace, EventLogEntryType.Error);
				StartSubscriptionRetry();
			}

			return m_subscriber;
		}

		private void Subscribe(ISubscriber subscriber)
		{
			// If the remote Subscribe throws, the flush thread is never started and the exception
			// goes to the caller: Subscribe() logs it and retries, and RetrySubscription keeps
			// looping.
			m_requestHandler.Subscribe(m_subscriber);
			Thread thread = new Thread( new ThreadStart(this.FireMissedReplicationRequests) );
			thread.IsBackground = true;
			thread.Name = "FireMissedReplicationRequests Thread";
			thread.Start();
		}

		private void FireMissedReplicationRequests()
		{
			// Simple hack to thwart race condition where the Master thinks 
			// we are back up before we can actually get things running
			Thread.Sleep(1000);

			WriteLogEntry("Sending any missed Replication Requests", EventLogEntryType.Information);
			try
			{
				// Send missed items from when subscriber was disconnected from the Server; each one
				// leaves the queue once it is sent
				while (m_disconnectedQueue.Count > 0)
				{
					// The request is peeked and removed only after its send succeeds. A send that
					// throws leaves it at the head of the queue for the next flush. A request of
					// any other type is removed without being sent.
					IReplicationRequest request = (IReplicationRequest)m_disconnectedQueue.Peek();
					if (request is FileReplicationRequest)
					{
						m_requestHandler.EnqueueForReplication((FileReplicationRequest)request);
					}
					else if (request is FileRenameRequest)
					{
						m_requestHandler.EnqueueForReplication((FileRenameRequest)request);
					}
					else if (request is CacheReplicationRequest)
					{
						m_requestHandler.EnqueueForReplication((CacheReplicationRequest)request);
					}
					m_disconnectedQueue.Dequeue();
				}

				WriteLogEntry("Getting any missed Replication Requests", EventLogEntryType.Information);
				// Fire requests the suscriber missed when it wasn't connected.
				IReplicationRequest[] requests = m_requestHandler.GetMissedReplicationRequests();
				foreach (IReplicationRequest request in requests)
				{
					try
					{
						if (request is FileReplicationRequest)
						{
							HandleFileReplicationNotification( new FileReplicationEventArgs((FileReplicationRequest) request) );
						}
						else if (request is CacheReplicationRequest)
						{
							HandleCacheReplicationNotification( new CacheReplicationEventArgs((CacheReplicationRequest) request) );
						}
						else if (request is FileRenameRequest)
						{
							HandleFileRenameNotification( new FileRenameEventArgs((FileRenameRequest) request) );
						}
					}
					catch (Exception e)
					{
						WriteLogEntry("Failed to handle a missed Replication Request" + Environment.NewLine + e.Message + " " + e.StackTrace, EventLogEntryType.Warning);
					}
				}
			}
			catch (Exception e)
			{
				// As in Subscribe(): what is not sent yet stays queued, and the retry sends it once
				// the service is back.
				WriteLogEntry("Failed to exchange missed Replication Requests" + Environment.NewLine + e.Message + " " + e.StackTrace, EventLogEntryType.Error);
				StartSubscriptionRetry();
			}
		}

		/// <summary>
		/// Add a new Request for replication
		/// </summary>
		public void EnqueueForReplication(FileReplicationRequest request)
		{
			// These stamps let every subscriber, including this one, recognise its own requests
			// when they come back. StartFileReplication must have run first, because m_subscriber
			// is used here.
			request.SubscriberName     = m_subscriber.Name;
			request.SubscriberInstance = m_subscriber.Instance;
			if (m_retrying)
			{
				m_disconnectedQueue.Enqueue(request);
			}
			else
			{
				// An exception from the remote call goes to the caller; it neither queues the
				// request nor starts a retry.
				m_requestHandler.EnqueueForReplication(request);
			}
		}

		/// <summary>
		/// Add a new Request for replication.
		/// </summary>
		public void EnqueueForReplication(FileRenameRequest request)
		{
			request.SubscriberName     = m_subscriber.Name;
			request.SubscriberInstance = m_subscriber.Instance;

			if (m_retrying)
			{
				m_disconnectedQueue.Enqueue(request);
			}
			else
			{
				m_requestHandler.EnqueueForReplication(request);
			}
		}

		public object RequestProtocolObject(ProtocolObject request)
		{
			 request.Subscriber = m_subscriber;
			 // Protocol-object calls return a reply, so they cannot wait in the queue. They fail
			 // at once while reconnecting.
			 if (m_retrying)
			 {
				throw new SubscriptionDownException();
			 }
			 else
			 {
				 return m_requestHandler.RequestProtocolObject(request);
			 }
		}

		public object RespondProtocolObject(ProtocolObject response)
		{
			response.Subscriber = m_subscriber;
			if (m_retrying)
			{
				throw new SubscriptionDownException();
			}
			else
			{
				return m_requestHandler.RespondProtocolObject(response);
			}
		}

		private void HandleFileReplicationNotification(FileReplicationEventArgs args)
		{
			// A request is dropped when it came from this subscriber, when no handler is attached,
			// or when the section lookup returns null.
			string section = SectionSettings.GetSectionPath( args.ReplicationRequest.Section );

			if (args.ReplicationRequest.SubscriberName != m_subscriber.Name && FileReplicationNotification != null && section != null)
			{
				FileReplicationNotification(args);
			}
		}

		private void HandleFileRenameNotification(FileRenameEventArgs args)
		{
			string section = SectionSettings.GetSectionPath(args.RenameRequest.Section);

			if (args.RenameRequest.SubscriberName != m_subscriber.Name && FileRenameNotification != null && section != null)
			{
				FileRenameNotification(args);
			}
		}

		private void HandleProtocolObjectNotification(ProtocolObjectEventArgs args)
		{
			// A request with no sender gives null here, and null never equals our name, so it is
			// delivered.
			string name = (args.ReplicationRequest.Subscriber != null ? args.ReplicationRequest.Subscriber.Name : null);
			string instance = (args.ReplicationRequest.Subscriber != null ? args.ReplicationRequest.Subscriber.Instance : null);

			// If this replication is coming from the same subscriber this subscriber should not replicate from it
			// This is done for throughput reasons and is completely safe.
			// If the SoleReceiver is set in the object it is only for them.
			if (name != m_subscriber.Name && (args.ReplicationRequest.SoleReceiver == null || args.ReplicationRequest.SoleReceiver.Name == m_subscriber.Name))
			{
				if (ProtocolObjectReplicationNotification != null)
				{
					ProtocolObjectReplicationNotification(args);
				}
			}
		}

		public event ProtocolObjectReplicationEventHandler ProtocolObjectReplicationNotification;
		public event CacheReplicationEventHandler          CacheReplicationNotification;
		public event FileReplicationEventHandler           FileReplicationNotification;
		public event FileRenameEventHandler                FileRenameNotification;

		/// <summary>
		/// Created by the static constructor. EndCommunicator works only after StartFileReplication
		/// was called on this instance, since it uses its m_requestHandler.
		/// </summary>
		public static SubscriptionCommunicator Instance
		{
			get { return m_communicator; }
		}
		
		public static void EndCommunicator()
		{
			Instance.m_requestHandler.EndSubscription();
		}

		static SubscriptionCommunicator()
		{
			m_communicator = new SubscriptionCommunicator();
		}

		/// <summary>
		/// The warning is logged on every call, but the checks before and inside the lock start at
		/// most one retry thread at a time.
		/// </summary>
		private void StartSubscriptionRetry()
		{
			WriteLogEntry("Lost Connection to Replication Service, trying to reconnect.", EventLogEntryType.Warning);
			if (!m_retrying)
			{
				lock (this)
				{
					if (!m_retrying)
					{
						m_retrying = true;
						Thread thread = new Thread( new ThreadStart(this.RetrySubscription) );
						thread.IsBackground = true;
						thread.Name = "SubscriptionCommunicator Connection Retry Thread";
						thread.Start();
					}
				}
			}
		}

		/// <summary>
		/// Tries to reconnect to the server once every 10 seconds until it is 
		/// able to reconnect.
		/// </summary>
		private void RetrySubscription()
		{
			bool connected = false;
			int  attempt   = 0;
			// After a normal success the loop still increments the attempt count and sleeps 10
			// seconds before it ends, so the reconnect is logged about 10 seconds later.
			// AlreadySubscribedException breaks out at once with no sleep.
			while (!connected)
			{
				try
				{
					Subscribe(m_subscriber);
					connected = true;
					// Cleared only after the remote Subscribe succeeded. Requests made before this
					// point are queued, and the flush thread started by that Subscribe sends them.
					m_retrying = false;
				}
				catch (AlreadySubscribedException)
				{
					// We are actually connected. This typically only happens
					// after a race condition because the Subscribe() method
					// is really not ready to accept another Subscribe request.
					// When the first subscribe gets throught the Subscribe asks
					// the replication service to subscribe at which point the 
					// replication service check for an existing subscription 
					// with the same subscribername and instancename. So we will
					// recieve this error if we are indeed still connected 
					// for some weird reason.
					connected = true;
					m_retrying = false;
					break;
				}
				catch (Exception e)
				{
					// We actually only want to print the error once.
					if (attempt == 0)
					{
						WriteLogEntry("Failed to Subscribe to Replication Service" + Environment.NewLine + e.Message + " " + e.StackTrace, EventLogEntryType.Error);
					}
				}

				attempt++;
				Thread.Sleep(10000);
			}

			WriteLogEntry("Reestablished Connection to Replication Service.", EventLogEntryType.Information);
		}

		/// <summary>
		/// Write an Event Log Entry wrapped in a try catch, because we are using the same
		/// event source as the service and the service may not be installed on the subscriber.
		/// </summary>
		private void WriteLogEntry(string message, EventLogEntryType type)
		{
			try
			{
				EventLog.WriteEntry("GarlaZa Replication", message, type);
			}
			catch (Exception) {}
		}
		#endregion
	}

	/// <summary>
	/// Thrown by RequestProtocolObject and RespondProtocolObject while m_retrying is true.
	/// </summary>
	public class SubscriptionDownException : Exception
	{
		public SubscriptionDownException() : base("The Replication Subscription is down. Trying to reconnect.")
		{
		}
	}
}
