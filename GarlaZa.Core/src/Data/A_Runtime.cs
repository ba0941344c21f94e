using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Modules;

namespace GarlaZa.Core.Data {
    public static class SiteFactory
    {
        internal static Site GetSite(int siteId)
        {
            // Declare variables.
            Site _site = null;

            string _storedProcedure = "spGarlaZaGetSite";
            // Get reader.
            using (DbDataReader _reader = DatabaseHandler.GetReader(_storedProcedure, siteId))
            {
                // Check any results.
                if (_reader.Read())
                {
                    // Get site.
                    _site = SiteFactory.ConstructSite(_reader);
                }
            }
            // Check site is found.
            if (_site != null)
            {
                // Get aliases.
                _site.Alias = GetSiteAliasList(_site.ID);
            }

            // Return site.
            return _site;
        }
        internal static SiteAliasCollection GetSiteAliasList(int siteId)
        {
            SiteAliasCollection _alias = new SiteAliasCollection();
            // Get alias list.
            string _storedProcedure = "spGarlaZaGetSiteAliasList";
            // Get reader.
            using (DbDataReader _reader = DatabaseHandler.GetReader(_storedProcedure, siteId))
            {
                // Iterate.
                while (_reader.Read())
                {
                    // Get address.
                    string _address = _reader.GetString(2);
                    // Construct site alias.
                    SiteAlias _siteAlias = new SiteAlias(_address);
                    // Add item.
                    _alias.Add(_siteAlias);
                }
            }
            // Return collection.
            return _alias;
        }
        internal static SiteCollection GetSiteList()
        {
            SiteCollection _sites = new SiteCollection();
            string _storedProcedure = "spGarlaZaGetSiteList";
            // Execute procedure.
            using (DbDataReader _reader = DatabaseHandler.GetReader(_storedProcedure))
            {
                while (_reader.Read())
                {
                    // Construct.
                    Site _site = ConstructSite(_reader);
                    // Add site.
                    _sites.Add(_site);
                }
            }

            // Iterate through sites and get refs.
            foreach (Site _site in _sites)
            {
                // Aliases are loaded only after the site reader is disposed, since each lookup
                // opens its own reader.
                _site.Alias = GetSiteAliasList(_site.ID);
            }

            // Return sites.
            return _sites;
        }
        internal static Site ResolveSite(string alias)
        {
            // -1 stands for an unresolved alias; it is passed on to SiteHandler.GetSite, whose
            // result for that ID decides what callers receive.
            int _siteId = -1;
            // Get resolve sproc.
            string _storedProcedure = "spGarlaZaResolveSite";
            // Execute.
            object _siteId_ = DatabaseHandler.GetScalar(_storedProcedure, alias.ToLower());
            // Check result.
            if (_siteId_ != null
                    && _siteId_ != DBNull.Value)
            {
                // Convert to int.
                _siteId = Convert.ToInt32(_siteId_);
            }
            // Pass to site handler.
            Site _site = SiteHandler.GetSite(_siteId);
            // Return site.
            return _site;
        }
        internal static Site AddSite(Site site)
        {
            // The licence is checked against the current site count plus the one being added,
            // before any write; e.g. with 3 sites it validates 4, so a failure here leaves nothing
            // to roll back.
            LicenseProvider.Validate(SiteFactory.GetSiteList().Count + 1, 0);

            // Check whether executing in transaction.
            bool _inTransaction = DatabaseHandler.InTransaction;
            // If a transaction was already open on entry, the caller owns it: this method neither
            // commits nor rolls back, and only rethrows so the outer scope can decide.
            try
            {
                // Add site.
                string _storedProcedure = "spGarlaZaAddSite";
                // The first argument true runs the call inside the handler's transaction; the
                // scalar returned is the new site ID and is reused for every alias row below.
                int _siteId = Convert.ToInt32(DatabaseHandler.GetScalar(true, _storedProcedure,
                    site.Name,
                    site.Culture.Name));
                // Add alias.
                foreach (SiteAlias _alias in site.Alias)
                {
                    _storedProcedure = "spGarlaZaAddSiteAlias";
                    DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                        _siteId,
                        _alias.DomainAddress);
                }
                // Get site to return.
                Site _site = GetSite(_siteId);
                // Raise event.
                SiteHandler.OnSiteAdded(_site);

                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Commit.
                    DatabaseHandler.Commit();
                }

                // Return site.
                return _site;
            }
            catch
            {
                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Rollback.
                    DatabaseHandler.Rollback();
                }

