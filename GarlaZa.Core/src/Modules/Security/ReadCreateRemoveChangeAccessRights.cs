using System;

namespace GarlaZa.Core.Modules.Security
{
	/// <summary>
	/// AccessRights class with individual access rights for Read, Create, Remove, and Change.
	/// </summary>
	[Serializable()]
	public class ReadCreateRemoveChangeAccessRights : AccessRightsBase
	{
		/// <summary>
		/// Creates a new instance of the ReadCreateRemoveChangeAccessRights class.
		/// </summary>
		/// <param name="read">Read flag.</param>
		/// <param name="create">Create flag.</param>
		/// <param name="change">Change flag.</param>
		/// <param name="remove">Remove flag.</param>
		public ReadCreateRemoveChangeAccessRights(bool read, bool create, bool change, bool remove)
		{
			m_read = read;
			m_create = create;
			m_remove = remove;
			m_change = change;
		}

		/// <summary>
		/// Creates a new instance of the ReadCreateRemoveChangeAccessRights class.
		/// </summary>
		public ReadCreateRemoveChangeAccessRights()
		{
		}

		/// <summary>
		/// The AccessRight array, with four elements for read, create, remove, and change.
		/// </summary>
		public override bool[] AccessRights
		{
			get
			{
				// Bit order is read 1, create 2, remove 4, change 8; stored access levels depend
				// on it.
				return new bool[]{m_read, m_create, m_remove, m_change};
			}
			// Needs at least four elements; any extra ones are ignored.
			set
			{
				m_read = value[0];
				m_create = value[1];
				m_remove = value[2];
				m_change = value[3];
			}
		}

		/// <summary>
		/// Read access flag.
		/// </summary>
		public bool Read
		{
			get
			{
				return m_read;
			}
			set
			{
				m_read = value;
			}
		}

		/// <summary>
		/// Create access flag.
		/// </summary>
		public bool Create
		{
			get
			{
				return m_create;
			}
			set
			{
				m_create = value;
			}
		}

		/// <summary>
		/// Remove access flag.
		/// </summary>
		public bool Remove
		{
			get
			{
				return m_remove;
			}
			set
			{
				m_remove = value;
			}
		}

		/// <summary>
		/// Change access flag.
		/// </summary>
		public bool Change
		{
			get
			{
				return m_change;
			}
			set
			{
				m_change = value;
			}
		}

		private bool m_read, m_create, m_change, m_remove;
	}
}
