/*
 * Holds the read and change flags for system settings. Every flag setter also marks the object as
 * changed.
 */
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

		/// <summary>
		/// Returns a new object in which Read and Change are each the OR of both inputs. Neither
		/// input is modified.
		/// </summary>
		public ISystemSettingsAccessRights Merge(ISystemSettingsAccessRights accessRights)
		{
			SystemSettingsAccessRights mergedAccessRights = new SystemSettingsAccessRights();
			bool hasChanges = true;

			if ((accessRights.HasChanges == false) && (this.HasChanges == false))
			{
				hasChanges = false;
			}

			mergedAccessRights.Read = Read;
			mergedAccessRights.Change = Change;

			if (accessRights.Read)
			{
				mergedAccessRights.Read = true;
			}
			if (accessRights.Change)
			{
				mergedAccessRights.Change = true;
			}

			// Set last to override the true value left by the setters. The result is unchanged
			// only when both inputs were unchanged.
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
