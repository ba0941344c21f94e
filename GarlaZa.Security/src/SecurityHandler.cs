/*
 * Provides the shared base for security back ends: subclasses supply user and group storage
 * through the abstract members, while this class validates arguments, reads access rights through
 * a path-keyed cache and clears that cache after writes. Each rights getter throws on a null
 * subject and returns an empty rights object for IDs below 1. Otherwise it passes a static
 * delegate bound to a SecurityFactory method, an argument array and a key path to
 * CacheHandler.GetCachedObject. Writers such as SetGroupSiteAccessRights call SecurityFactory
 * first and then remove the direct, inherited and total entries they affect, walking the group
 * tree below the changed group. Group and user change notifications are exposed as events raised
 * by the virtual On methods.
 */
using System;

#region GarlaZa namespaces
using GarlaZa.Core.Cache;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Security.Data;
#endregion GarlaZa namespaces

namespace GarlaZa.Security
{
    /// <summary>
    /// Serializable abstract base. The delegates are static, and the cache and factory are reached
    /// through static calls, so the instance state is only the two provided types and the event
    /// handler fields.
    /// </summary>
    [Serializable]
    public abstract class SecurityHandler : ISecurityHandler
    {
        #region Cache keys

        /// <summary>
        /// Cache paths are built from segments: "GarlaZa.Security", then GROUP_CACHE_KEY or
        /// USER_CACHE_KEY, the ID as text, one of the rights keys below, and finally the site ID,
        /// module name or rights type name. The getters and the clearing methods must build
        /// identical paths, or a stale entry survives a write.
        /// </summary>
        internal const string GROUP_CACHE_KEY = "Group";
        internal const string USER_CACHE_KEY = "User";

        /// <summary>
        /// Rights-kind segments. The Inherited and Total entries are the ones the clearing helpers
        /// remove for every group and user below a changed group, so these entries depend on rights
        /// held higher in the tree.
        /// </summary>
        internal const string TOTAL_SITE_ACCESS_RIGHTS_CACHE_KEY = "TotalSiteAccessRights";
        internal const string TOTAL_MODULE_ACCESS_RIGHTS_CACHE_KEY = "TotalModuleAccessRights";
        internal const string SITE_ACCESS_RIGHTS_CACHE_KEY = "SiteAccessRights";
        internal const string MODULE_ACCESS_RIGHTS_CACHE_KEY = "ModuleAccessRights";
        internal const string INHERITED_SITE_ACCESS_RIGHTS_CACHE_KEY = "InheritedSiteAccessRights";
        internal const string INHERITED_MODULE_ACCESS_RIGHTS_CACHE_KEY = "InheritedModuleAccessRights";
        /// <summary>
        /// Administrative entries end with the rights type's assembly-qualified name instead of a
        /// site ID or module name, so each requested type is cached under its own path.
        /// </summary>
        internal const string ADMINISTRATIVE_ACCESS_RIGHTS_CACHE_KEY = "AdministrativeAccessRights";
        internal const string INHERITED_ADMINISTRATIVE_ACCESS_RIGHTS_CACHE_KEY = "InheritedAdministrativeAccessRights";

        /// <summary>
        /// Module-level paths are "GarlaZa.Security", MODULE_CACHE_KEY, the module name, then
        /// MODULE_GROUPS_CACHE_KEY or MODULE_USERS_CACHE_KEY.
        /// </summary>
        internal const string MODULE_CACHE_KEY = "Module";
        internal const string MODULE_GROUPS_CACHE_KEY = "ModuleGroups";
        internal const string MODULE_USERS_CACHE_KEY = "ModuleUsers";

        #endregion Cache keys

        #region Administrative sections

        /// <summary>
        /// Public section IDs of the kind taken by the sectionId parameters. The values are not
        /// contiguous, because 2 is followed by 10, so looping over a numeric range would produce
        /// IDs that are not listed here.
        /// </summary>
        public const int ADMIN_SECTION_GARLAZA = 1;
        public const int ADMIN_SECTION_SYSTEM_SETTINGS = 2;
        public const int ADMIN_SECTION_SITES = 10;
        public const int ADMIN_SECTION_SECURITY = 11;

        #endregion Administrative sections
        
        #region Fields

        /// <summary>
        /// Concrete user and group types, set once by the constructor after it checks that they
        /// derive from User and Group. They are read back through ProvidedUserType and
        /// ProvidedGroupType.
        /// </summary>
        private System.Type m_userType;
		private System.Type m_groupType;

        #region Cached Method Delegates

