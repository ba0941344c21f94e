/*
 * Serves user and group lookups for the internal security provider. Each read pairs a
 * SecurityFactory loader delegate with a cache key built from parts such as a category key, an id
 * or name, and the name of the provided user or group type. Write methods validate their argument,
 * hand the change to SecurityFactory, then clear cache entries so later reads reload. Several of
 * them pass only a category part, such as GROUP_CACHE_KEY, instead of a full key. Handlers on the
 * base class's user created and updated events also clear the alias and e-mail lists. Callers get
 * the shared handler through GetSecurityHandlerInstance, while subclasses can pass their own user
 * and group types to the protected constructor.
 */
namespace GarlaZa.Security.Internal
{
	using System;
	using System.Web;
	using GarlaZa.Core;
	using GarlaZa.Core.Cache;
	using GarlaZa.Core.Data;
	using GarlaZa.Core.Modules;
	using GarlaZa.Core.Modules.Security;
	using GarlaZa.Security.Internal.Data;

	/// <summary>
	/// Internal membership provider: every read goes through CacheHandler under an
	/// "GarlaZa.Security" key, and every write removes the affected cache entries so the next read
	/// reloads from SecurityFactory.
	/// </summary>
	[Serializable]
	public class SecurityHandler: GarlaZa.Security.SecurityHandler
	{
		// Internal constants for the cache mechanism
		internal const string USER_COUNT_CACHE_KEY					= "UserCount";
		/// <summary>
		/// These are the key parts that follow the "GarlaZa.Security" root. Per-user and per-group
		/// lists put USER_CACHE_KEY or GROUP_CACHE_KEY and the id first, so calls that pass just
		/// that category part target those lists along with the user or group entry itself.
		/// </summary>
		internal const string USER_CACHE_KEY						  = "User";
		internal const string GROUP_CACHE_KEY						  = "Group";
  		internal const string GROUP_BY_NAME_CACHE_KEY				  = "GroupByName";
		internal const string USERS_CACHE_KEY						  = "Users";
		internal const string GROUPS_CACHE_KEY						  = "Groups";
		internal const string USER_EXISTS_CACHE_KEY					  = "UserExists";
		internal const string GROUP_USERS_CACHE_KEY					  = "GroupUsers";
		internal const string USER_GROUPS_CACHE_KEY					  = "UserGroups";
		internal const string PARENT_GROUPS_CACHE_KEY				= "ParentGroups";
		internal const string CHILD_GROUPS_CACHE_KEY				  = "ChildGroups";
		internal const string SITE_CACHE_KEY						  = "Site";
		internal const string SITE_USERS_CACHE_KEY					  = "SiteUsers";
		internal const string SITE_GROUPS_CACHE_KEY					  = "SiteGroups";
		internal const string SECTION_CACHE_KEY						  = "Section";
		internal const string ADMIN_GROUPS_CACHE_KEY				= "AdminGroups";
		internal const string ADMIN_USERS_CACHE_KEY					= "AdminUsers";
		internal const string USER_BY_USERNAME_CACHE_KEY			  = "UserByUsername";
    internal const string USERS_BY_EMAIL_CACHE_KEY				  = "UsersByEmail";
    internal const string USERS_BY_ALIAS_CACHE_KEY				  = "UsersByAlias";


