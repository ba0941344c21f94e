/*
 * Keeps security lookups in a shared key-value store reached through SecurityInitialization,
 * turning each CacheType and its parameters into a string key. Plain entries use a prefix followed
 * by "___" and each parameter; access-rights entries instead keep one Hashtable per user or group
 * id under a prefixed key, with the site or module id as the table key. Removing a User or Group
 * entry also clears related entries such as member and group lists, which requires loading the
 * user or group through the SecurityHandler passed to InitializeCache. InitializeCache must
 * therefore run before those removals. CacheTime exposes the configured expiry lengths in seconds.
 */
using System;
using System.Collections;

namespace GarlaZa.Security.Cache {
	#region CacheHandler class
	public class CacheHandler {
		/// <summary>
		/// Static, so one handler serves all calls; it is read when User and Group removals walk
		/// relations and is null until InitializeCache runs.
		/// </summary>
		private static SecurityHandler m_securityHandler;
		private static SecurityInitialization m_initParams;

		public CacheHandler() {}

		public static void InitializeCache(SecurityHandler securityHandler, SecurityInitialization initParams) {
			m_initParams = initParams;
			m_securityHandler = securityHandler;
		}
			
		/// <summary>
		/// Rejects null and any object whose runtime type is not marked serializable, then stores
		/// it for time seconds. Example: User with param 42 is stored under "user___42", while
		/// Users, UserCount and Groups ignore param. The eight access-rights types need param[0] as
		/// the user or group id and param[1] as the site or module id, or an
		/// IndexOutOfRangeException is thrown. A CacheType not listed stores nothing.
		/// </summary>
		public static void SetCachedObject(CacheType type, int time, object o, params object[] param) {
			if (o == null) {
				throw new ArgumentException("The object can not be null.","o");
			}
			if (!o.GetType().IsSerializable) {
				throw new ArgumentException("The object to cache must be Serializable.","o");
			}
			// String concatenation turns a null parameter into an empty string, so (42, null)
			// builds "___42___".
			string paramString = "";
			for (int i = 0; i < param.Length; i++) {
				paramString += "___" + param[i];
			}
			switch(type) {
				case CacheType.UserAdministrativeAccessLevel: 
					AddCache("userAdministrativeAccessLevel" + paramString, time, o); 
					break;
				case CacheType.GroupAdministrativeAccessLevel: 
					AddCache("groupAdministrativeAccessLevel" + paramString, time, o); 
					break;
				case CacheType.User: 
                    AddCache("user" + paramString, time, o); 
					break;
				case CacheType.UserByName: 
					AddCache("userByName" + paramString, time, o); 
					break;
				case CacheType.UserExist: 
					AddCache("userExist" + paramString, time, o); 
					break;
				case CacheType.Users: 
					AddCache("users", time, o); 
					break;
				case CacheType.UserCount: 
					AddCache("userCount", time, o); 
					break;
				case CacheType.UserGroups: 
					AddCache("userGroups" + paramString, time, o); 
					break;
				case CacheType.Group:
					AddCache("group" + paramString, time, o); 
					break;
				case CacheType.Groups: 
					AddCache("groups", time, o); 
					break;
				case CacheType.GroupUsers: 
					AddCache("groupUsers" + paramString, time, o); 
					break;
				case CacheType.ParentGroups: 
					AddCache("parentGroups" + paramString, time, o); 
					break;
				case CacheType.ChildGroups: 
					AddCache("childGroups" + paramString, time, o); 
					break;
				case CacheType.SiteGroups: 
					AddCache("siteGroups" + paramString, time, o); 
					break;
				case CacheType.ModuleGroups: 
					AddCache("moduleGroups" + paramString, time, o); 
					break;
				case CacheType.SiteUsers: 
					AddCache("siteUsers" + paramString, time, o); 
					break;
				case CacheType.ModuleUsers: 
					AddCache("moduleUsers" + paramString, time, o); 
					break;
				case CacheType.UserSiteAccessRights: 
					Add3DAccessCache("userSiteAccess___" + param[0], time, param[1], o);
					break;
				case CacheType.UserModuleAccessRights: 
					Add3DAccessCache("userModuleAccess___" + param[0], time, param[1], o);
					break;
				case CacheType.UserSiteAccessRightsTotal: 
					Add3DAccessCache("userSiteAccessTotal___" + param[0], time, param[1], o);
					break;
				case CacheType.UserModuleAccessRightsTotal: 
					Add3DAccessCache("userModuleAccessTotal___" + param[0], time, param[1], o);
					break;
				case CacheType.GroupSiteAccessRights: 
					Add3DAccessCache("groupSiteAccess___" + param[0], time, param[1], o);
					break;
				case CacheType.GroupModuleAccessRights: 
					Add3DAccessCache("groupModuleAccess___" + param[0], time, param[1], o);
					break;
				case CacheType.GroupSiteAccessRightsTotal: 
					Add3DAccessCache("groupSiteAccessTotal___" + param[0], time, param[1], o);
					break;
				case CacheType.GroupModuleAccessRightsTotal: 
					Add3DAccessCache("groupModuleAccessTotal___" + param[0], time, param[1], o);
					break;
			}
		}	

