/*
 * Holds five site permission flags for a user or group and tracks whether any of them was
 * assigned. Merge combines two sets into a new object by OR-ing each flag, so a permission granted
 * by either side is kept.
 */
using System;

namespace GarlaZa.Security
{
	/// <summary>
	/// This class enables  up and viewing of rights for users and groups on their site access.
	/// </summary>
	[ Serializable ]
	public class SiteAccessRights
	{
		private bool m_read;
		private bool m_create;
		private bool m_change;
		private bool m_remove;
		private bool m_administrate;
		/// <summary>
		/// Every flag setter sets this, even when the value stays the same. Only the HasChanges
		/// setter clears it.
		/// </summary>
		private bool m_hasChanges = false;

		public SiteAccessRights()
		{

		}
		/// <summary>
		/// Usefull when you need a combined group and user rights
		/// or when you have multiple groups
		/// </summary>
		public SiteAccessRights Merge(SiteAccessRights accessRights)
		{
			SiteAccessRights newSAR = new SiteAccessRights();
			// The result counts as changed if either input was changed, and as unchanged only when
			// both were unchanged.
			bool hasChanges = true;
			if (!accessRights.HasChanges && !HasChanges)
			{
				hasChanges = false;
			}

			// Copying through the setters marks newSAR as changed, which is why HasChanges is
			// overwritten at the end. Example: if this object has Read and the argument has Create
			// and Remove, the result has Read, Create and Remove.
			newSAR.Read = Read;
			newSAR.Create = Create;
			newSAR.Remove = Remove;
			newSAR.Change = Change;
			newSAR.Administrate = Administrate;
			if (accessRights.Read)
			{
				newSAR.Read = true;
			}
			if (accessRights.Create)
			{
				newSAR.Create = true;
			}
			if (accessRights.Remove)
			{
				newSAR.Remove = true;
			}
			if (accessRights.Change)
			{
				newSAR.Change = true;
			}
			if (accessRights.Administrate)
			{
				newSAR.Administrate = true;
			}
			newSAR.HasChanges = hasChanges;
			return newSAR;
		}

		public bool HasChanges
		{
			get
			{
				return m_hasChanges;
			}
			set
			{
				m_hasChanges = value;
			}
		}

		public bool Read
		{
			get
			{
				return m_read;
			}
			set
			{
				m_hasChanges = true;
				m_read = value;
			}
		}

		public bool Create
		{
			get
			{
				return m_create;
			}
			set
			{
				m_hasChanges = true;
				m_create = value;
			}
		}

		public bool Change
		{
			get
			{
				return m_change;
			}
			set
			{
				m_hasChanges = true;
				m_change = value;
			}
		}

		

		public bool Remove
		{
			get
			{
				return m_remove;
			}
			set
			{
				m_hasChanges = true;
				m_remove = value;
			}
		}

		public bool Administrate
		{
			get
			{
				return m_administrate;
			}
			set
			{
				m_hasChanges = true;
				m_administrate = value;
			}
		}
	}
}
