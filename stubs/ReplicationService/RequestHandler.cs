// Stands in for the replication service: the separate program (a Windows service) that the
// subscribers reach over .NET Remoting as IRequestHandler and that is not part of this code.
// It serves IRequestHandler at tcp://127.0.0.1:<port>/RequestHandler (port from the first
// argument, default 47020), keeps its subscribers by name and instance, and hands each request to
// the other subscribers on a thread of its own. A subscriber that cannot be reached is away, and so
// is one named in the further arguments ("name/instance") until it first subscribes: what comes for
// it is kept until it subscribes and asks GetMissedReplicationRequests, which the subscriber does
// right after subscribing; the calls carry no caller, so the answer goes to the subscribers in the
// order they subscribed.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;

using GarlaZa.Services.Replication.Shared;

namespace ReplicationService
{
	public class RequestHandler : MarshalByRefObject, IRequestHandler
	{
		private Dictionary<string, ISubscriber> m_subscribers = new Dictionary<string, ISubscriber>();
		private Dictionary<string, List<IReplicationRequest>> m_kept = new Dictionary<string, List<IReplicationRequest>>();
		private Queue<string> m_returning = new Queue<string>();
		private BlockingCollection<object> m_queue = new BlockingCollection<object>();

		public static void Main(string[] args)
		{
			BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
			provider.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable properties = new Hashtable();
			properties["port"] = args.Length > 0 ? int.Parse(args[0]) : 47020;
			properties["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), provider), false);
			RequestHandler handler = new RequestHandler();
			for (int i = 1; i < args.Length; i++)
			{
				handler.m_kept[args[i]] = new List<IReplicationRequest>();
			}
			RemotingServices.Marshal(handler, "RequestHandler");
			Console.WriteLine("Replication service listening on 127.0.0.1:" + properties["port"]);
			handler.HandOn();
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Ping()
		{
		}

		public void EnqueueForReplication(FileRenameRequest request)
		{
			m_queue.Add(request);
		}

		public void EnqueueForReplication(FileReplicationRequest request)
		{
			m_queue.Add(request);
		}

		public void EnqueueForReplication(CacheReplicationRequest request)
		{
			m_queue.Add(request);
		}

		public object RequestProtocolObject(ProtocolObject request)
		{
			m_queue.Add(request);
			return null;
		}

		public object RespondProtocolObject(ProtocolObject response)
		{
			m_queue.Add(response);
			return null;
		}

		public void Subscribe(ISubscriber subscriber)
		{
			string key = subscriber.Name + "/" + subscriber.Instance;
			lock (this)
			{
				ISubscriber old;
				if (m_subscribers.TryGetValue(key, out old) && IsSame(old, subscriber))
				{
					throw new AlreadySubscribedException();
				}
				m_subscribers[key] = subscriber;
				m_returning.Enqueue(key);
			}
			Console.WriteLine("Subscribed " + key);
		}

		public void EndSubscription()
		{
			// The call carries no caller: a subscriber that has gone is found away when a request
			// cannot be handed to it.
		}

		public IReplicationRequest[] GetMissedReplicationRequests()
		{
			lock (this)
			{
				List<IReplicationRequest> kept;
				string key = m_returning.Count > 0 ? m_returning.Dequeue() : "";
				if (!m_kept.TryGetValue(key, out kept))
				{
					return new IReplicationRequest[0];
				}
				m_kept.Remove(key);
				return kept.ToArray();
			}
		}

		private static bool IsSame(ISubscriber old, ISubscriber subscriber)
		{
			try
			{
				return old.ID == subscriber.ID;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Hands each queued request to every subscriber but its sender, keeping it for those away.
		/// </summary>
		private void HandOn()
		{
			foreach (object request in m_queue.GetConsumingEnumerable())
			{
				string sender = request is FileReplicationRequest ? ((FileReplicationRequest)request).SubscriberName + "/" + ((FileReplicationRequest)request).SubscriberInstance
					: request is FileRenameRequest ? ((FileRenameRequest)request).SubscriberName + "/" + ((FileRenameRequest)request).SubscriberInstance : null;
				List<KeyValuePair<string, ISubscriber>> subscribers = new List<KeyValuePair<string, ISubscriber>>();
				lock (this)
				{
					foreach (KeyValuePair<string, ISubscriber> subscriber in m_subscribers)
					{
						if (subscriber.Key != sender && !m_kept.ContainsKey(subscriber.Key))
							subscribers.Add(subscriber);
					}
					foreach (KeyValuePair<string, List<IReplicationRequest>> kept in m_kept)
					{
						if (kept.Key != sender && request is IReplicationRequest)
							kept.Value.Add((IReplicationRequest)request);
					}
				}
				foreach (KeyValuePair<string, ISubscriber> subscriber in subscribers)
				{
					try
					{
						if (request is FileReplicationRequest)
							subscriber.Value.HandleReplicationRequest((FileReplicationRequest)request);
						else if (request is FileRenameRequest)
							subscriber.Value.HandleReplicationRequest((FileRenameRequest)request);
						else if (request is CacheReplicationRequest)
							subscriber.Value.HandleReplicationRequest((CacheReplicationRequest)request);
						else
							subscriber.Value.HandleReplicationRequest((ProtocolObject)request);
					}
					catch (Exception e) when (e is SocketException || e is RemotingException)
					{
						Console.WriteLine("Subscriber " + subscriber.Key + " is away: " + e.Message);
						lock (this)
						{
							m_kept[subscriber.Key] = new List<IReplicationRequest>();
							if (request is IReplicationRequest)
								m_kept[subscriber.Key].Add((IReplicationRequest)request);
						}
					}
					catch (Exception e)
					{
						Console.WriteLine("Subscriber " + subscriber.Key + " failed: " + e.Message);
					}
				}
			}
		}
	}
}