		/// <summary>
		/// Builds keys by the same rules as SetCachedObject, so a lookup must pass the same
		/// parameters in the same order; a miss or an unlisted CacheType returns null. Inside an
		/// access-rights table the site or module id is matched by boxed Equals, so an id stored as
		/// int is not found when looked up as long.
		/// </summary>
		public static object GetCachedObject(CacheType type, params object[] param) {
			string paramString = "";
			for (int i = 0; i < param.Length; i++) {
				paramString += "___" + param[i];
			}
			switch(type) {
				case CacheType.UserAdministrativeAccessLevel: 
					return GetCache("userAdministrativeAccessLevel" + paramString);
				case CacheType.GroupAdministrativeAccessLevel: 
					return GetCache("groupAdministrativeAccessLevel" + paramString);
				case CacheType.User:
					return GetCache("user" + paramString);
				case CacheType.UserByName: 
					return GetCache("userByName" + paramString);
				case CacheType.UserExist: 
					return GetCache("userExist" + paramString);
				case CacheType.Users: 
					return GetCache("users");
				case CacheType.UserCount: 
					return GetCache("userCount");
				case CacheType.UserGroups: 
					return GetCache("userGroups" + paramString);
				case CacheType.Group:
					return GetCache("group" + paramString);
				case CacheType.Groups: 
					return GetCache("groups");
				case CacheType.GroupUsers: 
					return GetCache("groupUsers" + paramString);
				case CacheType.ParentGroups: 
					return GetCache("parentGroups" + paramString);
				case CacheType.ChildGroups: 
					return GetCache("childGroups" + paramString);
				case CacheType.SiteGroups: 
					return GetCache("siteGroups" + paramString);
				case CacheType.ModuleGroups: 
					return GetCache("moduleGroups" + paramString);
				case CacheType.SiteUsers: 
					return GetCache("siteUsers" + paramString);
				case CacheType.ModuleUsers: 
					return GetCache("moduleUsers" + paramString);
				case CacheType.UserSiteAccessRights:  
					return Get3DAccessCache("userSiteAccess___" + param[0], param[1]);
				case CacheType.UserModuleAccessRights: 
					return Get3DAccessCache("userModuleAccess___" + param[0], param[1]);
				case CacheType.UserSiteAccessRightsTotal: 
					return Get3DAccessCache("userSiteAccessTotal___" + param[0], param[1]);
				case CacheType.UserModuleAccessRightsTotal: 
					return Get3DAccessCache("userModuleAccessTotal___" + param[0], param[1]);
				case CacheType.GroupSiteAccessRights: 
					return Get3DAccessCache("groupSiteAccess___" + param[0], param[1]);
				case CacheType.GroupModuleAccessRights: 
					return Get3DAccessCache("groupModuleAccess___" + param[0], param[1]);
				case CacheType.GroupSiteAccessRightsTotal: 
					return Get3DAccessCache("groupSiteAccessTotal___" + param[0], param[1]);
				case CacheType.GroupModuleAccessRightsTotal: 
					return Get3DAccessCache("groupModuleAccessTotal___" + param[0], param[1]);
				default: 
					return null;
			}
		}

