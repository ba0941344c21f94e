using System;

using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	[Serializable()]
	public class SystemSettingsAccessRights : ISystemSettingsAccessRights
	{
		bool m_read;
		bool m_change;
		bool m_hasChanges;

		public SystemSettingsAccessRights()
		{
		}

		public ISystemSettingsAccessRights Merge(ISystemSettingsAccessRights accessRights)
		{
			SystemSettingsAccessRights MergedAccessRights = new SystemSettingsAccessRights();
			bool hasChanges = true;

			if ((accessRights.HasChanges == false) && (this.HasChanges == false))
			{
				hasChanges = false;
			}

			MergedAccessRights.Read = Read;
			MergedAccessRights.Change = Change;

			if (accessRights.Read)
			{
				MergedAccessRights.Read = true;
			}
			if (accessRights.Change)
			{
				MergedAccessRights.Change = true;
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
	}
}