                // The bare throw keeps the original stack trace after the rollback.
                throw;
            }
        }
        internal static void UpdateSite(Site site)
        {
            // Check whether already executing in transaction.
            bool _inTransaction = DatabaseHandler.InTransaction;
            try
            {
                // Update site.
                string _storedProcedure = "spGarlaZaUpdateSite";
                DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                    site.ID,
                    site.Name,
                    site.Culture.Name);
                // Clear alias.
                _storedProcedure = "spGarlaZaClearSiteAlias";
                // Aliases are replaced wholesale: every existing alias row is cleared and the
                // current list re-added, so an empty Alias collection leaves the site with no
                // aliases.
                DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                    site.ID);
                // Add alias.
                foreach (SiteAlias _alias in site.Alias)
                {
                    _storedProcedure = "spGarlaZaAddSiteAlias";
                    DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                        site.ID,
                        _alias.DomainAddress);
                }

                // Raise event.
                SiteHandler.OnSiteUpdated(site);

                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Commit.
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Rollback.
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }
        internal static void RemoveSite(Site site)
        {
            // Check whether already in a transaction.
            bool _inTransaction = DatabaseHandler.InTransaction;
            // Start transaction if necessary.
            if (!_inTransaction)
            {
                // Unlike AddSite and UpdateSite, the transaction is opened explicitly here before
                // the site is re-read, so the read and the delete share it.
                DatabaseHandler.BeginTransaction();
            }

            try
            {
                // Get site.
                Site _site = GetSite(site.ID);

                // Raise event.
                SiteHandler.OnSiteRemoved(_site);

                // Remove site.
                string _storedProcedure = "spGarlaZaRemoveSite";
                DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                    site.ID);

                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Commit.
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Rollback.
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }
        public static Site ConstructSite(DbDataReader reader)
        {
            // The entity provider registered for Site builds the instance from the current reader
            // row; the cast fails if another provider type is registered.
            return (Site)((SiteEntityProvider)EntityProviderHandler.GetEntityProvider(typeof(Site))).GetEntityInstance(typeof(Site), reader);
        }
    }
}
namespace GarlaZa.Core
{
    public class GarlaZaEventArgs : ISiteAssignable
    {
        private string m_uniqueId;
        private string m_eventName;
        private int m_siteId;
        private object m_object;

        public GarlaZaEventArgs(string uniqueId, string eventName, object o)
            : this(uniqueId, eventName, null, o) { }
        public GarlaZaEventArgs(string uniqueId, string eventName)
            : this(uniqueId, eventName, null, null) { }
        public GarlaZaEventArgs(string uniqueId, string eventName, Site site)
            : this(uniqueId, eventName, site, null) { }
        public GarlaZaEventArgs(string uniqueId, string eventName, Site site, object o)
        {
            m_uniqueId = uniqueId;
            m_eventName = eventName;
            // Only the site ID is kept, with -1 meaning no site; the Site property looks the site
            // up again on every read.
            m_siteId = (site != null) ? site.ID : -1;
            m_object = o;
        }

        public string EventName
        {
            get
            {
                return m_eventName;
            }
            set
            {
                m_eventName = value;
            }
        }
        public Modules.ISite Site
        {
            get
            {
                // Get site from id.
                return SiteHandler.GetSite(m_siteId);
            }
            set
            {
                m_siteId = (value != null) ? value.ID : -1;
            }
        }
        public object Object
        {
            get
            {
                return m_object;
            }
            set
            {
                m_object = value;
            }
        }
        public string UniqueID
        {
            get
            {
                return m_uniqueId;
            }
            set
            {
                m_uniqueId = value;
            }
        }
    }
}
namespace GarlaZa.Core.Modules.Security {
    /// <summary>
    /// Abstract class with some support methods.
    /// </summary>
    public abstract class SecurityHandler
    {
        private const string GET_ACCESS_RIGHTS_CACHE_KEY = "GetAccessRights";

        private static readonly GetAccessRightsCacheObjectDelegate m_getAccessRightsDelegate
            = new GetAccessRightsCacheObjectDelegate(AccessRightFactory.GetAccessRights);

        protected abstract string GetUserTableName(Type type);
        protected abstract string GetGroupTableName(Type type);

        public delegate int GetAccessRightsCacheObjectDelegate(int objectID, int ownerID, string tableName);

        /// <summary>
        /// Constructor.
        /// </summary>
        protected SecurityHandler()
        {
        }