		/// <summary>
		/// Most types remove the single key built from param; User and Group also clear dependent
		/// entries, and the access-rights types drop either one id from a table or the whole table.
		/// </summary>
		public static void RemoveCachedObject(CacheType type, params object[] param) {
			string paramString = "";
			for (int i = 0; i < param.Length; i++) {
				paramString += "___" + param[i];
			}
			
			switch(type) {
				case CacheType.UserAdministrativeAccessLevel: 
					RemoveCache("userAdministrativeAccessLevel" + paramString);
					break;
				case CacheType.GroupAdministrativeAccessLevel: 
					RemoveCache("groupAdministrativeAccessLevel" + paramString);
					break;
				// param[0] is the user id; an optional param[1] tells whether the user's group
				// membership changed, and a value that cannot be converted leaves it false rather
				// than failing the removal.
				case CacheType.User: 
					bool groupsChanged = false;
					if (param.Length > 1) {
						try {
							groupsChanged = Convert.ToBoolean(param[1]);
						}
						catch {}
					}
					RemoveUserCache(Convert.ToInt32(param[0]), groupsChanged);
					break;
				case CacheType.UserByName: 
					RemoveCache("userByName" + paramString);
					break;
				case CacheType.UserExist: 
					RemoveCache("userExist" + paramString);
					break;
				case CacheType.Users: 
					RemoveCache("users");
					break;
				case CacheType.UserCount: 
					RemoveCache("userCount");
					break;
				case CacheType.UserGroups: 
					RemoveCache("userGroups" + paramString);
					break;
				case CacheType.Group: 
					bool usersChanged = false;
					// This is the variable declared in the User case: all sections of a switch
					// share one scope, so here it is only assigned.
					groupsChanged = false;
					bool parentGroupsChanged = false;
					// param is read as (id, usersChanged, groupsChanged, parentGroupsChanged). A
					// missing or unconvertible value stops the reads and leaves the remaining
					// flags false: (9, true) sets usersChanged, then reading param[2] throws and
					// is caught.
					if (param.Length > 1) {
						try {
							usersChanged = Convert.ToBoolean(param[1]);
							groupsChanged = Convert.ToBoolean(param[2]);
							parentGroupsChanged = Convert.ToBoolean(param[3]);
						}
						catch {}
					}
					RemoveGroupCache(Convert.ToInt32(param[0]), usersChanged, groupsChanged, parentGroupsChanged);
					break;
				case CacheType.Groups: 
					RemoveCache("groups");
					break;
				case CacheType.GroupUsers:
					RemoveCache("groupUsers" + paramString);
					break;
				case CacheType.ParentGroups: 
					RemoveCache("parentGroups" + paramString);
					break;
				case CacheType.ChildGroups: 
					RemoveCache("childGroups" + paramString);
					break;
				case CacheType.SiteGroups: 
					RemoveCache("siteGroups" + paramString);
					break;
				case CacheType.ModuleGroups: 
					RemoveCache("moduleGroups" + paramString);
					break;
				case CacheType.SiteUsers: 
					RemoveCache("siteUsers" + paramString);
					break;
				case CacheType.ModuleUsers: 
					RemoveCache("moduleUsers" + paramString);
					break;
				// The whole param array is passed so Remove3DAccessCache can tell (id) from (id,
				// siteOrModuleId).
				case CacheType.UserSiteAccessRights:  
					Remove3DAccessCache("userSiteAccess___" + param[0], param);
					break;
				case CacheType.UserModuleAccessRights: 
					Remove3DAccessCache("userModuleAccess___" + param[0], param);
					break;
				case CacheType.UserSiteAccessRightsTotal: 
					Remove3DAccessCache("userSiteAccessTotal___" + param[0], param);
					break;
				case CacheType.UserModuleAccessRightsTotal: 
					Remove3DAccessCache("userModuleAccessTotal___" + param[0], param);
					break;
				case CacheType.GroupSiteAccessRights: 
					Remove3DAccessCache("groupSiteAccess___" + param[0], param);
					break;
				case CacheType.GroupModuleAccessRights: 
					Remove3DAccessCache("groupModuleAccess___" + param[0], param);
					break;
				case CacheType.GroupSiteAccessRightsTotal: 
					Remove3DAccessCache("groupSiteAccessTotal___" + param[0], param);
					break;
				case CacheType.GroupModuleAccessRightsTotal: 
					Remove3DAccessCache("groupModuleAccessTotal___" + param[0], param);
					break;
			}
		}

		/// <summary>
		/// The user is loaded before its own entry is cleared, so its Groups list is still
		/// available for clearing each group's member list. Whatever groupsChanged is, the user,
		/// userExist and Users entries are cleared; only keys built from the id alone match, such
		/// as "user___42".
		/// </summary>
		private static void RemoveUserCache(int userId, bool groupsChanged) {
			User user;
			user = m_securityHandler.GetUser(userId, true);
			if (user != null) {
				if (groupsChanged) {
					foreach (Group group in user.Groups) {
						RemoveCachedObject(CacheType.GroupUsers, group.ID);
					}
				}
			}
			RemoveCache("user___" + userId);
			RemoveCache("userExist___" + userId);
			if (groupsChanged) {
				RemoveCachedObject(CacheType.UserGroups, userId);
			}
			RemoveCachedObject(CacheType.Users);
		}