        /// <summary>
        /// Each delegate is bound once per type and shared by all handler instances. Every getter
        /// hands one of these to CacheHandler.GetCachedObject, so the key path the getter builds
        /// and the factory method named here must describe the same rights kind.
        /// </summary>
        private static readonly GetTotalGroupSiteAccessRightsCacheObjectDelegate m_getTotalGroupSiteAccessRightsCacheObjectDelegate = new GetTotalGroupSiteAccessRightsCacheObjectDelegate(SecurityFactory.GetTotalGroupSiteAccessRights);
        private static readonly GetTotalGroupModuleAccessRightsCacheObjectDelegate m_getTotalGroupModuleAccessRightsCacheObjectDelegate = new GetTotalGroupModuleAccessRightsCacheObjectDelegate(SecurityFactory.GetTotalGroupModuleAccessRights);
        private static readonly GetGroupSiteAccessRightsCacheObjectDelegate m_getGroupSiteAccessRightsCacheObjectDelegate = new GetGroupSiteAccessRightsCacheObjectDelegate(SecurityFactory.GetGroupSiteAccessRights);
        private static readonly GetGroupModuleAccessRightsCacheObjectDelegate m_getGroupModuleAccessRightsCacheObjectDelegate = new GetGroupModuleAccessRightsCacheObjectDelegate(SecurityFactory.GetGroupModuleAccessRights);
        private static readonly GetTotalUserSiteAccessRightsCacheObjectDelegate m_getTotalUserSiteAccessRightsCacheObjectDelegate = new GetTotalUserSiteAccessRightsCacheObjectDelegate(SecurityFactory.GetTotalUserSiteAccessRights);
        private static readonly GetTotalUserModuleAccessRightsCacheObjectDelegate m_getTotalUserModuleAccessRightsCacheObjectDelegate = new GetTotalUserModuleAccessRightsCacheObjectDelegate(SecurityFactory.GetTotalUserModuleAccessRights);
        private static readonly GetUserSiteAccessRightsCacheObjectDelegate m_getUserSiteAccessRightsCacheObjectDelegate = new GetUserSiteAccessRightsCacheObjectDelegate(SecurityFactory.GetUserSiteAccessRights);
        private static readonly GetUserModuleAccessRightsCacheObjectDelegate m_getUserModuleAccessRightsCacheObjectDelegate = new GetUserModuleAccessRightsCacheObjectDelegate(SecurityFactory.GetUserModuleAccessRights);
        private static readonly GetInheritedUserModuleAccessRightsCacheObjectDelegate m_getInheritedUserModuleAccessRightsCacheObjectDelegate = new GetInheritedUserModuleAccessRightsCacheObjectDelegate(SecurityFactory.GetInheritedUserModuleAccessRights);
        private static readonly GetInheritedUserSiteAccessRightsCacheObjectDelegate m_getInheritedUserSiteAccessRightsCacheObjectDelegate = new GetInheritedUserSiteAccessRightsCacheObjectDelegate(SecurityFactory.GetInheritedUserSiteAccessRights);
        private static readonly GetInheritedGroupSiteAccessRightsCacheObjectDelegate m_getInheritedGroupSiteAccessRightsCacheObjectDelegate = new GetInheritedGroupSiteAccessRightsCacheObjectDelegate(SecurityFactory.GetInheritedGroupSiteAccessRights);
        private static readonly GetInheritedGroupModuleAccessRightsCacheObjectDelegate m_getInheritedGroupModuleAccessRightsCacheObjectDelegate = new GetInheritedGroupModuleAccessRightsCacheObjectDelegate(SecurityFactory.GetInheritedGroupModuleAccessRights);
        private static readonly GetGroupAdministrativeAccessRightsCacheObjectDelegate m_getGroupAdministrativeAccessRightsCacheObjectDelegate = new GetGroupAdministrativeAccessRightsCacheObjectDelegate(SecurityFactory.GetGroupAdministrativeAccessRights);
        private static readonly GetUserAdministrativeAccessRightsCacheObjectDelegate m_getUserAdministrativeAccessRightsCacheObjectDelegate = new GetUserAdministrativeAccessRightsCacheObjectDelegate(SecurityFactory.GetUserAdministrativeAccessRights);
        /// <summary>
        /// Unlike the other inherited and administrative delegates, this one takes no
        /// SecurityHandler. Its getter therefore passes a two-element argument array.
        /// </summary>
        private static readonly GetInheritedUserAdministrativeAccessRightsCacheObjectDelegate m_getInheritedUserAdministrativeAccessRightsCacheObjectDelegate = new GetInheritedUserAdministrativeAccessRightsCacheObjectDelegate(SecurityFactory.GetInheritedUserAdministrativeAccessRights);
        private static readonly GetInheritedGroupAdministrativeAccessRightsCacheObjectDelegate m_getInheritedGroupAdministrativeAccessRightsCacheObjectDelegate = new GetInheritedGroupAdministrativeAccessRightsCacheObjectDelegate(SecurityFactory.GetInheritedGroupAdministrativeAccessRights);

        #region Delegate signatures

        /// <summary>
        /// Total variants take the handler as a third argument, in addition to the subject and the
        /// target.
        /// </summary>
        public delegate ISiteAccessRights GetTotalGroupSiteAccessRightsCacheObjectDelegate(Group group, ISite site, SecurityHandler securityHandler);
        public delegate IModuleAccessRights GetTotalGroupModuleAccessRightsCacheObjectDelegate(Group group, String module, SecurityHandler securityHandler);

        /// <summary>
        /// Direct variants take only the subject and the target, so their getters pass two-element
        /// argument arrays.
        /// </summary>
        public delegate ISiteAccessRights GetGroupSiteAccessRightsCacheObjectDelegate(Group group, ISite site);
        public delegate IModuleAccessRights GetGroupModuleAccessRightsCacheObjectDelegate(Group group, String module);

        public delegate ISiteAccessRights GetTotalUserSiteAccessRightsCacheObjectDelegate(User user, ISite site, SecurityHandler securityHandler);
        public delegate IModuleAccessRights GetTotalUserModuleAccessRightsCacheObjectDelegate(User user, String module, SecurityHandler securityHandler);

        public delegate ISiteAccessRights GetUserSiteAccessRightsCacheObjectDelegate(User user, ISite site);
        public delegate IModuleAccessRights GetUserModuleAccessRightsCacheObjectDelegate(User user, String module);

        /// <summary>
        /// Inherited site and module variants carry the handler, like the totals.
        /// </summary>
        public delegate ISiteAccessRights GetInheritedUserSiteAccessRightsCacheObjectDelegate(User user, ISite site, SecurityHandler securityHandler);
        public delegate IModuleAccessRights GetInheritedUserModuleAccessRightsCacheObjectDelegate(User user, String module, SecurityHandler securityHandler);

        public delegate ISiteAccessRights GetInheritedGroupSiteAccessRightsCacheObjectDelegate(Group group, ISite site, SecurityHandler securityHandler);
        public delegate IModuleAccessRights GetInheritedGroupModuleAccessRightsCacheObjectDelegate(Group group, String module, SecurityHandler securityHandler);


        /// <summary>
        /// Administrative variants take the requested rights type in place of a site or module.
        /// That type also supplies the last cache key segment, through its assembly-qualified name.
        /// </summary>
        public delegate IAdministrativeAccessRights GetGroupAdministrativeAccessRightsCacheObjectDelegate(Group group, System.Type type, SecurityHandler securityHandler);
        public delegate IAdministrativeAccessRights GetUserAdministrativeAccessRightsCacheObjectDelegate(User user, System.Type type, SecurityHandler securityHandler);

        /// <summary>
        /// This is the only inherited or administrative signature without a SecurityHandler
        /// parameter.
        /// </summary>
        public delegate IAdministrativeAccessRights GetInheritedUserAdministrativeAccessRightsCacheObjectDelegate(User user, System.Type type);
        public delegate IAdministrativeAccessRights GetInheritedGroupAdministrativeAccessRightsCacheObjectDelegate(Group group, System.Type type, SecurityHandler securityHandler);

        #endregion Delegate signatures
        
        #endregion Cached Method Delegates

        #endregion Fields

        #region Methods

        #region Abstract methods

        /// <summary>
        /// Read by AddUser(IUser, int) as an argument to SecurityFactory.AddUser, so the value is
        /// taken before that call runs.
        /// </summary>
        public abstract int UserCount { get; }
        
        public abstract string DisplayName { get; }

        public abstract string UniqueName { get; }

		public abstract IUser NewUser { get; }

        public abstract IUser CurrentUser { get; }

		public abstract IGroup NewGroup { get; }

		public abstract UserCollection GetGroupUsers(IGroup group);

