/*
 * Site rights as five flags (read, create, change, remove and administrate) plus a HasChanges
 * marker raised by every flag setter. Merge returns a new object whose flags are the OR of both
 * inputs and whose HasChanges is true if either input had changes. HasChanges is the only property
 * that can be set without marking the object changed.
 */
using System;

using GarlaZa.Core.Data;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security {

    /// <summary>
    /// Summary description for SiteAccessRights
    /// </summary>
    [Serializable()]
    public class SiteAccessRights : ISiteAccessRights {

        private bool m_read = false;
        private bool m_create = false;
        private bool m_change = false;
        private bool m_remove = false;
        private bool m_administrate = false;
        /// <summary>
        /// Set directly through HasChanges or indirectly by any flag setter; only assigning
        /// HasChanges can turn it back to false.
        /// </summary>
        private bool m_hasChanges = false;

        /// <summary>
        /// Creates a new SiteAccessRights object
        /// </summary>
        public SiteAccessRights() {
        }

        /// <summary>
        /// Merges the two SiteAccessRights objects to a one containing the result of the two where two TRUE masks TRUE.
        /// </summary>
        /// <param name="accessRights"></param>
        public ISiteAccessRights Merge(ISiteAccessRights accessRights) {
            // A fresh object, so neither input is modified.
            SiteAccessRights newAccessRights = new SiteAccessRights();
            bool hasChanges = true;

            // Reading HasChanges from a null argument throws NullReferenceException before any
            // flag is copied.
            if (accessRights.HasChanges == false && this.HasChanges == false) {
                hasChanges = false;
            }

            newAccessRights.Read = this.Read;
            newAccessRights.Create = this.Create;
            newAccessRights.Remove = this.Remove;
            newAccessRights.Change = this.Change;
            newAccessRights.Administrate = this.Administrate;
            // Flags only ever turn on here. For example, this object with Read and Remove and an
            // argument with Create and Remove give Read, Create and Remove, with Change and
            // Administrate false.
            if (accessRights.Read == true) {
                newAccessRights.Read = true;
            }
            if (accessRights.Create == true) {
                newAccessRights.Create = true;
            }
            if (accessRights.Remove == true) {
                newAccessRights.Remove = true;
            }
            if (accessRights.Change == true) {
                newAccessRights.Change = true;
            }
            if (accessRights.Administrate == true) {
                newAccessRights.Administrate = true;
            }

            // Overwrites the true that the flag setters above left on the new object, so merging
            // two unchanged inputs yields an unchanged result.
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
                // Marks the object changed on every assignment, including one that writes the
                // current value; the other flag setters behave the same way.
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
