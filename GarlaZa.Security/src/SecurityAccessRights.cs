/*
 * Holds read, create, change and remove flags. Every flag setter also marks the object as changed.
 */
using System;
using System.Collections.Generic;

using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	[Serializable()]
	public class SecurityAccessRights : ISecurityAccessRights
	{
		bool m_read;
		bool m_change;
		bool m_create;
		bool m_remove;
		bool m_hasChanges;

		public SecurityAccessRights()
		{
		}

		/// <summary>
		/// Returns a new object in which each flag is the OR of both inputs. For example, Read
		/// alone merged with Create alone gives Read and Create. Neither input is modified.
		/// </summary>
		public ISecurityAccessRights Merge(ISecurityAccessRights accessRights)
		{
			SecurityAccessRights mergedAccessRights = new SecurityAccessRights();
			// The result is marked unchanged only if both inputs are unchanged.
			bool hasChanges = true;

			if ((accessRights.HasChanges == false) && (this.HasChanges == false))
			{
				hasChanges = false;
			}

			mergedAccessRights.Read = Read;
			mergedAccessRights.Create = Create;
			mergedAccessRights.Change = Change;
			mergedAccessRights.Remove = Remove;

			if (accessRights.Read)
			{
				mergedAccessRights.Read = true;
			}
			if (accessRights.Create)
			{
				mergedAccessRights.Create = true;
			}
			if (accessRights.Change)
			{
				mergedAccessRights.Change = true;
			}
			if (accessRights.Remove)
			{
				mergedAccessRights.Remove = true;
			}

			// Set last because the flag setters above always set HasChanges to true.
			mergedAccessRights.HasChanges = hasChanges;
			return mergedAccessRights;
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
	}
}