		/// <summary>
		/// The cache-clearing helpers do not call these hierarchy queries. They walk IGroup.Groups
		/// and IGroup.Users directly.
		/// </summary>
		public abstract GroupCollection GetChildGroups(IGroup parentGroup);

		public abstract GroupCollection GetParentGroups(IGroup childGroup);

		public abstract GroupCollection GetUserGroups(IUser user);
        
		/// <summary>
		/// Returns success as the bool and the matched user through the out parameter. As C#
		/// requires for out parameters, implementations must assign user on every return path.
		/// </summary>
		public abstract bool AuthenticateUser(string userName, string passWord, out IUser user);


        
		/// <summary>
		/// The writers below remove the path entries Module/name/ModuleGroups and
		/// Module/name/ModuleUsers after module rights change.
		/// </summary>
		public abstract UserCollection GetModuleUsers(string module);

		public abstract GroupCollection GetModuleGroups(string module);



		public abstract UserCollection GetSiteUsers(ISite site);

        public abstract GroupCollection GetSiteGroups(ISite site);

		public abstract IGroup GetGroup(int id);

        public abstract IGroup GetGroupByName(string name);

		public abstract GroupCollection GetGroups();

		public abstract GroupCollection FindGroups(string searchFor);
        
		public abstract IUser GetUser(int id);

		public abstract IUser GetUserByUserName(string userName);

		public abstract UserCollection GetUsersByEMail(string email);

        public abstract UserCollection GetUsersByAlias(string alias);

        public abstract IUser GetUser(int id, bool loadAll);

		public abstract UserCollection GetUsers();

		public abstract UserCollection FindUsers(string searchFor);

        /// <summary>
        /// These take a section ID such as the ADMIN_SECTION constants.
        /// </summary>
        public abstract GroupCollection GetAdministrativeAccessRightGroups(int sectionId);

        public abstract UserCollection GetAdministrativeAccessRightUsers(int sectionId);

        /// <summary>
        /// The section ID comes before the subject here, while the administrative getters take the
        /// subject first.
        /// </summary>
        public abstract void RemoveUserAdministrativeAccessRights(int section, IUser user);

        public abstract void RemoveGroupAdministrativeAccessRights(int section, IGroup group);

        #endregion
        
        #region Event raisers

        /// <summary>
        /// Invokes every subscribed RemovedGroup handler synchronously, in subscription order, with
        /// this handler as sender. With no subscribers the call does nothing. The method is
        /// virtual, so a subclass can do work before or after raising.
        /// </summary>
        public virtual void OnRemoveGroup(IRemoveGroupEventArgs args)
        {
            if(m_removedGroupEventHandler != null)
            {
                m_removedGroupEventHandler(this, args);
            }
        }

        /// <summary>
        /// CreatedGroup follows the same pattern: nothing happens without subscribers, otherwise
        /// each handler runs on the calling thread with this as sender.
        /// </summary>
        public virtual void OnCreateGroup(ICreateGroupEventArgs args)
        {
            if(m_createdGroupEventHandler != null)
            {
                m_createdGroupEventHandler(this, args);
            }
        }

        /// <summary>
        /// UpdatedGroup is raised the same way as the other group events.
        /// </summary>
        public virtual void OnUpdateGroup(IUpdateGroupEventArgs args)
        {
            if(m_updatedGroupEventHandler != null)
            {
                m_updatedGroupEventHandler(this, args);
            }
        }




        /// <summary>
        /// This and the following user raisers follow the group pattern: a null-check on the
        /// handler field, then a synchronous multicast call.
        /// </summary>
        public virtual void OnCreateUser(ICreateUserEventArgs args)
        {
            if(m_createdUserEventHandler != null)
            {
                m_createdUserEventHandler(this, args);
            }
        }

        public virtual void OnRemoveUser(IRemoveUserEventArgs args)
        {
            if(m_removedUserEventHandler != null)
            {
                m_removedUserEventHandler(this, args);
            }
        }

        public virtual void OnRestoreUser(IRestoreUserEventArgs args)
        {
            if(m_restoredUserEventHandler != null)
            {
                m_restoredUserEventHandler(this, args);
            }
        }

        public virtual void OnUpdateUser(IUpdateUserEventArgs args)
        {
            if(m_updatedUserEventHandler != null)
            {
                m_updatedUserEventHandler(this, args);
            }
        }

        /// <summary>
        /// Raises ChangedUserPassword with the supplied args unchanged. Nothing is inspected or
        /// filtered here.
        /// </summary>
        public virtual void OnChangeUserPassword(IChangeUserPasswordEventArgs args)
        {
            if(m_changedUserPasswordEventHandler != null)
            {
                m_changedUserPasswordEventHandler(this, args);
            }
        }

        #region Events

        //group
        private GroupRemoveEventHandler m_removedGroupEventHandler;

        /// <summary>
        /// The custom accessors are marked Synchronized, which locks on this instance. Concurrent
        /// subscribe and unsubscribe calls therefore cannot lose a handler while the delegate list
        /// is being combined or split.
        /// </summary>
        public event GroupRemoveEventHandler RemovedGroup
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            add
            {
                m_removedGroupEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            remove
            {
                // Removing a handler that was never added leaves the delegate list unchanged.
                m_removedGroupEventHandler -= value;
            }
        }

        private GroupCreateEventHandler m_createdGroupEventHandler;

        /// <summary>
        /// Uses the same locked add and remove pattern as RemovedGroup.
        /// </summary>
        public event GroupCreateEventHandler CreatedGroup
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            add
            {
                m_createdGroupEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            remove
            {
                m_createdGroupEventHandler -= value;
            }
        }

        private GroupUpdateEventHandler m_updatedGroupEventHandler;

        /// <summary>
        /// Uses the same locked add and remove pattern as RemovedGroup.
        /// </summary>
        public event GroupUpdateEventHandler UpdatedGroup
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            add
            {
                m_updatedGroupEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            remove
            {
                m_updatedGroupEventHandler -= value;
            }
        }


        //user
        private UserCreateEventHandler m_createdUserEventHandler;

        /// <summary>
        /// The user events repeat the locked accessor pattern, each over its own private handler
        /// field.
        /// </summary>
        public event UserCreateEventHandler CreatedUser
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            
            add
            {
                m_createdUserEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            
            remove
            {
                m_createdUserEventHandler -= value;
            }
        }

        private RemoveUserEventHandler m_removedUserEventHandler;

        public event RemoveUserEventHandler RemovedUser
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            
            add
            {
                m_removedUserEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            
            remove
            {
                m_removedUserEventHandler -= value;
            }
        }

        private RestoreUserEventHandler m_restoredUserEventHandler;