        /// <summary>
        /// Protected routine to get access rights explicitly set for an object.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="user">User.</param>
        /// <param name="type">Access right type.</param>
        /// <returns>Access rights.</returns>
        protected AccessRightsBase GetAccessRights(int objectID, IUser user, Type type)
        {
            return GetAccessRights(objectID, user.ID, GetUserTableName(type), type);
        }

        protected AccessRightsBase GetAccessRights(int objectID, IGroup group, Type type)
        {
            return GetAccessRights(objectID, group.ID, GetGroupTableName(type), type);
        }

        private AccessRightsBase GetAccessRights(int objectID, int ownerID, string tableName, Type type)
        {
            // Prepare cache key.
            string[] _key = { "GarlaZa", SecurityHandler.GET_ACCESS_RIGHTS_CACHE_KEY, tableName,
                                    objectID.ToString(), ownerID.ToString() };

            // Get from cache.
            int _accessLevel = (int)CacheHandler.GetCachedObject(m_getAccessRightsDelegate,
                new object[] { objectID, ownerID, tableName }, _key);
            // The rights type needs a public parameterless constructor; only the cached access
            // level is copied in, so each call returns a fresh instance.
            AccessRightsBase _rights = (AccessRightsBase)Activator.CreateInstance(type);

            // Construct access rights.
            _rights.AccessLevel = _accessLevel;
            // Return.
            return _rights;
        }

        /// <summary>
        /// Routine to SetUser right infomation for an item.
        /// </summary>
        /// <param name="objectID">Object.</param>
        /// <param name="user">User.</param>
        /// <param name="rights">Rights.</param>
        protected void SetAccessRights(int objectID, IUser user, AccessRightsBase rights)
        {
            Type _type = rights.GetType();
            SetAccessRights(objectID, user.ID, GetUserTableName(_type), rights);
        }

        /// <summary>
        /// Routine to SetUser right infomation for an item.
        /// </summary>
        /// <param name="objectID">Object.</param>
        /// <param name="group">Group.</param>
        /// <param name="rights">Rights.</param>
        protected void SetAccessRights(int objectID, IGroup group, AccessRightsBase rights)
        {
            Type _type = rights.GetType();
            SetAccessRights(objectID, group.ID, GetGroupTableName(_type), rights);
        }

        private void SetAccessRights(int objectID, int ownerID, string tableName, AccessRightsBase rights)
        {
            // Set access rights.
            AccessRightFactory.SetAccessRights(objectID, ownerID, tableName, rights.AccessLevel);

            // Prepare cache key.
            string[] _key = { "GarlaZa", SecurityHandler.GET_ACCESS_RIGHTS_CACHE_KEY, tableName, 
                                    objectID.ToString(), ownerID.ToString() };
            // Remove cache entry.
            CacheHandler.RemoveCachedObject(_key);
        }

        /// <summary>
        /// Routine to remove access to an object.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="group">Group.</param>
        /// <param name="type">Type.</param>
        protected void RemoveAccessRights(int objectID, IGroup group, Type type)
        {
            RemoveAccessRights(objectID, group.ID, GetGroupTableName(type));
        }

        /// <summary>
        /// Routine to remove access to an object.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="user">User.</param>
        /// <param name="type">Type.</param>
        protected void RemoveAccessRights(int objectID, IUser user, Type type)
        {
            RemoveAccessRights(objectID, user.ID, GetUserTableName(type));
        }

        private void RemoveAccessRights(int objectID, int ownerID, string tableName)
        {
            // Remove access rights.
            AccessRightFactory.RemoveAccessRights(objectID, ownerID, tableName);

            // Prepare cache key.
            string[] _key = { "GarlaZa", SecurityHandler.GET_ACCESS_RIGHTS_CACHE_KEY, tableName, 
                                    objectID.ToString(), ownerID.ToString() };
            // Remove cache entry.
            CacheHandler.RemoveCachedObject(_key);
        }

        /// <summary>
        /// Routine to remove access to an object.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="type">Type.</param>
        protected void RemoveAccessRights(int objectID, Type type)
        {
            string _userTableName = GetUserTableName(type);
            string _groupTableName = GetGroupTableName(type);

            // Remove access to tables.
            AccessRightFactory.RemoveAccessRights(objectID, _userTableName, _groupTableName);

            // Prepare cache key.
            string[] _userKey = { "GarlaZa", SecurityHandler.GET_ACCESS_RIGHTS_CACHE_KEY, _userTableName, 
                                    objectID.ToString() };
            // Remove cache entry.
            CacheHandler.RemoveCachedObject(_userKey);

            // Prepare cache key.
            string[] _groupKey = { "GarlaZa", SecurityHandler.GET_ACCESS_RIGHTS_CACHE_KEY, _groupTableName, 
                                    objectID.ToString() };
            // Remove cache entry.
            CacheHandler.RemoveCachedObject(_groupKey);
        }

