/*
 * Module rights as two flags, read and administrate, with a HasChanges marker that every flag
 * setter raises. Merge combines two sets into a new object by OR-ing each flag.
 */
using System;


using GarlaZa.Core.Data;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security {

    /// <summary>
    /// Summary description for ModuleAccessRights
    /// </summary>
    [Serializable()]
    public class ModuleAccessRights : IModuleAccessRights {

        private bool m_read = false;
        private bool m_administrate = false;
        private bool m_hasChanges = false;

        /// <summary>
        /// Creates a new ModuleAccessRights object.
        /// </summary>
        public ModuleAccessRights() {
        }

        /// <summary>
        /// Merges the two ModuleAccessRights objects to a one containing the result of the two where two TRUE masks TRUE.
        /// </summary>
        /// <param name="accessRights"></param>
        public IModuleAccessRights Merge(IModuleAccessRights accessRights) {
            ModuleAccessRights newAccessRights = new ModuleAccessRights();
            bool hasChanges = true;

            // The result counts as changed if either input has changes; a null argument throws
            // NullReferenceException here.
            if (accessRights.HasChanges == false && this.HasChanges == false) {
                hasChanges = false;
            }

            newAccessRights.Read = this.Read;
            newAccessRights.Administrate = this.Administrate;
            if (accessRights.Read == true) {
                newAccessRights.Read = true;
            }
            if (accessRights.Administrate == true) {
                newAccessRights.Administrate = true;
            }

            // Needed because the Read and Administrate setters above already set HasChanges to
            // true. For example, two unchanged inputs, one with Read true and one with
            // Administrate true, yield both flags true and HasChanges false.
            newAccessRights.HasChanges = hasChanges;

            return newAccessRights;
        }

        public bool HasChanges {
            get {
                return m_hasChanges;
            }
            set {
                m_hasChanges = value;
            }
        }

        public bool Read {
            get {
                return m_read;
            }
            set {
                // Any assignment marks the object changed, even one that writes the current value.
                m_hasChanges = true;
                m_read = value;
            }
        }

        public bool Administrate {
            get {
                return m_administrate;
            }
            set {
                m_hasChanges = true;
                m_administrate = value;
            }
        }
    }
}