        public event RestoreUserEventHandler RestoredUser
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            
            add
            {
                m_restoredUserEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            
            remove
            {
                m_restoredUserEventHandler -= value;
            }
        }

        private UpdateUserEventHandler m_updatedUserEventHandler;

        public event UpdateUserEventHandler UpdatedUser
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            add
            {
                m_updatedUserEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            remove
            {
                m_updatedUserEventHandler -= value;
            }
        }


        private ChangeUserPasswordEventHandler m_changedUserPasswordEventHandler;

        public event ChangeUserPasswordEventHandler ChangedUserPassword
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            add
            {
                m_changedUserPasswordEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            remove
            {
                m_changedUserPasswordEventHandler -= value;
            }
        }


        #endregion Events

        #endregion Event raisers

        #region Accessor methods

        /// <summary>
        /// Both types must be strict subclasses. Type.IsSubclassOf returns false for the type
        /// itself, so passing typeof(User) or typeof(Group) directly throws ArgumentException. The
        /// null checks run first, so a null argument gets ArgumentNullException rather than a
        /// failure inside IsSubclassOf.
        /// </summary>
        protected SecurityHandler(System.Type userType, System.Type groupType)
        {
            if(userType == null)
            {
                throw new System.ArgumentNullException("userType");
            }

            if(groupType == null)
            {
                throw new System.ArgumentNullException("groupType");
            }

            if(!userType.IsSubclassOf(typeof(User)))
            {
                throw new System.ArgumentException(String.Format("'{0}' is not a subclass of '{1}'.", userType, typeof(User)), "userType");
            }

            if(!groupType.IsSubclassOf(typeof(Group)))
            {
                throw new System.ArgumentException(String.Format("'{0}' is not a subclass of '{1}'.", groupType, typeof(Group)), "groupType");
            }

            m_userType = userType;
            m_groupType = groupType;
        }

		/// <summary>
		/// Virtual, so a subclass may override what is reported here. The base version returns the
		/// validated constructor argument.
		/// </summary>
		public virtual Type ProvidedUserType
		{
			get{ return m_userType; }
		}

		public virtual Type ProvidedGroupType
		{
			get{ return m_groupType; }
		}

        /// <summary>
        /// Forwards to SecurityFactory; the handler itself holds no section list.
        /// </summary>
        public virtual int[] AdminSections
        {
            get{ return SecurityFactory.AdminSections; }
        }

        /// <summary>
        /// Maps a section ID to its rights type through SecurityFactory. The misspelled name is
        /// part of the public surface.
        /// </summary>
        public virtual Type GetAdminstrativeAccessRightType(int sectionId)
        {
            return SecurityFactory.GetAdminstrativeAccessRightType(sectionId);
        }

        #endregion

		#region Access Rights

		/// <summary>
		/// Null arguments throw. A group or site ID below 1, such as 0 for an unsaved object, gets
		/// a new empty SiteAccessRights without touching the cache, so unsaved objects never create
		/// cache entries. Unlike its sibling getters, this one casts to the interface, so any
		/// ISiteAccessRights implementation from the factory is accepted.
		/// </summary>
		public virtual ISiteAccessRights GetTotalGroupSiteAccessRights(IGroup group, ISite site)
		{
			if(group == null)
			{
				throw new ArgumentNullException("group");
			}

            if(site == null)
            {
                throw new ArgumentNullException("site");
            }


            if (group.ID < 1)
            {
                return new SiteAccessRights();
            }

            if (site.ID < 1)
            {
                return new SiteAccessRights();
            }

            // Cache path for the computed total is namespace, "Group", group ID, kind, site ID.
            // Group 7 on site 3 gives ("GarlaZa.Security", "Group", "7", "TotalSiteAccessRights",
            // "3"). The object array is the argument list handed to CacheHandler with the
            // delegate, so it must match the delegate's parameter order.
            return (ISiteAccessRights)CacheHandler.GetCachedObject(m_getTotalGroupSiteAccessRightsCacheObjectDelegate,
                new object[]{group, site, this},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), TOTAL_SITE_ACCESS_RIGHTS_CACHE_KEY, site.ID.ToString());
		}
						
		/// <summary>
		/// module is not checked here; it goes straight into both the argument array and the key
		/// path. Group IDs below 1 return a new empty ModuleAccessRights.
		/// </summary>
		public virtual IModuleAccessRights GetTotalGroupModuleAccessRights(IGroup group, String module)
		{
			if(group == null)
			{
				throw new ArgumentNullException("group");
			}

            if (group.ID < 1)
            {
                return new ModuleAccessRights();
            }

            // The module name is the last key segment exactly as passed. Group 7 and module "News"
            // give ("GarlaZa.Security", "Group", "7", "TotalModuleAccessRights", "News").
            return (IModuleAccessRights)CacheHandler.GetCachedObject(m_getTotalGroupModuleAccessRightsCacheObjectDelegate,
                new object[]{group, module, this},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), TOTAL_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
        }
        
        