		#region Delegates
		/// <summary>
		/// Each delegate type mirrors the signature of the SecurityFactory method it is bound to
		/// below. Most take the calling handler as the last parameter, which the read methods fill
		/// with this.
		/// </summary>
		internal delegate int GetUserCountDelegate();
		internal delegate User GetUserByUserNameCacheObjectDelegate(string userName, SecurityHandler securityHandler);
		internal delegate Group GetGroupCacheObjectDelegate(int groupId, SecurityHandler securityHandler);
    internal delegate Group GetGroupByNameCacheObjectDelegate(string name, SecurityHandler securityHandler);
		internal delegate UserCollection GetUsersCacheObjectDelegate(SecurityHandler securityHandler);
		internal delegate User GetUserCacheObjectDelegate(int userId, bool loadAll, SecurityHandler securityHandler);
		internal delegate GroupCollection GetGroupsCacheObjectDelegate(SecurityHandler securityHandler);
		internal delegate UserCollection GetGroupUsersCacheObjectDelegate(Group group, SecurityHandler securityHandler);
		internal delegate GroupCollection GetUserGroupsCacheObjectDelegate(User user, SecurityHandler securityHandler);
		internal delegate GroupCollection GetParentGroupsCacheObjectDelegate(Group group, SecurityHandler securityHandler);
		internal delegate GroupCollection GetChildGroupsCacheObjectDelegate(Group group, SecurityHandler securityHandler);
		internal delegate GroupCollection GetModuleGroupsCacheObjectDelegate(string module, SecurityHandler securityHandler);
		internal delegate UserCollection GetModuleUsersCacheObjectDelegate(string module, SecurityHandler securityHandler);
		internal delegate GroupCollection GetSiteGroupsCacheObjectDelegate(ISite site, SecurityHandler securityHandler);
		internal delegate UserCollection GetSiteUsersCacheObjectDelegate(ISite site, SecurityHandler securityHandler);
		internal delegate GroupCollection FindGroupsCacheObjectDelegate(string searchFor, SecurityHandler securityHandler);
		internal delegate UserCollection FindUsersCacheObjectDelegate(string searchFor, SecurityHandler securityHandler);
		internal delegate GroupCollection GetAdministrativeAccessRightsGroupsObjectDelegate(int sectionId, SecurityHandler securityHandler);
		internal delegate UserCollection GetAdministrativeAccessRightsUsersObjectDelegate(int sectionId, SecurityHandler securityHandler);
		internal delegate bool UserExistCacheObjectDelegate(int id);
    internal delegate UserCollection GetUsersByEMailCacheObjectDelegate(string email, SecurityHandler securityHandler);
    internal delegate UserCollection GetUsersByAliasCacheObjectDelegate(string alias, SecurityHandler securityHandler);
    #endregion
		// Delegates for the cache mechanism
		private static readonly GetUserCountDelegate						m_getUserCountDelegate					= new GetUserCountDelegate(SecurityFactory.GetUserCount);
		/// <summary>
		/// These delegates are bound once to their SecurityFactory loaders and shared by all
		/// instances. Each read passes an object[] that matches the delegate's parameters in order,
		/// for example {userId, loadAll, this} for m_getUserCacheObjectDelegate.
		/// </summary>
		private static readonly GetGroupCacheObjectDelegate					m_getGroupCacheObjectDelegate			= new GetGroupCacheObjectDelegate(SecurityFactory.GetGroup);
    private static readonly GetGroupByNameCacheObjectDelegate			m_getGroupByNameCacheObjectDelegate		= new GetGroupByNameCacheObjectDelegate(SecurityFactory.GetGroupByName);
    private static readonly GetUserCacheObjectDelegate					m_getUserCacheObjectDelegate			= new GetUserCacheObjectDelegate(SecurityFactory.GetUser);
		private static readonly GetGroupsCacheObjectDelegate				m_getGroupsCacheObjectDelegate			= new GetGroupsCacheObjectDelegate(SecurityFactory.GetGroups);
		private static readonly GetUsersCacheObjectDelegate					m_getUsersCacheObjectDelegate			= new GetUsersCacheObjectDelegate(SecurityFactory.GetUsers);
		private static readonly GetGroupUsersCacheObjectDelegate			m_getGroupUsersCacheObjectDelegate		= new GetGroupUsersCacheObjectDelegate(SecurityFactory.GetGroupUsers);
		private static readonly GetUserGroupsCacheObjectDelegate			m_getUserGroupsCacheObjectDelegate		= new GetUserGroupsCacheObjectDelegate(SecurityFactory.GetUserGroups);
		private static readonly GetParentGroupsCacheObjectDelegate			m_getParentGroupsCacheObjectDelegate	= new GetParentGroupsCacheObjectDelegate(SecurityFactory.GetParentGroups);
		private static readonly GetChildGroupsCacheObjectDelegate			m_getChildGroupsCacheObjectDelegate		= new GetChildGroupsCacheObjectDelegate(SecurityFactory.GetChildGroups);
		private static readonly GetModuleGroupsCacheObjectDelegate			m_getModuleGroupsCacheObjectDelegate	= new GetModuleGroupsCacheObjectDelegate(SecurityFactory.GetModuleGroups);
		private static readonly GetModuleUsersCacheObjectDelegate			m_getModuleUsersCacheObjectDelegate		= new GetModuleUsersCacheObjectDelegate(SecurityFactory.GetModuleUsers);
		private static readonly GetSiteGroupsCacheObjectDelegate			m_getSiteGroupsCacheObjectDelegate		= new GetSiteGroupsCacheObjectDelegate(SecurityFactory.GetSiteGroups);
		private static readonly GetSiteUsersCacheObjectDelegate				m_getSiteUsersCacheObjectDelegate		= new GetSiteUsersCacheObjectDelegate(SecurityFactory.GetSiteUsers);
		private static readonly FindGroupsCacheObjectDelegate				m_findGroupsCacheObjectDelegate			= new FindGroupsCacheObjectDelegate(SecurityFactory.FindGroups);
		private static readonly FindUsersCacheObjectDelegate				m_findUsersCacheObjectDelegate			= new FindUsersCacheObjectDelegate(SecurityFactory.FindUsers);
		private static readonly GetAdministrativeAccessRightsGroupsObjectDelegate	m_getAdministrativeAccessRightsGroupsObjectDelegate = new GetAdministrativeAccessRightsGroupsObjectDelegate(SecurityFactory.GetAdministrativeAccessRightGroups);
		private static readonly GetAdministrativeAccessRightsUsersObjectDelegate	m_getAdministrativeAccessRightsUsersObjectDelegate	= new GetAdministrativeAccessRightsUsersObjectDelegate(SecurityFactory.GetAdministrativeAccessRightUsers);
		private static readonly UserExistCacheObjectDelegate				m_userExistCacheObjectDelegate			= new UserExistCacheObjectDelegate(SecurityFactory.UserExist);
		private static readonly GetUserByUserNameCacheObjectDelegate		m_getUserByUserNameDelegate				= new GetUserByUserNameCacheObjectDelegate(SecurityFactory.GetUserByUserName);
    private static readonly GetUsersByEMailCacheObjectDelegate			m_getUsersByEMailDelegate				= new GetUsersByEMailCacheObjectDelegate(SecurityFactory.GetUsersByEMail);
    private static readonly GetUsersByAliasCacheObjectDelegate			m_getUsersByAliasDelegate				= new GetUsersByAliasCacheObjectDelegate(SecurityFactory.GetUsersByAlias);

