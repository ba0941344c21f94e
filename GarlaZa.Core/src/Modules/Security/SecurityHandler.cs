using System;
using System.Collections;
using System.Data;
using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;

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
            // Get explicit user right.
            AccessRightsBase _rights = GetAccessRights(objectID, user, type);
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
            // Get explicit group right.
            AccessRightsBase _rights = GetAccessRights(objectID, group, type);
            // Check inherited rights.
            _rights = _rights.Merge(GetInheritedAccessRights(objectID, group, type));
            // Return rights.
            return _rights;
        }
    }
}