        /// <summary>
        /// Routine to get all users with security rights for object.
        /// </summary>
        /// <param name="objectID">Object.</param>
        /// <param name="type">Right type.</param>
        /// <returns>Array of users.</returns>
        protected int[] GetUsers(int objectID, Type type)
        {
            return GetOwners(objectID, GetUserTableName(type));
        }

        /// <summary>
        /// Routine to get all groups with security rights for object.
        /// </summary>
        /// <param name="objectID">Object.</param>
        /// <param name="type">Right type.</param>
        /// <returns>Array of groups.</returns>
        protected int[] GetGroups(int objectID, Type type)
        {
            return GetOwners(objectID, GetGroupTableName(type));
        }

        private int[] GetOwners(int objectID, string tableName)
        {
            // Owner IDs are read from column 0 as integers; an object with no owners gives an
            // empty array, not null.
            ArrayList _owners = new ArrayList();
            try
            {
                // Get owners.
                string _storedProcedure = "spGarlaZaGetAccessOwnersForObject";
                using (IDataReader _reader = DatabaseHandler.GetReader(false, _storedProcedure, tableName, objectID))
                {
                    while (_reader.Read())
                    {
                        // Get owner.
                        int _owner = _reader.GetInt32(0);
                        // Add to collection.
                        _owners.Add(_owner);
                    }
                }
            }
            catch (Exception e)
            {
                // The table name and object ID are added to the message and the original exception
                // is kept as the inner exception.
                throw new Exception("Failed to get owners for object " + objectID + " in table: " + tableName, e);
            }
            // Return owners.
            return (int[])_owners.ToArray(typeof(int));
        }

        /// <summary>
        /// Protected routine to get Inherited AccessRights for an Object for a Group.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="group">Group.</param>
        /// <returns>AccessRights.</returns>
        private AccessRightsBase GetInheritedAccessRights(int objectID, IGroup group, Type type)
        {

            // Construct access right.
            AccessRightsBase _rights = (AccessRightsBase)Activator.CreateInstance(type);
            // Iterate through parent groups.
            foreach (IGroup _parent in group.ParentGroups)
            {
                // Get parent group access rights.
                _rights = _rights.Merge(GetAccessRights(objectID, _parent, type));
                // Check parent inherited rights.
                _rights = _rights.Merge(GetInheritedAccessRights(objectID, _parent, type));
            }
            // Return rights.
            return _rights;
        }

        /// <summary>
        /// Protected routine to get Inherited AccessRights for an Object for a User.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="user">User.</param>
        /// <returns>AccessRights.</returns>
        private AccessRightsBase GetInheritedAccessRights(int objectID, IUser user, Type type)
        {

            // Construct access right.
            AccessRightsBase _rights = (AccessRightsBase)Activator.CreateInstance(type);
            // Iterate through the user's groups.
            foreach (IGroup _parent in user.Groups)
            {
                // Get parent group access rights.
                _rights = _rights.Merge(GetAccessRights(objectID, _parent, type));
                // Check parent inherited rights.
                _rights = _rights.Merge(GetInheritedAccessRights(objectID, _parent, type));
            }
            // Return rights.
            return _rights;
        }

        /// <summary>
        /// Protected routine to get Extrinsic AccessRights for an Object for a User.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="user">User.</param>
        /// <returns>AccessRights.</returns>
        protected AccessRightsBase GetTotalAccessRights(int objectID, IUser user, Type type)
        {
            // Get tables.
            string _userTable = GetUserTableName(type);
            // Construct intrinsic right.
            AccessRightsBase _rights = null;
            // Get explicit user right.
            _rights = GetAccessRights(objectID, user, type);
            // Check inherited rights.
            _rights = _rights.Merge(GetInheritedAccessRights(objectID, user, type));
            // Return rights.
            return _rights;
        }