		/// <summary>
		/// Stays null until the first call to GetSecurityHandlerInstance creates the handler.
		/// </summary>
		private static SecurityHandler m_instance = null;

		/// <summary>
		/// Uses the internal User and Group classes as the provided types.
		/// </summary>
		private SecurityHandler():this(typeof(User),typeof(Group))
		{
		}

		/// <summary>
		/// Hooks the base class's user created and updated events, so the alias and e-mail lookups
		/// are cleared whenever the base class raises them.
		/// </summary>
		protected SecurityHandler(Type userType, Type groupType):base(userType,groupType)
		{
			base.CreatedUser+=new UserCreateEventHandler(SecurityHandler_CreatedUser);
			base.UpdatedUser+=new UpdateUserEventHandler(SecurityHandler_UpdatedUser );
		}

		/// <summary>
		/// Clears the cached lists of users that share the alias and e-mail now on args.User. Other
		/// users with either value are in the same list, so that list is read again on the next
		/// lookup.
		/// </summary>
		private void SecurityHandler_UpdatedUser(ISecurityHandler sender, IUpdateUserEventArgs args)
		{
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USERS_BY_ALIAS_CACHE_KEY,args.User.Alias);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USERS_BY_EMAIL_CACHE_KEY,args.User.EMail);
		}

		/// <summary>
		/// Does the same clearing as the update handler. Without it, GetUsersByAlias and
		/// GetUsersByEMail could return a list cached before the new user existed.
		/// </summary>
		private void SecurityHandler_CreatedUser(ISecurityHandler sender, ICreateUserEventArgs args)
		{
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USERS_BY_ALIAS_CACHE_KEY,args.User.Alias);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USERS_BY_EMAIL_CACHE_KEY,args.User.EMail);
		}

		/// <summary>
		/// Creates the SecurityHandler on the first call and returns that same instance on every
		/// later call.
		/// </summary>
		public static ISecurityHandler GetSecurityHandlerInstance()
		{
			if(m_instance == null)
				m_instance = new SecurityHandler();
			return m_instance;
		}

	    #region Properties
		public override string DisplayName
		{
			get{return "GarlaZa Internal";}
		}

		public override string UniqueName
		{
			get{return "GarlaZa";}
		}

		/// <summary>
		/// Returns an uncommitted user with ID -1. GetUser and the per-user list reads treat IDs
		/// below 1 as absent, and UpdateUser and RemoveUser throw for them until AddUser has stored
		/// the user.
		/// </summary>
		public override IUser NewUser
		{
			get{return new User(-1);}
		}

		/// <summary>
		/// Maps the identity name of the HTTP request to a user through the cached name lookup. The
		/// result is null when there is no HTTP context, principal, identity or name, when no user
		/// has that name, or when the account is marked Removed. A removed account is therefore
		/// treated as nobody signed in.
		/// </summary>
		public override IUser CurrentUser
		{
			get
			{
				if(HttpContext.Current==null) return null;
				if(HttpContext.Current.User==null) return null;
				if(HttpContext.Current.User.Identity==null) return null;
				
				string name = HttpContext.Current.User.Identity.Name;
				if(name!=null)
				{
					IUser user = GetUserByUserName(name);
					if(user==null) return null;
					if(user.Removed) return null;
					return user;
				}
				return null;
			}
		}

		/// <summary>
		/// Like NewUser, this returns a group with ID -1, which UpdateGroup and RemoveGroup reject
		/// until AddGroup stores it.
		/// </summary>
		public override IGroup NewGroup
		{
			get{return new Group(-1,null);}
		}

		/// <summary>
		/// The loader takes no parameters, so the argument array is empty. The key carries no type
		/// suffix, so one count entry serves every provided user type.
		/// </summary>
		public override int UserCount
		{
			// The count is cached under a single key, which AddUser, RemoveUser and UpdateUser
			// clear.
			get{return (int)CacheHandler.GetCachedObject(m_getUserCountDelegate,new object[]{}, "GarlaZa.Security",USER_COUNT_CACHE_KEY);}
		}
		#endregion

		/// <summary>
		/// The checks run here before SecurityFactory is called: a null or empty user name, or a
		/// null password, returns false with user set to null. An empty password still goes to the
		/// factory. The result does not go through CacheHandler, so each call authenticates anew.
		/// </summary>
		public override bool AuthenticateUser(string userName, string passWord, out IUser user)
		{
			if(userName!=null && userName!="" && passWord!=null)
				return SecurityFactory.AuthenticateUser(userName,passWord,out user,this);
			user=null;
			return false;
		}

		/// <summary>
		/// Validation runs in this order: null, type, name uniqueness through the cached
		/// GetGroupByName, then the tree check. Each step throws before anything is stored. A group
		/// whose Name is null or empty passes the uniqueness check, because GetGroupByName returns
		/// null for such names.
		/// </summary>
		public override IGroup AddGroup(IGroup group)
		{
			if(group==null) throw new ArgumentNullException("group");
			if(!(group is Group)) throw new ArgumentException(string.Format("The group must inherit '{0}' for this operation to be successful.",typeof(Group)),"group");
			IGroup g=GetGroupByName(group.Name); if(g!=null) throw new ArgumentException(string.Format("There is already a group with the name '{0}'.",group.Name),"group");
			CheckForInfiniteIterationsInTree(group);
			IGroup retVal = SecurityFactory.AddGroup((Group)group,this);
			// Besides the full group list, the members, parents and children of the new group
			// are read again.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",GROUPS_CACHE_KEY);
			RemoveUsersAndGroupsFromCache();
			return retVal;
		}

		/// <summary>
		/// Every required string field must be non-null, but empty strings pass. A DateTime left at
		/// its default of 0001-01-01 fails the BirthDate check. A name held only by a Removed
		/// account may be reused. The name check runs before the type check, so a wrong type is
		/// only reported once the name is free.
		/// </summary>
		public override IUser AddUser(IUser user)
		{
			if(user==null) throw new ArgumentNullException("user");
			if(user.GivenName==null) throw new ArgumentNullException("user","GivenName can not be null for a user");
			if(user.SurName==null) throw new ArgumentNullException("user","SurName can not be null for a user");
			if(user.EMail==null) throw new ArgumentNullException("user","EMail can not be null for a user");
			if(user.Culture==null) throw new ArgumentNullException("user","Culture can not be null for a user");
			if(user.UserName==null) throw new ArgumentNullException("user","UserName can not be null for a user");
			if(user.PasswordEncrypted==null) throw new ArgumentNullException("user","PassWord can not be null for a user");
			if(user.Alias==null) throw new ArgumentNullException("user","Alias can not be null for a user");
			if(user.BirthDate<new DateTime(1753,1,1,0,0,0,0)) throw new ArgumentException("BirthDate can not be less than 1753-01-01","user");
			if(GetUserByUserName(user.UserName)!=null && !GetUserByUserName(user.UserName).Removed) throw new ArgumentException("A user with that name already exists","user");
			if(!(user is User)) throw new ArgumentException(string.Format("The user must inherit '{0}' for this operation to be successful.",typeof(User)),"user");
			IUser retVal = SecurityFactory.AddUser((User)user,this);
			// The name lookup above may have cached the soft-removed account with this name.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USER_BY_USERNAME_CACHE_KEY,user.UserName);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USER_COUNT_CACHE_KEY);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USERS_CACHE_KEY);
			// The groups the new user joined list their members.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",GROUP_CACHE_KEY);
			return retVal;
		}

		/// <summary>
		/// IDs below 1 return null without touching the cache. The key includes the provided group
		/// type name, so group 7 read by a handler providing Group is cached apart from the same
		/// group read with a subclass type.
		/// </summary>
		public override IGroup GetGroup(int groupId)
		{
			if(groupId<1) return null;
			return (IGroup) CacheHandler.GetCachedObject(m_getGroupCacheObjectDelegate,new object[]{groupId,this},"GarlaZa.Security",GROUP_CACHE_KEY,groupId.ToString(),ProvidedGroupType.ToString());
		}

		/// <summary>
		/// Null or empty names return null without a lookup. AddGroup and UpdateGroup rely on this
		/// method to keep group names unique.
		/// </summary>
		public override IGroup GetGroupByName(string name)
		{
			if(name=="" || name==null) return null;
			return (IGroup) CacheHandler.GetCachedObject(m_getGroupByNameCacheObjectDelegate,new object[]{name,this},"GarlaZa.Security",GROUP_BY_NAME_CACHE_KEY,name,ProvidedGroupType.ToString());
		}

		/// <summary>
		/// Loads the user without loadAll. The partial and full loads are cached under different
		/// keys, because loadAll is one of the key parts.
		/// </summary>
		public override IUser GetUser(int userId)
		{
			return GetUser(userId,false);
		}

		/// <summary>
		/// Null or empty names return null. CurrentUser uses this lookup, and so does AddUser for
		/// its duplicate check; AddUser clears this name's entry after the add.
		/// </summary>
		public override IUser GetUserByUserName(string userName)
		{
			if(userName=="" || userName==null) return null;
			return (IUser) CacheHandler.GetCachedObject(m_getUserByUserNameDelegate,new object[]{userName,this},"GarlaZa.Security",USER_BY_USERNAME_CACHE_KEY,userName,ProvidedUserType.ToString());
		}

		/// <summary>
		/// Null or empty addresses return a new empty collection rather than null, so callers can
		/// iterate the result directly. The created and updated user handlers clear this list for
		/// the address on the saved user.
		/// </summary>
		public override UserCollection GetUsersByEMail(string email)
		{
			if(email=="" || email==null) return new UserCollection();
			return (UserCollection) CacheHandler.GetCachedObject(m_getUsersByEMailDelegate,new object[]{email,this},"GarlaZa.Security",USERS_BY_EMAIL_CACHE_KEY,email,ProvidedUserType.ToString());
		}

		/// <summary>
		/// Works like GetUsersByEMail but is keyed by alias, and an empty or null alias also yields
		/// an empty collection.
		/// </summary>
		public override UserCollection GetUsersByAlias(string alias)
		{
			if(alias=="" || alias==null) return new UserCollection();
			return (UserCollection) CacheHandler.GetCachedObject(m_getUsersByAliasDelegate,new object[]{alias,this},"GarlaZa.Security",USERS_BY_ALIAS_CACHE_KEY,alias,ProvidedUserType.ToString());
		}
		/// <summary>
		/// IDs below 1 give false without a lookup. The result is cached under the user's own id
		/// beneath USER_CACHE_KEY, with no type part, so it sits with that user's other entries.
		/// </summary>
		private bool UserExist(int id)
		{
			if(id<1) return false;
			return (bool) CacheHandler.GetCachedObject(m_userExistCacheObjectDelegate,new object[] {id}, "GarlaZa.Security",USER_CACHE_KEY,id.ToString(),USER_EXISTS_CACHE_KEY);
		}

		/// <summary>
		/// For example, userId 5 with loadAll true uses the key parts "GarlaZa.Security", "User",
		/// "5", "True" and the provided user type name, since bool.ToString gives "True" or
		/// "False". IDs below 1 return null.
		/// </summary>
		public override IUser GetUser(int userId, bool loadAll)
		{
			if(userId<1) return null;
			return (IUser)CacheHandler.GetCachedObject(m_getUserCacheObjectDelegate,new object[]{userId,loadAll,this},"GarlaZa.Security",USER_CACHE_KEY,userId.ToString(),loadAll.ToString(),ProvidedUserType.ToString());
		}

		/// <summary>
		/// Keyed only by the provided group type, so all groups form one cached collection, which
		/// AddGroup clears after adding.
		/// </summary>
		public override GroupCollection GetGroups()
		{
			return (GroupCollection)CacheHandler.GetCachedObject(m_getGroupsCacheObjectDelegate,new object[]{this},"GarlaZa.Security",GROUPS_CACHE_KEY,ProvidedGroupType.ToString());
		}

		/// <summary>
		/// Keeps one cached collection per provided user type, which AddUser clears after adding.
		/// </summary>
		public override UserCollection GetUsers()
		{
			return (UserCollection)CacheHandler.GetCachedObject(m_getUsersCacheObjectDelegate,new object[]{this},"GarlaZa.Security",USERS_CACHE_KEY,ProvidedUserType.ToString());
		}

		/// <summary>
		/// A null group throws, but an uncommitted group with an ID below 1 yields an empty
		/// collection. Members are cached beneath the group's own id, which is why AddUser and
		/// RemoveUser clear GROUP_CACHE_KEY.
		/// </summary>
		public override UserCollection GetGroupUsers(IGroup group)
		{
			if(group==null) throw new ArgumentNullException("group");
			if(group.ID<1) return new UserCollection();

			return (UserCollection)CacheHandler.GetCachedObject(m_getGroupUsersCacheObjectDelegate,new object[]{group,this},"GarlaZa.Security",GROUP_CACHE_KEY,group.ID.ToString(),GROUP_USERS_CACHE_KEY,ProvidedUserType.ToString());
		}

		/// <summary>
		/// Mirrors GetGroupUsers: the user's groups are cached under the user's id beneath
		/// USER_CACHE_KEY, which RemoveUsersAndGroupsFromCache clears after group changes.
		/// </summary>
		public override GroupCollection GetUserGroups(IUser user)
		{
			if(user==null) throw new ArgumentNullException("user");
			if(user.ID<1) return new GroupCollection();
			return (GroupCollection) CacheHandler.GetCachedObject(m_getUserGroupsCacheObjectDelegate,new object[]{user,this},"GarlaZa.Security",USER_CACHE_KEY,user.ID.ToString(),USER_GROUPS_CACHE_KEY,ProvidedGroupType.ToString());
		}

		/// <summary>
		/// Parents are cached under the child's id beneath GROUP_CACHE_KEY, so the tree is read
		/// again after AddGroup, RemoveGroup or UpdateGroup clears that category.
		/// </summary>
		public override GroupCollection GetParentGroups(IGroup childGroup)
		{
			if(childGroup==null) throw new ArgumentNullException("childGroup");
			if(childGroup.ID<1) return new GroupCollection();
			return (GroupCollection) CacheHandler.GetCachedObject(m_getParentGroupsCacheObjectDelegate,new object[]{childGroup,this},"GarlaZa.Security",GROUP_CACHE_KEY,childGroup.ID.ToString(),PARENT_GROUPS_CACHE_KEY,ProvidedGroupType.ToString());
		}
 
		/// <summary>
		/// Children are cached under the parent's id beneath GROUP_CACHE_KEY, and are cleared by
		/// the same group writes as the parent lists.
		/// </summary>
		public override GroupCollection GetChildGroups(IGroup parentGroup)
		{
			if(parentGroup==null) throw new ArgumentNullException("parentGroup");
			if(parentGroup.ID<1) return new GroupCollection();
			return (GroupCollection) CacheHandler.GetCachedObject(m_getChildGroupsCacheObjectDelegate,new object[]{parentGroup,this},"GarlaZa.Security",GROUP_CACHE_KEY,parentGroup.ID.ToString(),CHILD_GROUPS_CACHE_KEY,ProvidedGroupType.ToString());
		}

		/// <summary>
		/// The group must be committed and of type Group. The factory removes it before any cache
		/// entry is touched, so a failing remove leaves the cache as it was.
		/// </summary>
		public override void RemoveGroup(IGroup group)
		{
			if(group==null) throw new ArgumentNullException("group");
			if(group.ID<1) throw new ArgumentException("The group object has not been commited to the database.","group");
			if(!(group is Group)) throw new ArgumentException(string.Format("The group must inherit '{0}' for this operation to be successful.",typeof(Group)),"group");

			SecurityFactory.RemoveGroup((Group)group,this);
			// Clears the cache entries of every group, this one among them, and of the users that
			// held it in their lists. The full group list under GROUPS_CACHE_KEY is not cleared by
			// name here.
			RemoveUsersAndGroupsFromCache();
		}

		/// <summary>
		/// Defaults to permanent false.
		/// </summary>
		public override void RemoveUser(IUser user)
		{
			RemoveUser(user,false);
		}

		/// <summary>
		/// The permanent flag goes to SecurityFactory unchanged. Only after the factory call
		/// returns are the user's own cached object, the count and the group entries cleared, so an
		/// exception leaves them in place.
		/// </summary>
		public override void RemoveUser(IUser user, bool permanent)
		{
			if(user==null) throw new ArgumentNullException("user");
			if(user.ID<1) throw new ArgumentException("The user object has not been commited to the database.","user");
			if(!(user is User)) throw new ArgumentException(string.Format("The user must inherit '{0}' for this operation to be successful.",typeof(User)),"user");

			SecurityFactory.RemoveUser((User)user, permanent,this);
			CacheHandler.RemoveCachedObject(user);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USER_COUNT_CACHE_KEY);
			// The groups the user belonged to list their members.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",GROUP_CACHE_KEY);
		}

		/// <summary>
		/// Name uniqueness ignores the group itself, so saving a group under its own name is
		/// allowed; only a group with another ID holding the name throws. If the tree check or the
		/// save throws, the finally block still runs, but the SECTION and SITE clearing below is
		/// skipped.
		/// </summary>
		public override void UpdateGroup(IGroup group)
		{
			if(group==null) throw new ArgumentNullException("group");
			if(group.ID<1) throw new ArgumentException("The group object has not been commited to the database.","group");
			if(!(group is Group)) throw new ArgumentException(string.Format("The group must inherit '{0}' for this operation to be successful.",typeof(Group)),"group");

			IGroup g=GetGroupByName(group.Name); if(g!=null && g.ID!=group.ID) throw new ArgumentException(string.Format("There is already a group with the name '{0}'.",group.Name),"group");
			try
			{
				CheckForInfiniteIterationsInTree(group);
				SecurityFactory.UpdateGroup((Group)group,this);
			}
			finally
			{
				// Callers edit the cached group in place, so its entries go even when the save is
				// refused; members and child groups inherit its rights under their own keys.
				RemoveUsersAndGroupsFromCache();
			}
			// The update may change administrative and site rights, so the lists of their holders are read again.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",SECTION_CACHE_KEY);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",SITE_CACHE_KEY);
		}

		/// <summary>
		/// Runs the same field checks as AddUser plus a committed ID check, but no name uniqueness
		/// check. The type check comes after the field checks.
		/// </summary>
		public override void UpdateUser(IUser user)
		{
			if(user==null) throw new ArgumentNullException("user");
			if(user.ID<1) throw new ArgumentException("The user object has not been commited to the database.","user");
			if(user.GivenName==null) throw new ArgumentNullException("user","GivenName can not be null for a user");
			if(user.SurName==null) throw new ArgumentNullException("user","SurName can not be null for a user");
			if(user.EMail==null) throw new ArgumentNullException("user","EMail can not be null for a user");
			if(user.Culture==null) throw new ArgumentNullException("user","Culture can not be null for a user");
			if(user.UserName==null) throw new ArgumentNullException("user","UserName can not be null for a user");
			if(user.PasswordEncrypted==null) throw new ArgumentNullException("user","PassWord can not be null for a user");
			if(user.Alias==null) throw new ArgumentNullException("user","Alias can not be null for a user");
			if(user.BirthDate<new DateTime(1753,1,1,0,0,0,0)) throw new ArgumentException("BirthDate can not be less than 1753-01-01","user");
			
			if(!(user is User)) throw new ArgumentException(string.Format("The user must inherit '{0}' for this operation to be successful.",typeof(User)),"user");
			SecurityFactory.UpdateUser((User)user,this);
			CacheHandler.RemoveCachedObject(user);
			// A restore changes the count, and the groups the user joined or left list their members.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USER_COUNT_CACHE_KEY);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",GROUP_CACHE_KEY);
			// The update may change administrative and site rights, so the lists of their holders are read again.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",SECTION_CACHE_KEY);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",SITE_CACHE_KEY);
		}

		/// <summary>
		/// The key wraps the module name in the literal parts "Module" and "ModuleGroups" rather
		/// than in constants from the list above.
		/// </summary>
		public override GroupCollection GetModuleGroups(string module)
		{
			return (GroupCollection) CacheHandler.GetCachedObject(m_getModuleGroupsCacheObjectDelegate,new object[]{module,this},"GarlaZa.Security","Module",module,"ModuleGroups",ProvidedGroupType.ToString());
		}

		/// <summary>
		/// Uses the same "Module" prefix as GetModuleGroups, with "ModuleUsers" after the module
		/// name.
		/// </summary>
		public override UserCollection GetModuleUsers(string module)
		{
			return (UserCollection) CacheHandler.GetCachedObject(m_getModuleUsersCacheObjectDelegate,new object[]{module,this},"GarlaZa.Security","Module",module,"ModuleUsers",ProvidedUserType.ToString());
		}

		/// <summary>
		/// A null site throws, and an uncommitted site yields an empty collection. The list is
		/// cached under the site's id beneath SITE_CACHE_KEY, which UpdateGroup and UpdateUser
		/// clear.
		/// </summary>
		public override GroupCollection GetSiteGroups(ISite site)
		{
			if(site==null) throw new ArgumentNullException("site");
			if(site.ID<1) return new GroupCollection();
			return (GroupCollection) CacheHandler.GetCachedObject(m_getSiteGroupsCacheObjectDelegate,new object[]{site,this},"GarlaZa.Security",SITE_CACHE_KEY,site.ID.ToString(),SITE_GROUPS_CACHE_KEY,ProvidedGroupType.ToString());
		}

		/// <summary>
		/// Follows the same rules as GetSiteGroups, caching the user list beside the group list
		/// under the site's id.
		/// </summary>
		public override UserCollection GetSiteUsers(ISite site)
		{
			if(site==null) throw new ArgumentNullException("site");
			if(site.ID<1) return new UserCollection();
			return (UserCollection) CacheHandler.GetCachedObject(m_getSiteUsersCacheObjectDelegate,new object[]{site,this},"GarlaZa.Security",SITE_CACHE_KEY,site.ID.ToString(),SITE_USERS_CACHE_KEY,ProvidedUserType.ToString());
		}

		/// <summary>
		/// Goes straight to SecurityFactory without CacheHandler, so each search runs anew.
		/// </summary>
		public override GroupCollection FindGroups(string searchFor)
		{
			return SecurityFactory.FindGroups(searchFor,this);
		}

		/// <summary>
		/// Like FindGroups, this is not cached.
		/// </summary>
		public override UserCollection FindUsers(string searchFor)
		{
			return SecurityFactory.FindUsers(searchFor,this);
		}

		/// <summary>
		/// Any section id is accepted, including ones below 1. The list is cached per section
		/// beneath SECTION_CACHE_KEY.
		/// </summary>
		public override GroupCollection GetAdministrativeAccessRightGroups(int sectionId)
		{
			return (GroupCollection)CacheHandler.GetCachedObject(m_getAdministrativeAccessRightsGroupsObjectDelegate,new object[]{sectionId,this},"GarlaZa.Security",SECTION_CACHE_KEY,sectionId.ToString(),ADMIN_GROUPS_CACHE_KEY,ProvidedGroupType.ToString());
		}

		/// <summary>
		/// Cached beside the admin-group list of the same section.
		/// </summary>
		public override UserCollection GetAdministrativeAccessRightUsers(int sectionId)
		{
			return (UserCollection)CacheHandler.GetCachedObject(m_getAdministrativeAccessRightsUsersObjectDelegate,new object[]{sectionId,this},"GarlaZa.Security",SECTION_CACHE_KEY,sectionId.ToString(),ADMIN_USERS_CACHE_KEY,ProvidedUserType.ToString());
		}

		/// <summary>
		/// There is no separate null check: a null group fails the is Group test and throws
		/// ArgumentException rather than ArgumentNullException.
		/// </summary>
		public override void RemoveGroupAdministrativeAccessRights(int section, IGroup group)
		{
			if(!(group is Group)) throw new ArgumentException(string.Format("The group must inherit '{0}' for this operation to be successful.",typeof(Group)),"group");
			SecurityFactory.RemoveGroupAdministrativeAccessRights(section,(Group)group);
			// The admin-group list of that section is cleared, and the group, its members and its
			// child groups, which cache the rights they hold or inherit.
			CacheHandler.RemoveCachedObject("GarlaZa.Security",SECTION_CACHE_KEY,section.ToString(),ADMIN_GROUPS_CACHE_KEY);
			RemoveUsersAndGroupsFromCache();
		}

		/// <summary>
		/// A null user throws ArgumentException through the type check. Only that section's
		/// admin-user list and the user's own cached object are cleared.
		/// </summary>
		public override void RemoveUserAdministrativeAccessRights(int section, IUser user)
		{
			if(!(user is User)) throw new ArgumentException(string.Format("The user must inherit '{0}' for this operation to be successful.",typeof(User)),"user");
			SecurityFactory.RemoveUserAdministrativeAccessRights(section,(User)user);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",SECTION_CACHE_KEY,section.ToString(),ADMIN_USERS_CACHE_KEY);
			CacheHandler.RemoveCachedObject(user);
		}

		/// <summary>
		/// Users and groups cache the rights they inherit from their groups under their own keys, and
		/// hold the lists of their groups, parents, children and members, so a change to a group's
		/// rights or links drops every cached user and group.
		/// </summary>
		private void RemoveUsersAndGroupsFromCache()
		{
			CacheHandler.RemoveCachedObject("GarlaZa.Security",USER_CACHE_KEY);
			CacheHandler.RemoveCachedObject("GarlaZa.Security",GROUP_CACHE_KEY);
		}

		/// <summary>
		/// The Base methods call the base class's implementations, skipping this class's overrides
		/// along with their validation and cache clearing. They are internal, so only callers in
		/// this assembly can reach them.
		/// </summary>
		internal Group BaseAddGroup(Group group, int groupId)
		{
			return (Group)base.AddGroup(group,groupId);
		}

		/// <summary>
		/// Calling RemoveGroup here instead of base.RemoveGroup would go back through this class's
		/// override, its checks and SecurityFactory.
		/// </summary>
		internal void BaseRemoveGroup(Group group)
		{
			base.RemoveGroup(group);
		}

		internal User BaseAddUser(User user, int userId)
		{
			return (User)base.AddUser(user,userId);
		}

		/// <summary>
		/// The permanent flag is passed to the base implementation unchanged.
		/// </summary>
		internal void BaseRemoveUser(User user, bool permanent)
		{
			base.RemoveUser(user,permanent);
		}

		internal void BaseUpdateGroup(Group group)
		{
			base.UpdateGroup(group);
		}

		/// <summary>
		/// Unlike UpdateUser above, this runs no field checks and clears no cache entries.
		/// </summary>
		internal void BaseUpdateUser(User user)
		{
			base.UpdateUser(user);
		}
	}
}
