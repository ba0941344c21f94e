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

		public ISecurityAccessRights Merge(ISecurityAccessRights accessRights)
		{
			SecurityAccessRights MergedAccessRights = new SecurityAccessRights();
			bool hasChanges = true;

			if ((accessRights.HasChanges == false) && (this.HasChanges == false))
			{
				hasChanges = false;
			}

			MergedAccessRights.Read = Read;
			MergedAccessRights.Create = Create;
			MergedAccessRights.Change = Change;
			MergedAccessRights.Remove = Remove;

			if (accessRights.Read)
			{
				MergedAccessRights.Read = true;
			}
			if (accessRights.Create)
			{
				MergedAccessRights.Create = true;
			}
			if (accessRights.Change)
			{
				MergedAccessRights.Change = true;
			}
			if (accessRights.Remove)
			{
				MergedAccessRights.Remove = true;
			}

			MergedAccessRights.HasChanges = hasChanges;
			return MergedAccessRights;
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
