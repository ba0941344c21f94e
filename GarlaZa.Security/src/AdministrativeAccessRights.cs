/*
 * Holds a set of administrative rights: one top-level flag plus system-settings, site and security
 * section objects, reachable by property or by section id through the indexer. Merge fills a
 * target instance in which the flag is the OR of both sides and each section is combined by that
 * section's own Merge. HasChanges is raised by the flag setter and by nothing else in this class,
 * so Merge assigns it last.
 */
using System;

using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	[Serializable()]
	public class AdministrativeAccessRights : IAdministrativeAccessRights
	{
		bool m_openGarlaZa;
		bool m_hasChanges;
		ISystemSettingsAccessRights m_systemSettings = new SystemSettingsAccessRights();
		ISiteAccessRights m_site = new SiteAccessRights();
		ISecurityAccessRights m_security = new SecurityAccessRights();

		public AdministrativeAccessRights()
		{
		}

		public virtual object this[int sectionId]
		{
			get
			{
				switch (sectionId)
				{
					case SecurityHandler.ADMIN_SECTION_GARLAZA:
						return this;
					case SecurityHandler.ADMIN_SECTION_SITES:
						return Sites;
					case SecurityHandler.ADMIN_SECTION_SECURITY:
						return Security;
					case SecurityHandler.ADMIN_SECTION_SYSTEM_SETTINGS:
						return SystemSettings;
					default:
						throw new NotSupportedException(string.Format("Administrative Access Section '{0}' is not supported", sectionId));
				}
			}
			set
			{
				switch (sectionId)
				{
					case SecurityHandler.ADMIN_SECTION_GARLAZA:
						// For the top section only the GarlaZa flag is copied from the value; its
						// sections are not. A value of the wrong type makes the cast throw.
						GarlaZa = ((IAdministrativeAccessRights) value).GarlaZa;
						break;
					case SecurityHandler.ADMIN_SECTION_SITES:
						// Replacing a section swaps the reference and leaves HasChanges as it was.
						Sites = (ISiteAccessRights) value;
						break;
					case SecurityHandler.ADMIN_SECTION_SECURITY:
						Security = (ISecurityAccessRights) value;
						break;
					case SecurityHandler.ADMIN_SECTION_SYSTEM_SETTINGS:
						SystemSettings = (ISystemSettingsAccessRights) value;
						break;
					default:
						throw new NotSupportedException(string.Format("Administrative Access Section '{0}' is not supported", sectionId));
				}
			}
		}

		public virtual IAdministrativeAccessRights Merge(IAdministrativeAccessRights accessRights)
		{
			return Merge(new AdministrativeAccessRights(), accessRights);
		}

		protected virtual IAdministrativeAccessRights Merge(IAdministrativeAccessRights mergedAccessRights, IAdministrativeAccessRights accessRights)
		{
			// Example: if neither input has changes, the result also reports none. Assigning
			// GarlaZa below sets the flag to true, which is why it is overwritten after all
			// sections are merged.
			bool hasChanges = true;

			if ((accessRights.HasChanges == false) && (HasChanges == false))
			{
				hasChanges = false;
			}

			mergedAccessRights.GarlaZa = GarlaZa;
			if (accessRights.GarlaZa)
			{
				mergedAccessRights.GarlaZa = true;
			}
			mergedAccessRights.SystemSettings = SystemSettings.Merge(accessRights.SystemSettings);
			mergedAccessRights.Sites = Sites.Merge(accessRights.Sites);
			mergedAccessRights.Security = Security.Merge(accessRights.Security);

			mergedAccessRights.HasChanges = hasChanges;
			return mergedAccessRights;
		}

		public virtual bool GarlaZa
		{
			get
			{
				return m_openGarlaZa;
			}
			set
			{
				// The object is marked changed even when the new value equals the old one.
				m_hasChanges = true;
				m_openGarlaZa = value;
			}
		}

		public virtual bool HasChanges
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

		public virtual ISystemSettingsAccessRights SystemSettings
		{
			get
			{
				return m_systemSettings;
			}
			set
			{
				m_systemSettings = value;
			}
		}

		public virtual ISiteAccessRights Sites
		{
			get
			{
				return m_site;
			}
			set
			{
				m_site = value;
			}
		}

		public virtual ISecurityAccessRights Security
		{
			get
			{
				return m_security;
			}
			set
			{
				m_security = value;
			}
		}
	}
}
