/*
 * Holds administrative permission flags as one top-level flag plus three sections (system
 * settings, sites, security), and each object tracks whether any of its flags was assigned. Every
 * flag setter marks its own object as changed, even when it writes the value already held. Merge
 * builds a new object where each flag is the OR of the two inputs, recursing section by section,
 * and marks the result changed only when either input was. The indexer maps a SecurityHandler
 * section id to this object or to one of its sections.
 */
using System;

namespace GarlaZa.Security {
	#region AdministrativeAccessRights class
	/// <summary>
	/// Marked Serializable, so an instance passes the IsSerializable check
	/// CacheHandler.SetCachedObject makes on the object it is asked to store.
	/// </summary>
	[Serializable]
	public class AdministrativeAccessRights {
		private bool m_openGarlaZa;
		private SystemSettingsAccessRights m_systemSettings = new SystemSettingsAccessRights();
		private SiteAccessRights m_site = new SiteAccessRights();
		private SecurityAccessRights m_security = new SecurityAccessRights();
		private bool m_hasChanges = false;

		public AdministrativeAccessRights() {}

		/// <summary>
		/// Returns object, so callers cast to the section type; the GarlaZa section id yields this
		/// object because the top-level flag lives here, and any other id throws
		/// NotSupportedException naming it.
		/// </summary>
		public virtual object this[int sectionId] {
			get {
				switch (sectionId) {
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
		}

		public virtual AdministrativeAccessRights Merge(AdministrativeAccessRights accessRights) {
			return Merge(new AdministrativeAccessRights(), accessRights);
		}

		/// <summary>
		/// Each flag is this OR accessRights: GarlaZa false here and true in accessRights gives
		/// true, false in both gives false. accessRights must not be null, because its HasChanges
		/// is read before anything else.
		/// </summary>
		protected virtual AdministrativeAccessRights Merge(AdministrativeAccessRights mergedAccessRights, AdministrativeAccessRights accessRights) {
			// The result is marked changed when either input is changed. Assigning GarlaZa and
			// the sections below would otherwise leave the flag set regardless, so it is written
			// last to override that.
			bool hasChanges = true;
			if (!accessRights.HasChanges && !HasChanges) { // No changes in any of the sets
				hasChanges = false;
			}
			mergedAccessRights.GarlaZa = this.GarlaZa;
			if (accessRights.GarlaZa) {
				mergedAccessRights.GarlaZa = true;
			}
			// Each section Merge returns its own object, which replaces the section created by the
			// field initializer of mergedAccessRights.
			mergedAccessRights.SystemSettings = SystemSettings.Merge(accessRights.SystemSettings);
			mergedAccessRights.Sites = Sites.Merge(accessRights.Sites);
			mergedAccessRights.Security = Security.Merge(accessRights.Security);
			mergedAccessRights.HasChanges = hasChanges;
			return mergedAccessRights;
		}

		/// <summary>
		/// Section flags track changes on their section objects, so editing Sites or Security never
		/// sets this object's HasChanges; only this setter or a direct HasChanges assignment does.
		/// </summary>
		public virtual bool GarlaZa {
			set {
				m_hasChanges = true;
				m_openGarlaZa = value;
			}
			get {
				return m_openGarlaZa;
			}
		}

		public virtual bool HasChanges {
			set {
				m_hasChanges = value;
			}
			get {
				return m_hasChanges;
			}
		}

		public virtual SystemSettingsAccessRights SystemSettings {
			get {
				return m_systemSettings;
			}
			set {
				m_systemSettings = value;
			}
		}

		public virtual SiteAccessRights Sites {
			get {
				return m_site;
			}
			set {
				m_site = value;
			}
		}

		public virtual SecurityAccessRights Security {
			get {
				return m_security;
			}
			set {
				m_security = value;
			}
		}
	}
	#endregion

	#region SystemSettingsAccessRights class
	[Serializable]
	public class SystemSettingsAccessRights {
		private bool m_read;
		private bool m_change;
		private bool m_hasChanges = false;

		public SystemSettingsAccessRights() {}

		/// <summary>
		/// Read and Change in the result are each true if true in either input; HasChanges is
		/// assigned after them because the Read and Change setters set it, so an earlier value
		/// would be lost.
		/// </summary>
		public SystemSettingsAccessRights Merge(SystemSettingsAccessRights accessRights) {
			SystemSettingsAccessRights mergedAccessRights = new SystemSettingsAccessRights();
			bool hasChanges = true;
			if (!accessRights.HasChanges && !HasChanges) { // No changes in any of the sets
				hasChanges = false;
			}
			mergedAccessRights.Read = this.Read;
			mergedAccessRights.Change = this.Change;
			if (accessRights.Read) {
				mergedAccessRights.Read = true;
			}
			if (accessRights.Change) {
				mergedAccessRights.Change = true;
			}
			mergedAccessRights.HasChanges = hasChanges;
			return mergedAccessRights;
		}

		/// <summary>
		/// Internal, so code outside this assembly cannot clear the mark; any flag assignment sets
		/// it to true.
		/// </summary>
		internal bool HasChanges {
			set {
				m_hasChanges = value;
			}
			get {
				return m_hasChanges;
			}
		}

		public bool Read {
			get {
				return m_read;
			}
			set {
				m_hasChanges = true;
				m_read = value;
			}
		}

		public bool Change {
			get {
				return m_change;
			}
			set {
				m_hasChanges = true;
				m_change = value;
			}
		}
	}

	#endregion

	#region SecurityAccessRights class
	[Serializable]
	public class SecurityAccessRights {
		private bool m_read;
		private bool m_change;
		private bool m_create;
		private bool m_remove;
		private bool m_hasChanges = false;

		public SecurityAccessRights() {}

		/// <summary>
		/// Same OR rule over four flags: a flag is false in the result only when false in both
		/// inputs, so Read false/true and Remove false/false give Read true and Remove false.
		/// </summary>
		public SecurityAccessRights Merge(SecurityAccessRights accessRights) {
			SecurityAccessRights mergedAccessRights = new SecurityAccessRights();
			bool hasChanges = true;
			if (!accessRights.HasChanges && !HasChanges) { // No changes in any of the sets
				hasChanges = false;
			}
			mergedAccessRights.Read = Read;
			mergedAccessRights.Create = Create;
			mergedAccessRights.Change = Change;
			mergedAccessRights.Remove = Remove;
			if (accessRights.Read) {
				mergedAccessRights.Read = true;
			}
			if (accessRights.Create) {
				mergedAccessRights.Create = true;
			}
			if (accessRights.Change) {
				mergedAccessRights.Change = true;
			}
			if (accessRights.Remove) {
				mergedAccessRights.Remove = true;
			}
			mergedAccessRights.HasChanges = hasChanges;
			return mergedAccessRights;
		}

		internal bool HasChanges {
			set {
				m_hasChanges = value;
			}
			get {
				return m_hasChanges;
			}
		}

		public bool Read {
			get {
				return m_read;
			}
			set {
				m_hasChanges = true;
				m_read = value;
			}
		}

		public bool Create {
			get {
				return m_create;
			}
			set {
				m_hasChanges = true;
				m_create = value;
			}
		}

		public bool Change {
			get {
				return m_change;
			}
			set {
				m_hasChanges = true;
				m_change = value;
			}
		}

		public bool Remove {
			get {
				return m_remove;
			}
			set {
				m_hasChanges = true;
				m_remove = value;
			}
		}
	}
	#endregion
}
