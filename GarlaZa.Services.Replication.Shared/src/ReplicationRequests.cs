namespace GarlaZa.Services.Replication.Shared
{
	using System;
	using System.IO;
	using System.Runtime.Serialization;


	/// <summary>
	/// Marks the requests that travel between the subscribers and the replication service.
	/// </summary>
	public interface IReplicationRequest
	{
	}

	public enum FileType
	{
		File,
		Directory,
		Unspecified
	}

	public enum FileRequestAction
	{
		Create,
		Delete
	}

	/// <summary>
	/// A cache key removed on one instance, to be removed on the others.
	/// </summary>
	[Serializable]
	public class CacheReplicationRequest : IReplicationRequest
	{
		private string m_key;

		public CacheReplicationRequest(string key)
		{
			m_key = key;
		}

		public string Key
		{
			get { return m_key; }
		}
	}

	/// <summary>
	/// A file or directory of a section created, changed or deleted on one subscriber. A file's
	/// content is read from the section each time the request leaves a subscriber that holds the
	/// section, and travels with the request. Two requests are equal when section, path, action and
	/// type are.
	/// </summary>
	[Serializable]
	public class FileReplicationRequest : IReplicationRequest
	{
		private string m_section, m_filePath, m_subscriberName, m_subscriberInstance;
		private FileRequestAction m_action;
		private FileType m_fileType;
		private byte[] m_content;
		[NonSerialized]
		private DownloadableContent m_download;

		public FileReplicationRequest(string section, string filePath, FileRequestAction action, FileType fileType)
		{
			m_section = section;
			m_filePath = filePath;
			m_action = action;
			m_fileType = fileType;
		}

		public string Section { get { return m_section; } }
		public string FilePath { get { return m_filePath; } }
		public FileRequestAction Action { get { return m_action; } }
		public FileType FileType { get { return m_fileType; } }
		public string SubscriberName { get { return m_subscriberName; } set { m_subscriberName = value; } }
		public string SubscriberInstance { get { return m_subscriberInstance; } set { m_subscriberInstance = value; } }

		[OnSerializing]
		private void ReadContent(StreamingContext context)
		{
			string root = SectionSettings.GetSectionPath(m_section);
			if (root != null && m_action == FileRequestAction.Create && m_fileType == FileType.File)
			{
				string path = Path.Combine(root, m_filePath);
				m_content = File.Exists(path) ? File.ReadAllBytes(path) : null;
			}
		}

		/// <summary>
		/// The file's content for the receiving subscriber; the same object on every call.
		/// </summary>
		public DownloadableContent GetDownloadableContent(ISubscriber subscriber)
		{
			if (m_download == null)
			{
				m_download = new DownloadableContent(m_content, m_filePath);
			}
			return m_download;
		}

		public override bool Equals(object obj)
		{
			FileReplicationRequest other = obj as FileReplicationRequest;
			return other != null && other.m_section == m_section && other.m_filePath == m_filePath && other.m_action == m_action && other.m_fileType == m_fileType;
		}

		public override int GetHashCode()
		{
			return (m_section + "|" + m_filePath).GetHashCode() ^ (int)m_action ^ ((int)m_fileType << 4);
		}
	}

	/// <summary>
	/// Hands out a file's content in portions; an empty portion ends it.
	/// </summary>
	public class DownloadableContent
	{
		private const int PORTION_SIZE = 64 * 1024;
		private byte[] m_content;
		private string m_filePath;
		private int m_position;

		public DownloadableContent(byte[] content, string filePath)
		{
			m_content = content;
			m_filePath = filePath;
		}

		public byte[] GetNextPortion()
		{
			if (m_content == null)
			{
				throw new FileNotFoundException("The file was gone when the request was sent.", m_filePath);
			}
			byte[] portion = new byte[Math.Min(PORTION_SIZE, m_content.Length - m_position)];
			Array.Copy(m_content, m_position, portion, 0, portion.Length);
			m_position += portion.Length;
			return portion;
		}
	}

	/// <summary>
	/// A file or directory of a section renamed on one subscriber.
	/// </summary>
	[Serializable]
	public class FileRenameRequest : IReplicationRequest
	{
		private string m_section, m_oldName, m_newName, m_subscriberName, m_subscriberInstance;
		private FileType m_fileType;

		public FileRenameRequest(string section, string oldName, string newName, FileType fileType)
		{
			m_section = section;
			m_oldName = oldName;
			m_newName = newName;
			m_fileType = fileType;
		}

		public string Section { get { return m_section; } }
		public string OldName { get { return m_oldName; } }
		public string NewName { get { return m_newName; } }
		public FileType FileType { get { return m_fileType; } }
		public string SubscriberName { get { return m_subscriberName; } set { m_subscriberName = value; } }
		public string SubscriberInstance { get { return m_subscriberInstance; } set { m_subscriberInstance = value; } }
	}

	/// <summary>
	/// An object sent from one subscriber to the others, or only to SoleReceiver when it is set.
	/// </summary>
	[Serializable]
	public class ProtocolObject
	{
		private ISubscriber m_subscriber, m_soleReceiver;

		public ISubscriber Subscriber { get { return m_subscriber; } set { m_subscriber = value; } }
		public ISubscriber SoleReceiver { get { return m_soleReceiver; } set { m_soleReceiver = value; } }
	}
}
