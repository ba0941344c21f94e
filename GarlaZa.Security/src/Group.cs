/*
 * Abstract group whose related data comes from an ISecurityHandler on demand. Child groups, parent
 * groups, users and administrative rights are fetched on first access and kept. Change events on
 * the loaded collections set flags that this class never clears. Site and module access rights are
 * staged locally: a set goes into a dictionary keyed by site ID or module name, a removal into a
 * list, and internal properties hand both to other code in the assembly. Lookups prefer a staged
 * value and otherwise ask the handler, while the cache key follows the ID and is rebuilt when
 * SetID changes it.
 */
using System;
using System.Collections.Generic;

using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security {
    /// <summary>
    /// Summary description for Group
    /// </summary>
    [Serializable()]
    public abstract class Group: IGroup, ICacheable {
    
        private int m_id;
        private string m_name;
        /// <summary>
        /// Source for every lazy load and every lookup not answered locally; the constructor does
        /// not check it, so a null handler only fails with NullReferenceException at the first such
        /// access.
        /// </summary>
        private ISecurityHandler m_securityHandler;
        /// <summary>
        /// Cached administrative rights where null means not loaded yet, so a null returned by the
        /// handler is fetched again on the next read.
        /// </summary>
        private IAdministrativeAccessRights m_adminAccessRights;
        // Information that is lazy loaded
        private GroupCollection m_parentGroups;
        private GroupCollection m_childGroups;
        private UserCollection m_users;

        /// <summary>
        /// Staged site rights keyed by ISite.ID; SetSiteAccessRights and RemoveSiteAccessRights
        /// each take the ID out of the other collection, so through these methods a site is never
        /// in both this and m_removeSiteAccessRights.
        /// </summary>
        private Dictionary<int, ISiteAccessRights> m_setSiteAccessRights = new Dictionary<int, ISiteAccessRights>();
        private Dictionary<string, IModuleAccessRights> m_setModuleAccessRights = new Dictionary<string, IModuleAccessRights>();

        /// <summary>
        /// Site IDs staged for removal, kept free of duplicates by RemoveSiteAccessRights so a
        /// single List.Remove in SetSiteAccessRights clears the entry.
        /// </summary>
        private List<int> m_removeSiteAccessRights = new List<int>();
        private List<string> m_removeModuleAccessRights = new List<string>();

        /// <summary>
        /// Dirty flags raised by the collection Change handlers; they start false and nothing in
        /// this class resets them.
        /// </summary>
        private bool m_usersChanged = false;
        private bool m_groupsChanged = false;
        private bool m_parentGroupsChanged = false;

        // Properties for CacheMemberHandler
        private string[] m_cacheKey;

        /// <summary>
        /// Stores the arguments unchecked; collections and administrative rights stay unloaded
        /// until first access.
        /// </summary>
        protected internal Group (
            int id, 
            string name, 
            ISecurityHandler securityHandler) {

            m_id = id;
            m_name = name;
            m_securityHandler = securityHandler;
            // The cache key is built from the id, e.g. id 42 gives {"GarlaZa.Security", "Group",
            // "42"}.
            m_cacheKey = ConstructCacheKey(id);
        }

        /// <summary>
        /// Updates the internal IGroup information about its groupid
        /// When creating a new object, it has to create the groupobj first
        /// with invalid id's and then afterwards, when the insert is done,
        /// the correct id's are inserted. 
        /// 
        /// PROBABLY SHOULD NOT BE USED BY USER - MIGHT BREAK THE OBJECT.
        /// </summary>
        /// <param name="groupId"></param>
        protected internal virtual void SetID (int groupId) {
            m_id = groupId;
            // Recomputed so that CacheKey reflects the new id instead of the one given to the
            // constructor.
            m_cacheKey = ConstructCacheKey(groupId);
        }

        protected internal virtual ISecurityHandler SecurityHandler {
            get {
                return m_securityHandler;
            }
        }

        public virtual int ID {
            get {
                return m_id;
            }
        }

        public virtual string Name {
            get {
                return m_name;
            }
            set {
                m_name = value;
            }
        }

        /// <summary>
        /// A collection of all child roles in the group, wether directly connected
        /// or connected through another group, which is a child in this group.
        /// </summary>
        public virtual GroupCollection Groups {
            get {
                // Loaded and subscribed only once: after the first read the field is non-null, so
                // Groups_Change is never attached twice to the same collection.
                if (m_childGroups == null) {
                    m_childGroups = this.SecurityHandler.GetChildGroups(this);
                    m_childGroups.Change +=new EventHandler(Groups_Change);
                }
                return m_childGroups;
            }
        }

        /// <summary>
        /// A collection of all parent roles in the group, wether directly connected
        /// or connected through another group, which is a child in this group.
        /// </summary>
        public virtual GroupCollection ParentGroups {
            get {
                // Same one-time load and subscription as Groups, with ParentGroups_Change raising
                // its own flag.
                if (m_parentGroups == null) {
                    m_parentGroups = this.SecurityHandler.GetParentGroups(this);
                    m_parentGroups.Change +=new EventHandler(ParentGroups_Change);
                }
                return m_parentGroups;
            }
        }

        public virtual UserCollection Users {
            get {
                // Same pattern, with Users_Change raising UsersChanged.
                if (m_users == null) {
                    m_users = this.SecurityHandler.GetGroupUsers(this);
                    m_users.Change += new EventHandler(Users_Change);
                }
                return m_users;
            }
        }

        public virtual bool GroupsChanged {
            get {
                return m_groupsChanged;
            }
        }

        public virtual bool ParentGroupsChanged {
            get {
                return m_parentGroupsChanged;
            }
        }

        public virtual bool UsersChanged {
            get {
                return m_usersChanged;
            }
        }

        /// <summary>
        /// Each handler only raises its flag, so an edit that is later undone still leaves the flag
        /// true.
        /// </summary>
        public virtual void Users_Change(object sender, EventArgs e) {
            m_usersChanged = true;
        }

        public virtual void ParentGroups_Change(object sender, EventArgs e) {
            m_parentGroupsChanged = true;
        }

        public virtual void Groups_Change(object sender, EventArgs e) {
            m_groupsChanged = true;
        }

        public virtual ISiteAccessRights GetSiteAccessRights(ISite site) {
            if (site == null) {
                throw new ArgumentNullException("site");
            }
            // A staged value wins: after SetSiteAccessRights(r, site 3), a lookup for site 3
            // returns r without asking the handler. A site staged for removal is absent here and
            // falls through to the handler.
            if (m_setSiteAccessRights.ContainsKey(site.ID) == true) {
                return m_setSiteAccessRights[site.ID];
            }

            return this.SecurityHandler.GetGroupSiteAccessRights(this, site);
        }

        public virtual IModuleAccessRights GetModuleAccessRights(string module) {
            // Dictionary lookup with a null module throws ArgumentNullException; staged entries
            // win over the handler, as for sites.
            if (m_setModuleAccessRights.ContainsKey(module) == true) {
                return m_setModuleAccessRights[module];
            }

            return this.SecurityHandler.GetGroupModuleAccessRights(this, module);
        }

        public virtual ISiteAccessRights GetTotalSiteAccessRights(ISite site) {
            // Goes straight to the handler, so staged sets and removals are not consulted.
            return this.SecurityHandler.GetTotalGroupSiteAccessRights(this, site);
        }

        public virtual IModuleAccessRights GetTotalModuleAccessRights(string module) {
            // Likewise ignores staged module rights.
            return this.SecurityHandler.GetTotalGroupModuleAccessRights(this, module);
        }

        public virtual void SetModuleAccessRights(IModuleAccessRights accessRights, string module) {
            // Indexer assignment adds or overwrites, so setting the same module twice keeps the
            // last rights; the name is then dropped from the removal list.
            m_setModuleAccessRights[module] = accessRights;
            m_removeModuleAccessRights.Remove(module);
        }

        public virtual void SetSiteAccessRights(ISiteAccessRights accessRights, ISite site) {
            if (site == null) {
                throw new ArgumentNullException("site");
            }

            m_setSiteAccessRights[site.ID] = accessRights;
            m_removeSiteAccessRights.Remove(site.ID);
        }

        public virtual void RemoveSiteAccessRights(ISite site) {
            if (site == null) {
                throw new ArgumentNullException("site");
            }

            // Drops any staged set first, then records the ID at most once, so a set followed by a
            // remove leaves only the removal.
            m_setSiteAccessRights.Remove(site.ID);
            if (m_removeSiteAccessRights.Contains(site.ID) == false) {
                m_removeSiteAccessRights.Add(site.ID);
            }
        }

        public virtual void RemoveModuleAccessRights(string module) {
            // Mirrors RemoveSiteAccessRights for module names.
            m_setModuleAccessRights.Remove(module);
            if (m_removeModuleAccessRights.Contains(module) == false) {
                m_removeModuleAccessRights.Add(module);
            }
        }

        /// <summary>
        /// These internal accessors return the live fields, so changes made through them alter this
        /// group's staged state directly.
        /// </summary>
        internal virtual List<int> RemovedSiteAccessRights {
            get {
                return m_removeSiteAccessRights;
            }
        }

        internal virtual List<string> RemovedModuleAccessRights {
            get {
                return m_removeModuleAccessRights;
            }
        }

        internal virtual Dictionary<int, ISiteAccessRights> SiteAccessRights {
            get {
                return m_setSiteAccessRights;
            }
        }

        internal virtual Dictionary<string, IModuleAccessRights> ModuleAccessRights {
            get {
                return m_setModuleAccessRights;
            }
        }

        public virtual IAdministrativeAccessRights AdministrativeAccessRights {
            get {
                // Loaded once from the handler and then reused; the setter replaces the cached
                // value, and assigning null makes the next read reload it.
                if (m_adminAccessRights != null) {
                    return m_adminAccessRights;
                } else {
                    m_adminAccessRights = this.SecurityHandler.GetGroupAdministrativeAccessRights(this);
                    return m_adminAccessRights;
                }
            }
            set {
                m_adminAccessRights = value;
            }
        }

        public virtual IAdministrativeAccessRights TotalAdministrativeAccessRights {
            get {
                // Computed on every read by merging this group's own rights, whether set or
                // loaded, with inherited rights from the handler; the result is not cached.
                return this.AdministrativeAccessRights.Merge(this.SecurityHandler.GetInheritedGroupAdministrativeAccessRights(this));
            }
        }

        //
        // CacheMemberHander member
        // 

        public virtual string[] CacheKey {
            get {
                return m_cacheKey;
            }
        }

        /// <summary>
        /// Shared by the constructor and SetID so that both build the key the same way.
        /// </summary>
        internal static string[] ConstructCacheKey (int id) {
            return new string[] {"GarlaZa.Security", "Group", id.ToString()};
        }
    }
}