		/// <summary>
		/// Returns the group's own site rights, cached under SiteAccessRights. The result is cast
		/// to the concrete SiteAccessRights, so the cached object must be that class or derive from
		/// it, or an InvalidCastException is thrown.
		/// </summary>
		public virtual ISiteAccessRights GetGroupSiteAccessRights(IGroup group, ISite site)
		{
			if(group == null)
			{
				throw new ArgumentNullException("group");
			}

            if(site == null)
            {
                throw new ArgumentNullException("site");
            }

            if (group.ID < 1)
            {
                return new SiteAccessRights();
            }

            if (site.ID < 1)
            {
                return new SiteAccessRights();
            }

            // Group 7 on site 3 reads ("GarlaZa.Security", "Group", "7", "SiteAccessRights", "3").
            // This is the same path that SetGroupSiteAccessRights removes for site 3.
            return (SiteAccessRights)CacheHandler.GetCachedObject(m_getGroupSiteAccessRightsCacheObjectDelegate,
                new object[]{group, site},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), SITE_ACCESS_RIGHTS_CACHE_KEY, site.ID.ToString());
		}

		/// <summary>
		/// Returns the group's own module rights, keyed by module name. These are the entries
		/// removed by SetGroupModuleAccessRights and RemoveGroupModuleAccessRights.
		/// </summary>
		public virtual IModuleAccessRights GetGroupModuleAccessRights(IGroup group, String module)
		{
			if(group == null)
			{
				throw new ArgumentNullException("group");
			}

            if (group.ID < 1)
            {
                return new ModuleAccessRights();
            }

            return (ModuleAccessRights)CacheHandler.GetCachedObject(m_getGroupModuleAccessRightsCacheObjectDelegate,
                new object[]{group, module},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
		}




        /// <summary>
        /// Turns a rights object into an int level through SecurityFactory. It is protected
        /// virtual, so a subclass can substitute its own scoring; the module variant below works
        /// the same way.
        /// </summary>
        protected virtual int CalculateSiteAccessLevel(ISiteAccessRights accessRights)
        {
            return SecurityFactory.CalculateSiteAccessLevel(accessRights);
        }
		
        protected virtual int CalculateModuleAccessLevel(IModuleAccessRights accessRights)
        {
            return SecurityFactory.CalculateModuleAccessLevel(accessRights);
        }





		/// <summary>
		/// User counterpart of GetTotalGroupSiteAccessRights, using the User segment.
		/// SetUserSiteAccessRights and RemoveUserSiteAccessRights remove this entry for each site
		/// they touch. The result is cast to the concrete SiteAccessRights.
		/// </summary>
		public virtual ISiteAccessRights GetTotalUserSiteAccessRights(IUser user, ISite site)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

            if(site == null)
            {
                throw new ArgumentNullException("site");
            }


            if (user.ID < 1)
            {
                return new SiteAccessRights();
            }

            if (site.ID < 1)
            {
                return new SiteAccessRights();
            }

            return (SiteAccessRights)CacheHandler.GetCachedObject(m_getTotalUserSiteAccessRightsCacheObjectDelegate,
                new object[]{user, site, this},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), TOTAL_SITE_ACCESS_RIGHTS_CACHE_KEY, site.ID.ToString());
		}
						
		/// <summary>
		/// Keyed by user ID and module name. User IDs below 1 give a new empty ModuleAccessRights,
		/// and module is not validated.
		/// </summary>
		public virtual IModuleAccessRights GetTotalUserModuleAccessRights(IUser user, String module)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

            if (user.ID < 1)
            {
                return new ModuleAccessRights();
            }

            return (ModuleAccessRights)CacheHandler.GetCachedObject(m_getTotalUserModuleAccessRightsCacheObjectDelegate,
                new object[]{user, module, this},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), TOTAL_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
		}
		


		

		/// <summary>
		/// Returns the user's direct site rights. User 20 on site 3 reads ("GarlaZa.Security",
		/// "User", "20", "SiteAccessRights", "3").
		/// </summary>
		public virtual ISiteAccessRights GetUserSiteAccessRights(IUser user, ISite site)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

            if(site == null)
            {
                throw new ArgumentNullException("site");
            }
            

            if (user.ID < 1)
            {
                return new SiteAccessRights();
            }

            if (site.ID < 1)
            {
                return new SiteAccessRights();
            }
            
            return (SiteAccessRights)CacheHandler.GetCachedObject(m_getUserSiteAccessRightsCacheObjectDelegate,
                new object[]{user, site},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), SITE_ACCESS_RIGHTS_CACHE_KEY, site.ID.ToString());
		}

		/// <summary>
		/// Returns the user's direct module rights. The argument array has two elements, matching
		/// the delegate that has no handler parameter.
		/// </summary>
		public virtual IModuleAccessRights GetUserModuleAccessRights(IUser user, String module)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

            if (user.ID < 1)
            {
                return new ModuleAccessRights();
            }

            return (ModuleAccessRights)CacheHandler.GetCachedObject(m_getUserModuleAccessRightsCacheObjectDelegate,
                new object[]{user, module},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
		}





        /// <summary>
        /// Reads the InheritedSiteAccessRights entry. ClearInheritedSiteAccessRightsCaches removes
        /// this entry for each user it reaches under a changed group. Being protected internal, it
        /// is callable from this assembly and from subclasses.
        /// </summary>
        protected internal virtual ISiteAccessRights GetInheritedUserSiteAccessRights(IUser user, ISite site)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

            if(site == null)
            {
                throw new ArgumentNullException("site");
            }


            if (user.ID < 1)
            {
                return new SiteAccessRights();
            }

            if (site.ID < 1)
            {
                return new SiteAccessRights();
            }

            return (SiteAccessRights)CacheHandler.GetCachedObject(m_getInheritedUserSiteAccessRightsCacheObjectDelegate,
                new object[]{user, site, this},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), INHERITED_SITE_ACCESS_RIGHTS_CACHE_KEY, site.ID.ToString());
        }

        /// <summary>
        /// Follows the same null and ID rules as the other module getters. The handler is passed so
        /// the factory method receives it as its third argument.
        /// </summary>
        protected internal virtual IModuleAccessRights GetInheritedUserModuleAccessRights(IUser user, String module)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

            if (user.ID < 1)
            {
                return new ModuleAccessRights();
            }

            return (ModuleAccessRights)CacheHandler.GetCachedObject(m_getInheritedUserModuleAccessRightsCacheObjectDelegate,
                new object[]{user, module, this},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), INHERITED_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
        }





        

        

        /// <summary>
        /// Not virtual, unlike the user counterparts, so subclasses cannot replace how a group's
        /// inherited site rights are fetched.
        /// </summary>
        protected internal ISiteAccessRights GetInheritedGroupSiteAccessRights(IGroup group, ISite site)
        {
            if(group == null)
            {
                throw new System.ArgumentNullException("group");
            }

            if(site == null)
            {
                throw new System.ArgumentNullException("site");
            }

            if (group.ID < 1)
            {
                return new SiteAccessRights();
            }

            if (site.ID < 1)
            {
                return new SiteAccessRights();
            }

            return (SiteAccessRights)CacheHandler.GetCachedObject(m_getInheritedGroupSiteAccessRightsCacheObjectDelegate,
                new object[]{group, site, this},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), INHERITED_SITE_ACCESS_RIGHTS_CACHE_KEY, site.ID.ToString());
        }
        
        /// <summary>
        /// Non-virtual group module counterpart. Group 8 with module "News" reads
        /// ("GarlaZa.Security", "Group", "8", "InheritedModuleAccessRights", "News").
        /// </summary>
        protected internal IModuleAccessRights GetInheritedGroupModuleAccessRights(IGroup group, String module)
        {
            if(group == null)
            {
                throw new System.ArgumentNullException("group");
            }

            if (group.ID < 1)
            {
                return new ModuleAccessRights();
            }

            return (ModuleAccessRights)CacheHandler.GetCachedObject(m_getInheritedGroupModuleAccessRightsCacheObjectDelegate,
                new object[]{group, module, this},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), INHERITED_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
        }
        

        #endregion Access Rights

        #region Core methods


        #region Groups


        /// <summary>
        /// Checks run in this order: null, saved ID, then concrete Group type. The first failure
        /// throws before SecurityFactory is called, and the cast to Group relies on the preceding
        /// is-check.
        /// </summary>
        public virtual void RemoveGroup(IGroup group)
		{
			if(group == null)
			{
				throw new ArgumentNullException("group");
			}
            
			if(group.ID < 1)
			{
				throw new ArgumentException("The group object has not been commited to the database.", "group");
			}

			if(!(group is GarlaZa.Security.Group))
            {
                throw new ArgumentException(string.Format("The group must inherit '{0}' for this operation to be successful.", typeof(Group)), "group");
            }


            SecurityFactory.RemoveGroup((Group)group);
		}

		/// <summary>
		/// Performs the same checks as RemoveGroup, then passes this handler along to
		/// SecurityFactory.UpdateGroup.
		/// </summary>
		public virtual void UpdateGroup(IGroup group)
		{
			if(group == null)
			{
				throw new ArgumentNullException("group");
			}

			if(group.ID < 1)
			{
				throw new ArgumentException("The group object has not been commited to the database.", "group");
			}

			if(!(group is GarlaZa.Security.Group))
            {
                throw new ArgumentException(string.Format("The group must inherit '{0}' for this operation to be successful.", typeof(Group)), "group");
            }


            SecurityFactory.UpdateGroup((Group)group, this);
		}

        /// <summary>
        /// Internal writer for a group's site rights. Storage is written first and cache entries
        /// are removed afterwards. Any entry re-cached by a read during the write is therefore
        /// still removed once clearing runs. Only sites that appear as keys in
        /// group.SiteAccessRights are cleared.
        /// </summary>
        internal void SetGroupSiteAccessRights(Group group)
        {
            if(group == null)
            {
                throw new ArgumentNullException("group");
            }

            if(group.ID < 1)
            {
                throw new ArgumentException("The group object has not been commited to the database.", "group");
            }


            SecurityFactory.SetGroupSiteAccessRights(group);
            
            // For group 7 with keys {3, 5}, Group/7/SiteAccessRights/3 and /5 are removed. Then
            // the inherited and total site entries of every group and user below group 7 are
            // removed for sites 3 and 5.
            foreach(int siteId in group.SiteAccessRights.Keys)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
                
                ClearInheritedSiteAccessRightsCaches(group, siteId);
            }
        }

		/// <summary>
		/// Module writer. Each key of group.ModuleAccessRights is a module name whose entries are
		/// cleared after the storage call.
		/// </summary>
		internal void SetGroupModuleAccessRights(Group group)
		{
			if(group == null)
			{
				throw new ArgumentNullException("group");
			}

			if(group.ID < 1)
			{
				throw new ArgumentException("The group object has not been commited to the database.", "group");
			}


			SecurityFactory.SetGroupModuleAccessRights(group);
            
			// Drops the group's own direct entry and the cached list of groups for each module,
			// since the set of groups holding rights on it may differ after the write. Then the
			// inherited and total entries below this group are cleared.
			foreach(string module in group.ModuleAccessRights.Keys)
			{
				CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
				CacheHandler.RemoveCachedObject("GarlaZa.Security", MODULE_CACHE_KEY, module, MODULE_GROUPS_CACHE_KEY);
                
                ClearInheritedModuleAccessRightsCaches(group, module);
			}
		}


        /// <summary>
        /// Depth-first walk over group.Groups. For each child it removes the child's inherited and
        /// total module entries and recurses into the child. It then removes the same two entries
        /// for the users of the current group. The starting group's own entries are not touched.
        /// There is no visited set, so the walk ends only if the hierarchy has no cycles, and a
        /// group reached by two paths is cleared twice.
        /// </summary>
        private void ClearInheritedModuleAccessRightsCaches(IGroup group, string module)
        {
            foreach(IGroup childGroup in group.Groups)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, childGroup.ID.ToString(), INHERITED_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
                CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, childGroup.ID.ToString(), TOTAL_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
                
                this.ClearInheritedModuleAccessRightsCaches(childGroup, module);
            }

            // Users are taken at every level. If group 7 holds child group 8 and user 20 is in
            // group 8, user 20 is cleared during the recursive call for group 8.
            foreach(IUser user in group.Users)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), INHERITED_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
                CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), TOTAL_MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
            }
        }

        /// <summary>
        /// Site version of the same walk, keyed by the site ID as text. For site 3 and child 8 it
        /// removes Group/8/InheritedSiteAccessRights/3 and Group/8/TotalSiteAccessRights/3.
        /// </summary>
        private void ClearInheritedSiteAccessRightsCaches(IGroup group, int siteId)
        {
            foreach(IGroup childGroup in group.Groups)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, childGroup.ID.ToString(), INHERITED_SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
                CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, childGroup.ID.ToString(), TOTAL_SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
                
                this.ClearInheritedSiteAccessRightsCaches(childGroup, siteId);
            }

            foreach(IUser user in group.Users)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), INHERITED_SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
                CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), TOTAL_SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
            }
        }

        /// <summary>
        /// Iterates the IDs in group.RemovedSiteAccessRights, not the SiteAccessRights keys. Sites
        /// that remain only in SiteAccessRights keep their cache entries.
        /// </summary>
        internal void RemoveGroupSiteAccessRights(Group group)
        {
            if(group == null)
            {
                throw new ArgumentNullException("group");
            }

            if(group.ID < 1)
            {
                throw new ArgumentException("The group object has not been commited to the database.", "group");
            }


            SecurityFactory.RemoveGroupSiteAccessRights(group);

            foreach(int siteId in group.RemovedSiteAccessRights)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
                
                ClearInheritedSiteAccessRightsCaches(group, siteId);
            }
        }
        
        /// <summary>
        /// Module version of RemoveGroupSiteAccessRights. Its validation matches the other internal
        /// writers.
        /// </summary>
        internal void RemoveGroupModuleAccessRights(Group group)
        {
            if(group == null)
            {
                throw new ArgumentNullException("group");
            }

            if(group.ID < 1)
            {
                throw new ArgumentException("The group object has not been commited to the database.", "group");
            }


            SecurityFactory.RemoveGroupModuleAccessRights(group);
			
            // Same as for sites: each module whose rights were removed loses the group's direct
            // entry, its cached group list and the inherited and total entries below this group.
            foreach(string module in group.RemovedModuleAccessRights)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), MODULE_ACCESS_RIGHTS_CACHE_KEY, module);
                CacheHandler.RemoveCachedObject("GarlaZa.Security", MODULE_CACHE_KEY, module, MODULE_GROUPS_CACHE_KEY);
                
                ClearInheritedModuleAccessRightsCaches(group, module);
            }

        }
        
		/// <summary>
		/// group.ID is read here before the overload's checks run, so a null argument raises
		/// NullReferenceException rather than ArgumentNullException.
		/// </summary>
		public virtual IGroup AddGroup(IGroup group)
		{
            return this.AddGroup(group, group.ID);
		}

        /// <summary>
        /// The explicit groupId must be at least 1. It is written onto the group with SetID before
        /// SecurityFactory.AddGroup runs, so it replaces whatever ID the object carried. The cast
        /// used for SetID relies on the is-check just above it.
        /// </summary>
        protected internal virtual IGroup AddGroup(IGroup group, int groupId)
        {
            if(group == null)
			{
				throw new ArgumentNullException("group");
			}
            
			if(groupId < 1)
			{
				throw new ArgumentException("Group object has not been commited to database.", "group");
			}

            if(!(group is GarlaZa.Security.Group))
            {
                throw new ArgumentException(string.Format("The group must inherit '{0}' for this operation to be successful.", typeof(Group)), "group");
            }

            
            ((Group)group).SetID(groupId);

            return SecurityFactory.AddGroup((Group)group, this);
        }

        #endregion Groups


        #region Users

        /// <summary>
        /// Defaults to a non-permanent removal.
        /// </summary>
        public virtual void RemoveUser(IUser user)
        {
            this.RemoveUser(user, false);
        }

        /// <summary>
        /// permanent is passed through unchanged to SecurityFactory.RemoveUser, together with this
        /// handler.
        /// </summary>
        public virtual void RemoveUser(IUser user, bool permanent)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}
            
			if(user.ID < 1)
			{
				throw new ArgumentException("The user object has not been commited to the database.", "user");
			}

			if(!(user is GarlaZa.Security.User))
            {
                throw new ArgumentException(string.Format("The user must inherit '{0}' for this operation to be successful.", typeof(User)), "user");
            }

            SecurityFactory.RemoveUser((User)user, permanent, this);
		}

        /// <summary>
        /// Validation order matches RemoveUser: null, then saved ID, then concrete User type.
        /// </summary>
        public virtual void UpdateUser(IUser user)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

			if(user.ID < 1)
			{
				throw new ArgumentException("The user object has not been commited to the database.", "user");
			}

			if(!(user is GarlaZa.Security.User))
            {
                throw new ArgumentException(string.Format("The user must inherit '{0}' for this operation to be successful.", typeof(User)), "user");
            }

            SecurityFactory.UpdateUser((User)user, this);
		}

        /// <summary>
        /// Null throws ArgumentNullException and an ID below 1 throws ArgumentException. No type
        /// check is needed because the parameter is already User. No tree walk runs for users.
        /// </summary>
        internal void SetUserSiteAccessRights(User user)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

            if(user.ID < 1)
            {
                throw new ArgumentException("The user object has not been commited to the database.", "user");
            }
			
            SecurityFactory.SetUserSiteAccessRights(user);

            // Drops the user's direct and total entries for each written site.
            foreach(int siteId in user.SiteAccessRights.Keys)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
                CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), TOTAL_SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
            }
        }

        
        /// <summary>
        /// For each module key, only that module's ModuleUsers list is removed. Module "News"
        /// removes ("GarlaZa.Security", "Module", "News", "ModuleUsers").
        /// </summary>
        internal void SetUserModuleAccessRights(User user)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

            if(user.ID < 1)
            {
                throw new ArgumentException("The user object has not been commited to the database.", "user");
            }


            SecurityFactory.SetUserModuleAccessRights(user);

            foreach(string module in user.ModuleAccessRights.Keys)
            {
                CacheHandler.RemoveCachedObject("GarlaZa.Security", MODULE_CACHE_KEY, module, MODULE_USERS_CACHE_KEY);
            }
        } 
        
		/// <summary>
		/// After the storage call, removes the user's direct and total entries for each site ID in
		/// user.RemovedSiteAccessRights.
		/// </summary>
		internal void RemoveUserSiteAccessRights(User user)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

			if(user.ID < 1)
			{
				throw new ArgumentException("The user object has not been commited to the database.", "user");
			}

			
			SecurityFactory.RemoveUserSiteAccessRights(user);

			foreach(int siteId in user.RemovedSiteAccessRights)
			{
				CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
				CacheHandler.RemoveCachedObject("GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), TOTAL_SITE_ACCESS_RIGHTS_CACHE_KEY, siteId.ToString());
			}
		}


		/// <summary>
		/// After the usual null and saved-ID checks, hands the removal to SecurityFactory.
		/// </summary>
		internal void RemoveUserModuleAccessRights(User user)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

			if(user.ID < 1)
			{
				throw new ArgumentException("The user object has not been commited to the database.", "user");
			}


			SecurityFactory.RemoveUserModuleAccessRights(user);
		}
		
		/// <summary>
		/// As with AddGroup, user.ID is read before validation, so a null user raises
		/// NullReferenceException.
		/// </summary>
		public virtual IUser AddUser(IUser user)
		{
            return this.AddUser(user, user.ID);
		}

        /// <summary>
        /// The ID is set with SetID before SecurityFactory.AddUser runs. That call also receives
        /// the current UserCount and this handler.
        /// </summary>
        protected internal virtual IUser AddUser(IUser user, int userId)
        {
            if(user == null)
			{
				throw new ArgumentNullException("user");
			}
            
			if(userId < 1)
			{
				throw new ArgumentException("User object has not been commited to database.", "user");
			}

            if(!(user is GarlaZa.Security.User))
            {
                throw new ArgumentException(string.Format("The user must inherit '{0}' for this operation to be successful.", typeof(User)), "user");
            }


            ((User)user).SetID(userId);

            return SecurityFactory.AddUser((User)user, this.UserCount, this);
        }

        #endregion Users


        /// <summary>
        /// Only null is checked here; the tree inspection itself is done by SecurityFactory.
        /// </summary>
        protected void CheckForInfiniteIterationsInTree(IGroup group)
        {
            if(group == null)
            {
                throw new System.ArgumentNullException("group");
            }

            
            SecurityFactory.CheckForInfiniteIterationsInTree(group);
        }

        /// <summary>
        /// Both arguments are required, and the parent-side check is done by SecurityFactory. The
        /// child-side method below has the same shape.
        /// </summary>
        private void CheckForInfiniteIterationsInParentTree(IGroup baseGroup, GroupCollection checkGroups)
        {
            if(baseGroup == null)
            {
                throw new System.ArgumentNullException("baseGroup");
            }

            if(checkGroups == null)
            {
                throw new System.ArgumentNullException("checkGroups");
            }
			
            SecurityFactory.CheckForInfiniteIterationsInParentTree(baseGroup, checkGroups);
        }
        
        private void CheckForInfiniteIterationsInChildTree(IGroup baseGroup, GroupCollection checkGroups)
        {
            if(baseGroup == null)
            {
                throw new System.ArgumentNullException("baseGroup");
            }

            if(checkGroups == null)
            {
                throw new System.ArgumentNullException("checkGroups");
            }

            
            SecurityFactory.CheckForInfiniteIterationsInChildTree(baseGroup, checkGroups);
        }

        #endregion Core methods

        #region Administrative access rights

        /// <summary>
        /// Defaults the result type to AdministrativeAccessRights.
        /// </summary>
        protected internal virtual IAdministrativeAccessRights CalculateAdministrativeAccessRights(int sectionId, int accessLevel)
        {
            return this.CalculateAdministrativeAccessRights(sectionId, accessLevel, typeof(AdministrativeAccessRights));
        }
        
        /// <summary>
        /// sectionId and accessLevel pass through unchanged to SecurityFactory, together with the
        /// chosen type.
        /// </summary>
        protected virtual IAdministrativeAccessRights CalculateAdministrativeAccessRights(int sectionId, int accessLevel, System.Type type)
        {
            return SecurityFactory.CalculateAdministrativeAccessRights(sectionId, accessLevel, type);
        }

        /// <summary>
        /// Uses AdministrativeAccessRights as the type, so it shares a cache entry with callers who
        /// pass that type explicitly.
        /// </summary>
        public virtual IAdministrativeAccessRights GetGroupAdministrativeAccessRights(IGroup group)
        {
            if(group == null)
            {
                throw new ArgumentNullException("group");
            }


            if (group.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return this.GetGroupAdministrativeAccessRights(group, typeof(AdministrativeAccessRights));
        }

        /// <summary>
        /// The key ends with type.AssemblyQualifiedName, so each type gets its own entry. type must
        /// not be null because it is dereferenced for the key. The result is cast to
        /// AdministrativeAccessRights, so the cached object must be that class or derive from it.
        /// For IDs below 1, a base AdministrativeAccessRights is returned whatever type was
        /// requested.
        /// </summary>
        public virtual IAdministrativeAccessRights GetGroupAdministrativeAccessRights(IGroup group, System.Type type)
        {
            if(group == null)
            {
                throw new ArgumentNullException("group");
            }


            if (group.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return (AdministrativeAccessRights)CacheHandler.GetCachedObject(m_getGroupAdministrativeAccessRightsCacheObjectDelegate,
                new object[]{group, type, this},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), ADMINISTRATIVE_ACCESS_RIGHTS_CACHE_KEY, type.AssemblyQualifiedName);
        }

        /// <summary>
        /// Not virtual, like the other group inherited getters. It defaults the type to
        /// AdministrativeAccessRights.
        /// </summary>
        public IAdministrativeAccessRights GetInheritedGroupAdministrativeAccessRights(IGroup group)
        {
            if(group == null)
            {
                throw new ArgumentNullException("group");
            }


            if (group.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return this.GetInheritedGroupAdministrativeAccessRights(group, typeof(AdministrativeAccessRights));
        }

        /// <summary>
        /// Cached under InheritedAdministrativeAccessRights with the type name as the last segment.
        /// The same null-type and cast rules apply as for GetGroupAdministrativeAccessRights.
        /// </summary>
        public IAdministrativeAccessRights GetInheritedGroupAdministrativeAccessRights(IGroup group, System.Type type)
        {
            if(group == null)
            {
                throw new ArgumentNullException("group");
            }


            if (group.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return (AdministrativeAccessRights)CacheHandler.GetCachedObject(m_getInheritedGroupAdministrativeAccessRightsCacheObjectDelegate,
                new object[]{group, type, this},
                "GarlaZa.Security", GROUP_CACHE_KEY, group.ID.ToString(), INHERITED_ADMINISTRATIVE_ACCESS_RIGHTS_CACHE_KEY, type.AssemblyQualifiedName);
        }

        /// <summary>
        /// User counterpart that defaults the type to AdministrativeAccessRights.
        /// </summary>
        public virtual IAdministrativeAccessRights GetUserAdministrativeAccessRights(IUser user)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

			
            if (user.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return this.GetUserAdministrativeAccessRights(user, typeof(AdministrativeAccessRights));
        }
        
        /// <summary>
        /// User 20 requesting AdministrativeAccessRights reads ("GarlaZa.Security", "User", "20",
        /// "AdministrativeAccessRights", that type's assembly-qualified name).
        /// </summary>
        public virtual IAdministrativeAccessRights GetUserAdministrativeAccessRights(IUser user, System.Type type)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

			
            if (user.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return (AdministrativeAccessRights)CacheHandler.GetCachedObject(m_getUserAdministrativeAccessRightsCacheObjectDelegate,
                new object[]{user, type, this},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), ADMINISTRATIVE_ACCESS_RIGHTS_CACHE_KEY, type.AssemblyQualifiedName);
        }

        public virtual IAdministrativeAccessRights GetInheritedUserAdministrativeAccessRights(IUser user)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

			
            if (user.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return this.GetInheritedUserAdministrativeAccessRights(user, typeof(AdministrativeAccessRights));
        }

        /// <summary>
        /// The argument array holds only user and type, matching the delegate that takes no
        /// handler. Adding this to the array would break that match.
        /// </summary>
        public virtual IAdministrativeAccessRights GetInheritedUserAdministrativeAccessRights(IUser user, System.Type type)
        {
            if(user == null)
            {
                throw new ArgumentNullException("user");
            }

			
            if (user.ID < 1)
            {
                return new AdministrativeAccessRights();
            }


            return (AdministrativeAccessRights)CacheHandler.GetCachedObject(m_getInheritedUserAdministrativeAccessRightsCacheObjectDelegate,
                new object[]{user, type},
                "GarlaZa.Security", USER_CACHE_KEY, user.ID.ToString(), INHERITED_ADMINISTRATIVE_ACCESS_RIGHTS_CACHE_KEY, type.AssemblyQualifiedName);
        }

        /// <summary>
        /// Forwards to SecurityFactory, whose call assigns hasChanges as the out parameter
        /// requires.
        /// </summary>
        protected internal virtual int CalculateAdministrativeAccessLevel(IAdministrativeAccessRights accessRights, int sectionId, out bool hasChanges)
        {
            return SecurityFactory.CalculateAdministrativeAccessLevel(accessRights, sectionId, out hasChanges);
        }

        /// <summary>
        /// Accepts any object and asks SecurityFactory which section it belongs to.
        /// </summary>
        protected virtual int GetAdministrativeAccessRightSection(Object adminAccessRights)
        {
            return SecurityFactory.GetAdministrativeAccessRightSection(adminAccessRights);
        }


        #endregion Administrative access rights

        #endregion Methods
    }
}