        /// <summary>
        /// Protected routine to get Extrinsic AccessRights for an Object for a Group.
        /// </summary>
        /// <param name="objectID">Object id.</param>
        /// <param name="group">Group.</param>
        /// <returns>AccessRights.</returns>
        protected AccessRightsBase GetTotalAccessRights(int objectID, IGroup group, Type type)
        {
            // Get tables.
            string _groupTable = GetGroupTableName(type);
            // Construct intrinsic right.
            AccessRightsBase _rights = null;
            // Get explicit group right.
            _rights = GetAccessRights(objectID, group, type);
            // Check inherited rights.
            _rights = _rights.Merge(GetInheritedAccessRights(objectID, group, type));
            // Return rights.
            return _rights;
        }
    }
}
namespace GarlaZa.Core.Modules
{
    public class ModuleTreeNode
    {
        private ModuleTreeNode m_parent;
        private ModuleTreeNodeCollection m_children;
        private string m_title;
        private string m_menuControl;
        private string m_smallIconUrl;
        private string m_largeIconUrl;
        private string m_navigateUrl;
        private string m_uniqueName;

        public ModuleTreeNode(string title, string menuControl, string navigateUrl)
            : this(title, menuControl, navigateUrl, null, null, null, null, new ModuleTreeNodeCollection()) { }

        public ModuleTreeNode(string title, string menuControl, string navigateUrl, string uniqueName)
            : this(title, menuControl, navigateUrl, null, null, uniqueName, null, new ModuleTreeNodeCollection()) { }

        public ModuleTreeNode(string title, string menuControl, string navigateUrl, string smallIconUrl, string largeIconUrl,
            string uniqueName, ModuleTreeNode parent, ModuleTreeNodeCollection children)
        {
            m_title = title;
            m_menuControl = menuControl;
            m_smallIconUrl = smallIconUrl;
            m_largeIconUrl = largeIconUrl;
            m_parent = parent;
            m_children = children;
            m_navigateUrl = navigateUrl;
            m_uniqueName = uniqueName;
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }
        public string SmallIconUrl
        {
            get
            {
                return m_smallIconUrl;
            }
            set
            {
                m_smallIconUrl = value;
            }
        }
        public string LargeIconUrl
        {
            get
            {
                return m_largeIconUrl;
            }
            set
            {
                m_largeIconUrl = value;
            }
        }
        public string UniqueName
        {
            get
            {
                return m_uniqueName;
            }
        }
        public string MenuControl
        {
            get
            {
                return m_menuControl;
            }
        }
        public string NavigateUrl
        {
            get
            {
                return m_navigateUrl;
            }
        }
        public ModuleTreeNode Parent
        {
            get
            {
                return m_parent;
            }
        }
        public ModuleTreeNodeCollection Children
        {
            get
            {
                return m_children;
            }
        }
    }
}
namespace GarlaZa.Core
{
	/// <summary>
	/// Event log entry type.
	/// </summary>
	public enum LogEntryType
	{
		/// <summary>
		/// Error entry.
		/// </summary>
		Error=1, 
		/// <summary>
		/// Warning entry.
		/// </summary>
		Warning=2, 
		/// <summary>
		/// Information entry.
		/// </summary>
		Information=4
	}
		/// <summary>
		/// Event handler delegate.
		/// </summary>
		public delegate void GarlaZaEventHandler(string sender, GarlaZaEventArgs e);
		/// <summary>
		/// Site event handler delegate.
		/// </summary>
		public delegate void SiteEventHandler(SiteEventArgs args);
			/// <summary>
		/// Handles event logging.
		/// </summary>
		public static class LogHandler
		{
		/// <summary>
		/// Routine to write log entry.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="type">Log entry type.</param>
		public static void WriteLogEntry(string message, LogEntryType type)
		{
			// Entries without an explicit source are written under the source name "GarlaZa".
			WriteLogEntry("GarlaZa", message, type);
		}

		/// <summary>
		/// Routine to write log entry.
		/// </summary>
		public static void WriteLogEntry(string source, string message, LogEntryType type)
		{
			// Any failure while writing, for example a missing event source or lacking permission,
			// is swallowed so logging never breaks the caller.
			try
			{
				// The cast relies on the enum values 1, 2 and 4 matching
				// System.Diagnostics.EventLogEntryType Error, Warning and Information.
				System.Diagnostics.EventLog.WriteEntry(source, message, (System.Diagnostics.EventLogEntryType)type);
			}
			catch
			{
				// Ignore - no operation.
			}
		}
	}
}
namespace GarlaZa.Core.Modules {
    /// <summary>
    /// Module interface.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Unique name for this module (used for administration).
        /// </summary>
        string UniqueName { get; }
        /// <summary>
        /// Tree node describing administration section.
        /// </summary>
        ModuleTreeNode AdministrationNode { get; }
        /// <summary>
        /// Event to handle application startup.
        /// </summary>
        void OnApplicationStart(ModuleContext context);
    }
}