		/// <summary>
		/// Always clears this group's child-list entry and its own entry; the flags widen the
		/// sweep. groupsChanged recurses depth first into every child group with the same flags and
		/// ends only on a tree without cycles. usersChanged clears the member list and, for each
		/// member, its group list and user entries. parentGroupsChanged clears each parent's child
		/// list and this group's parent list. A group the handler cannot find skips all relation
		/// steps.
		/// </summary>
		private static void RemoveGroupCache(int groupId, bool usersChanged, bool groupsChanged, bool parentGroupsChanged) {
			Group group = m_securityHandler.GetGroup(groupId);
			RemoveCachedObject(CacheType.ChildGroups, groupId);
			if (group != null) {
				if (groupsChanged) {
					foreach (Group childGroup in group.Groups) {
						RemoveGroupCache(childGroup.ID, usersChanged, groupsChanged, parentGroupsChanged);
					}
				}
				if (usersChanged) {
					RemoveCachedObject(CacheType.GroupUsers, groupId);
					RemoveGroupUsersCache(group.Users);
				}
				if (parentGroupsChanged) {
					foreach (Group parentGroup in group.ParentGroups) {
						RemoveCachedObject(CacheType.ChildGroups, parentGroup.ID);
					}
					RemoveCachedObject(CacheType.ParentGroups, groupId);
				}
			}
			RemoveCache("group___" + groupId);
			if (groupsChanged) {
				RemoveCachedObject(CacheType.Groups);
			}
		}

		/// <summary>
		/// Each member goes through the User removal path with groupsChanged false, which reloads
		/// the user and also clears the shared Users entry.
		/// </summary>
		private static void RemoveGroupUsersCache(UserCollection users) {
			foreach (User user in users) {
				RemoveCachedObject(CacheType.UserGroups, user.ID);
				RemoveCachedObject(CacheType.User, user.ID);
			}
		}

		#region Cache wrapper functions
		/// <summary>
		/// All store access in this class goes through these three wrappers into
		/// SecurityInitialization, so its expiry and storage rules apply to every key.
		/// </summary>
		private static object GetCache(string key) { 
			return SecurityInitialization.GetCachedObject(key);
		}

		private static void AddCache(string key, int seconds, object o) { 
			SecurityInitialization.SetCachedObject(key, seconds, o);
		}

		private static void RemoveCache(string key) { 
			SecurityInitialization.RemoveCachedObject(key);
		}
		#endregion

		#region 3D cache
		/// <summary>
		/// Returns null when either the per-id table or its entry for securityObjectId is missing,
		/// since a Hashtable indexer yields null for an absent key.
		/// </summary>
		private static object Get3DAccessCache(string cacheKey, object securityObjectId) {
			Hashtable cache3D = (Hashtable) GetCache(cacheKey);
			if (cache3D != null) {
				return cache3D[securityObjectId];
			}
			return null;
		}

		/// <summary>
		/// Reads the per-id table, creating an empty one on a miss, sets one entry, and writes the
		/// whole table back under cacheKey with seconds, so the stored entry holds the change
		/// whatever GetCache returned.
		/// </summary>
		private static void Add3DAccessCache(string cacheKey, int seconds, object securityObjectId, object o) {
			Hashtable cache3D = (Hashtable) GetCache(cacheKey);
			if (cache3D == null) {
				cache3D = new Hashtable();
			}
			cache3D[securityObjectId] = o;
			AddCache(cacheKey, seconds, cache3D);
		}

		/// <summary>
		/// With a second parameter only that id is dropped and the table is stored back using
		/// CacheTime.Normal, not the time it was added with; with just the user or group id the
		/// whole table is removed. No table means nothing to do.
		/// </summary>
		private static void Remove3DAccessCache(string cacheKey, object[] param) {
			Hashtable cache3D = (Hashtable) GetCache(cacheKey);
			if (param.Length > 1 && cache3D != null) {
				cache3D.Remove(param[1]);
				AddCache(cacheKey, CacheTime.Normal, cache3D);
			}
			else if (cache3D != null) {
				RemoveCache(cacheKey);
			}
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Each property returns the matching SecurityInitialization setting at the moment it is read.
	/// </summary>
	public class CacheTime {
		public static int Low {
			get {
				return SecurityInitialization.CacheTimeLow;
			}
		}
		public static int Normal {
			get {
				return SecurityInitialization.CacheTimeNormal;
			}
		}
		public static int High {
			get {
				return SecurityInitialization.CacheTimeHigh;
			}
		}
	}
}
