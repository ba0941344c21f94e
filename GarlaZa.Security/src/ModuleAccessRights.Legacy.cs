/*
 * Holds module read and administrate flags, marks the object changed on every flag assignment, and
 * merges two sets by OR-ing each flag into a new object.
 */
using System;

namespace GarlaZa.Security {
	[Serializable]
	public class ModuleAccessRights {
		private bool m_read;
		private bool m_administrate;
		private bool m_hasChanges = false;

		public ModuleAccessRights() {
		}

		/// <summary>
		/// Read true/false and Administrate false/false merge to Read true, Administrate false;
		/// HasChanges is assigned last because the setters above always set it.
		/// </summary>
		public ModuleAccessRights Merge(ModuleAccessRights accessRights) {
			ModuleAccessRights mergedAccessRights = new ModuleAccessRights();
			bool hasChanges = true;
			if (!accessRights.HasChanges && !HasChanges) { // No changes in any of the sets
				hasChanges = false;
			}
			mergedAccessRights.Read = this.Read;
			mergedAccessRights.Administrate = this.Administrate;
			if (accessRights.Read) {
				mergedAccessRights.Read = true;
			}
			if (accessRights.Administrate) {
				mergedAccessRights.Administrate = true;
			}

			mergedAccessRights.HasChanges = hasChanges;
			return mergedAccessRights;
		}

		public bool HasChanges {
			set {
				m_hasChanges = value;
			}
			get {
				return m_hasChanges;
			}
		}

		public bool Read {
			set {
				m_hasChanges = true;
				m_read = value;
			}
			get {
				return m_read;
			}
		}
	
		public bool Administrate {
			set {
				m_hasChanges = true;
				m_administrate = value;
			}
			get {
				return m_administrate;
			}
		}
	}
}
