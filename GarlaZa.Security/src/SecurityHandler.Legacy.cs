/*
 * Stores, reads and caches the access rights of users and groups, kept in SQL Server through
 * stored procedures whose names start with a configured prefix. There are three kinds of rights:
 * site rights keyed by site ID, module rights keyed by module name, and administrative rights per
 * section. Each kind is stored as an integer bit mask and turned back into flag objects on read.
 * Total rights are a holder's own stored rights merged with what it inherits through its groups
 * and their parent groups. Reads go through CacheHandler first, and writes drop the cache entries
 * they affect. InitializeSecurityHandler must run before any database method, because all of them
 * read the connection string and procedure prefix it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using GarlaZa.Core.Licensing;
using GarlaZa.Security.Cache;

namespace GarlaZa.Security
{
    /// <summary>
    /// Abstract base for security providers. Subclasses supply user and group storage, lookup and
    /// authentication through the abstract members. The access-right persistence and caching are
    /// implemented here as virtual members that subclasses may override.
    /// </summary>
    [Serializable] 
    public abstract class SecurityHandler
	{
		#region ADMIN_SECTION constants

		/// <summary>
		/// Section IDs are stored with each administrative access-level row. AdminSections lists
		/// them in the order the update loops write them: 1, 2, 10, 11.
		/// </summary>
		public const int ADMIN_SECTION_GARLAZA			= 1;
		public const int ADMIN_SECTION_SYSTEM_SETTINGS		= 2;
		public const int ADMIN_SECTION_SITES				= 10;
		/// <summary>
		/// Defined relative to the Sites section, so it evaluates to 11; changing the Sites value
		/// moves this one too.
		/// </summary>
		public const int ADMIN_SECTION_SECURITY				= ADMIN_SECTION_SITES + 1;

		#endregion

		#region Members

		/// <summary>
		/// Set only by InitializeSecurityHandler. Until then it is null, and every method that
		/// builds a SqlConnection from it throws a NullReferenceException.
		/// </summary>
		SecurityInitialization m_initParams;

		#endregion

		#region Abstract Properties

		/// <summary>
		/// The protected AddUser reads this to check the licence for one user more than are
		/// currently counted.
		/// </summary>
		public abstract int UserCount{get;}
		public abstract string DisplayName{get;}
		public abstract string UniqueName{get;}
		public abstract User NewUser{get;}
		public abstract User CurrentUser{get;}
		public abstract Group NewGroup{get;}

		#endregion

		#region Abstract Methods

		public abstract UserCollection GetGroupUsers(int groupId);

		public abstract GroupCollection GetChildGroups(int parentGroupId);

		public abstract GroupCollection GetParentGroups(int childGroupId);

		public abstract GroupCollection GetUserGroups(int userId);

		/// <summary>
		/// The bool result reports whether authentication succeeded; the matching User is handed
		/// back through the out parameter.
		/// </summary>
		public abstract bool AuthenticateUser(string userName, string passWord, out User user);

		public abstract UserCollection GetModuleUsers(string module);

		public abstract GroupCollection GetModuleGroups(string module);

		public abstract UserCollection GetSiteUsers(int siteId);

		public abstract GroupCollection GetSiteGroups(int siteId);

		public abstract Group GetGroup(int id);

		public abstract GroupCollection GetGroups();

		public abstract GroupCollection FindGroup(string searchFor);

		public abstract User GetUser(int id);

		public abstract User GetUserByUserName(string userName);

        public abstract UserCollection GetUsersByEMail(string email);

		public abstract User GetUser(int id, bool loadAll);

		public abstract UserCollection GetUsers();

		public abstract UserCollection FindUser(string searchFor);

		public abstract User AddUser(User user);

		public abstract GroupCollection GetAdministrativeAccessRightGroups(int sectionId);

		public abstract UserCollection GetAdministrativeAccessRightUsers(int sectionId);

		public abstract void RemoveUserAdministrativeAccessRights(int section, User user);

		public abstract void RemoveGroupAdministrativeAccessRights(int section, Group group);

		#endregion

		#region Virtual Methods

		/// <summary>
		/// Subclasses that override this must still call it, or m_initParams stays unset and the
		/// cache is never initialized with this handler.
		/// </summary>
		public virtual void InitializeSecurityHandler(SecurityInitialization param)
		{
			m_initParams = param;
			CacheHandler.InitializeCache(this,param);
		}

		/// <summary>
		/// Builds a new array on every read. The update loops read it once per iteration, so an
		/// override must return the same sections in the same order each time.
		/// </summary>
		public virtual int[] AdminSections
		{
			get
			{
				return new int[]{ADMIN_SECTION_GARLAZA,ADMIN_SECTION_SYSTEM_SETTINGS,ADMIN_SECTION_SITES,ADMIN_SECTION_SECURITY};
			}
		}

        /// <summary>
        /// Maps a section ID to the access-right type that describes it. Any other ID, for example
        /// 3, throws NotSupportedException naming the ID.
        /// </summary>
        public virtual Type GetAdminstrativeAccessRightType(int sectionId)
        {
            switch (sectionId)
            {
                case ADMIN_SECTION_GARLAZA:
                    return typeof(AdministrativeAccessRights);
                case ADMIN_SECTION_SITES:
                    return typeof(SiteAccessRights);
                case ADMIN_SECTION_SECURITY:
                    return typeof(SecurityAccessRights);
                case ADMIN_SECTION_SYSTEM_SETTINGS:
                    return typeof(SystemSettingsAccessRights);
                default:
                    throw new NotSupportedException(string.Format("Administrative Access Section '{0}' is not supported", sectionId));
            }

        }

		/// <summary>
		/// Cache first. On a miss, the group's own stored site rights are merged with everything
		/// inherited from its parent groups, and the merged result is cached under the site ID
		/// string and group ID.
		/// </summary>
		public virtual SiteAccessRights GetTotalGroupSiteAccessRights(Group group,int siteId)
		{
			// The site ID is turned into a string with +"" because the cache key parts here are a
			// string and an int, the same shape the module variant uses with the module name.
			SiteAccessRights accessRights = (SiteAccessRights)CacheHandler.GetCachedObject(CacheType.GroupSiteAccessRights,siteId+"",group.ID);
			if(accessRights!=null)return accessRights;
			accessRights = GetGroupSiteAccessRights(group.ID,siteId);
			accessRights = accessRights.Merge(GetInheritedGroupSiteAccessRights(group,siteId));
			CacheHandler.SetCachedObject(CacheType.GroupSiteAccessRights,CacheTime.Normal,accessRights,siteId+"",group.ID);
			return accessRights;
		}

		/// <summary>
		/// Module counterpart of GetTotalGroupSiteAccessRights, keyed by module name instead of
		/// site ID.
		/// </summary>
		public virtual ModuleAccessRights GetTotalGroupModuleAccessRights(Group group,string module)
		{
			ModuleAccessRights accessRights = (ModuleAccessRights)CacheHandler.GetCachedObject(CacheType.GroupModuleAccessRights,module,group.ID);
			if(accessRights!=null)return accessRights;
			accessRights = GetGroupModuleAccessRights(group.ID,module);
			accessRights = accessRights.Merge(GetInheritedGroupModuleAccessRights(group,module));
			CacheHandler.SetCachedObject(CacheType.GroupModuleAccessRights,CacheTime.Normal,accessRights,module,group.ID);
			return accessRights;
		}

		/// <summary>
		/// Reads only the group's directly assigned rights for one site, with no inheritance. It
		/// uses its own cache type, separate from the merged totals.
		/// </summary>
		public virtual SiteAccessRights GetGroupSiteAccessRights(int groupId,int siteId)
		{
			SiteAccessRights siteAccessRights = (SiteAccessRights)CacheHandler.GetCachedObject(CacheType.GroupSiteAccessRightsPerGroup,siteId+"",groupId);

			if(siteAccessRights!=null)return siteAccessRights;

			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlDataReader reader = null;
			try
			{
				SqlCommand sqlcmd = new SqlCommand(null, conn);
				sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
				// The configured prefix is joined directly to the procedure name, so it must end
				// in whatever separator the database expects.
				sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaGetGroupSiteAccessRights";

				sqlcmd.Parameters.Add("@intGroupID",groupId);
				sqlcmd.Parameters.Add("@intSiteID",siteId);

				reader = sqlcmd.ExecuteReader();
				siteAccessRights = new SiteAccessRights();
				// Only the first row is read. When the procedure returns no row, an all-false
				// SiteAccessRights is returned and nothing is cached, so the next call queries
				// again.
				if(reader.Read())
				{
					// Column 2 holds the bit mask. For example, 21 = 16 + 4 + 1 gives Read, Change
					// and Administrate true, and Create and Remove false.
					int accessLevel = reader.GetInt32(2);
					siteAccessRights.Read			= ((1 & accessLevel) > 0);
					siteAccessRights.Create			= ((2 & accessLevel) > 0);
					siteAccessRights.Change			= ((4 & accessLevel) > 0);
					siteAccessRights.Remove			= ((8 & accessLevel) > 0);
					siteAccessRights.Administrate	= ((16 & accessLevel) > 0);
					CacheHandler.SetCachedObject(CacheType.GroupSiteAccessRightsPerGroup,CacheTime.Normal,siteAccessRights,siteId+"",groupId);
				}
			}
			finally
			{
				if(reader!=null)reader.Close();
				conn.Close();
			}
			return siteAccessRights;
		}

		/// <summary>
		/// Same flow as GetGroupSiteAccessRights for a module. The mask has only two bits: 1 for
		/// Read and 2 for Administrate.
		/// </summary>
		public virtual ModuleAccessRights GetGroupModuleAccessRights(int groupId,string module)
		{
			ModuleAccessRights moduleAccessRights =(ModuleAccessRights)CacheHandler.GetCachedObject(CacheType.GroupModuleAccessRightsPerGroup,module,groupId);

			if(moduleAccessRights!=null)return moduleAccessRights;

			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlCommand sqlcmd = new SqlCommand(null, conn);
			sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
			sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaGetGroupModuleAccessRights";

			sqlcmd.Parameters.Add("@intGroupID",groupId);
			sqlcmd.Parameters.Add("@strModule",module);

			SqlDataReader reader = sqlcmd.ExecuteReader();
			moduleAccessRights = new ModuleAccessRights();
			if(reader.Read())
			{
				// For example, a level of 3 sets both Read and Administrate, and a level of 2 sets
				// only Administrate.
				int accessLevel = reader.GetInt32(2);
				moduleAccessRights.Read = ((1 & accessLevel) > 0);
				moduleAccessRights.Administrate = ((2 & accessLevel) > 0);
				CacheHandler.SetCachedObject(CacheType.GroupModuleAccessRightsPerGroup,CacheTime.Normal,moduleAccessRights,module,groupId);
			}
			reader.Close();
			conn.Close();
			return moduleAccessRights;
		}

		/// <summary>
		/// Inverse of the site decoding done on read. Read, Change and Administrate set gives 1 + 4
		/// + 16 = 21, the value stored by the Set*SiteAccessRights helpers.
		/// </summary>
		protected virtual int CalculateSiteAccessLevel(SiteAccessRights accessRights)
		{
			int result = 0;
			if(accessRights.Read		)result += 1;
			if(accessRights.Create		)result += 2;
			if(accessRights.Change		)result += 4;
			if(accessRights.Remove		)result += 8;
			if(accessRights.Administrate)result += 16;
			return result;
		}

		/// <summary>
		/// Inverse of the module decoding. Read alone gives 1, and Read plus Administrate gives 3.
		/// </summary>
		protected virtual int CalculateModuleAccessLevel(ModuleAccessRights accessRights)
		{
			int result = 0;
			if(accessRights.Read)result += 1;
			if(accessRights.Administrate)result += 2;
			return result;
		}

		/// <summary>
		/// A user's total site rights: their directly assigned rights merged with the rights of
		/// every group they belong to and those groups' ancestors. The result is cached under the
		/// site ID string and user ID.
		/// </summary>
		public virtual SiteAccessRights GetTotalUserSiteAccessRights(User user,int siteId)
		{
			SiteAccessRights accessRights = (SiteAccessRights)CacheHandler.GetCachedObject(CacheType.UserSiteAccessRights,siteId+"",user.ID);
			if(accessRights!=null)return accessRights;
			accessRights = GetUserSiteAccessRights(user.ID,siteId);
			accessRights = accessRights.Merge(GetInheritedUserSiteAccessRights(user,siteId));
			CacheHandler.SetCachedObject(CacheType.UserSiteAccessRights,CacheTime.Normal,accessRights,siteId+"",user.ID);
			return accessRights;
		}

		/// <summary>
		/// Module counterpart of GetTotalUserSiteAccessRights.
		/// </summary>
		public virtual ModuleAccessRights GetTotalUserModuleAccessRights(User user,string module)
		{
			ModuleAccessRights accessRights = (ModuleAccessRights)CacheHandler.GetCachedObject(CacheType.UserModuleAccessRights,module,user.ID);
			if(accessRights!=null)return accessRights;
			accessRights = GetUserModuleAccessRights(user.ID,module);
			accessRights = accessRights.Merge(GetInheritedUserModuleAccessRights(user,module));
			CacheHandler.SetCachedObject(CacheType.UserModuleAccessRights,CacheTime.Normal,accessRights,module,user.ID);
			return accessRights;
		}

		/// <summary>
		/// Direct site rights for a user ID. They are cached under the UserSiteAccessRightsPerGroup
		/// type with the site string and user ID. As with groups, a missing row yields all-false
		/// rights that are not cached.
		/// </summary>
		public virtual SiteAccessRights GetUserSiteAccessRights(int id,int siteId)
		{
			SiteAccessRights siteAccessRights = (SiteAccessRights)CacheHandler.GetCachedObject(CacheType.UserSiteAccessRightsPerGroup,siteId+"",id);

			if(siteAccessRights!=null)return siteAccessRights;

			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlDataReader reader = null;
			try
			{
				SqlCommand sqlcmd = new SqlCommand(null, conn);
				sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaGetUserSiteAccessRights";

				sqlcmd.Parameters.Add("@intUserID",id);
				sqlcmd.Parameters.Add("@intSiteID",siteId);

				reader = sqlcmd.ExecuteReader();
				siteAccessRights = new SiteAccessRights();
				if(reader.Read())
				{
					int accessLevel = reader.GetInt32(2);
					siteAccessRights.Read			= ((1 & accessLevel) > 0);
					siteAccessRights.Create			= ((2 & accessLevel) > 0);
					siteAccessRights.Change			= ((4 & accessLevel) > 0);
					siteAccessRights.Remove			= ((8 & accessLevel) > 0);
					siteAccessRights.Administrate	= ((16 & accessLevel) > 0);
					CacheHandler.SetCachedObject(CacheType.UserSiteAccessRightsPerGroup,CacheTime.Normal,siteAccessRights,siteId+"",id);
				}
			}
			finally
			{
				if(reader!=null)reader.Close();
				conn.Close();
			}
			return siteAccessRights;
		}

		/// <summary>
		/// Direct module rights for a user ID, cached under UserModuleAccessRightsPerGroup. The bit
		/// layout is the same as for group module rights.
		/// </summary>
		public virtual ModuleAccessRights GetUserModuleAccessRights(int id,string module)
		{
			ModuleAccessRights moduleAccessRights =(ModuleAccessRights)CacheHandler.GetCachedObject(CacheType.UserModuleAccessRightsPerGroup,module,id);

			if(moduleAccessRights!=null)return moduleAccessRights;

			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlCommand sqlcmd = new SqlCommand(null, conn);
			sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
			sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaGetUserModuleAccessRights";

			sqlcmd.Parameters.Add("@intUserID",id);
			sqlcmd.Parameters.Add("@strModule",module);

			SqlDataReader reader = sqlcmd.ExecuteReader();
			moduleAccessRights = new ModuleAccessRights();
			if(reader.Read())
			{
				int accessLevel = reader.GetInt32(2);
				moduleAccessRights.Read = ((1 & accessLevel) > 0);
				moduleAccessRights.Administrate = ((2 & accessLevel) > 0);
				CacheHandler.SetCachedObject(CacheType.UserModuleAccessRightsPerGroup,CacheTime.Normal,moduleAccessRights,module,id);
			}
			reader.Close();
			conn.Close();
			return moduleAccessRights;
		}

		/// <summary>
		/// For each group the user belongs to, merges that group's own site rights and then
		/// everything its ancestor groups grant. A user in no groups gets all-false rights.
		/// </summary>
		protected virtual SiteAccessRights GetInheritedUserSiteAccessRights(User user,int siteId)
		{
			SiteAccessRights accessRights = new SiteAccessRights();
			foreach(Group group in user.Groups)
			{
				accessRights = accessRights.Merge(group.GetSiteAccessRights(siteId));
				accessRights = accessRights.Merge(GetInheritedGroupSiteAccessRights(group,siteId));
			}
			return accessRights;
		}

		/// <summary>
		/// Module counterpart of GetInheritedUserSiteAccessRights, walking user.Groups and their
		/// ancestors in the same way.
		/// </summary>
		protected virtual ModuleAccessRights GetInheritedUserModuleAccessRights(User user,string module)
		{
			ModuleAccessRights accessRights = new ModuleAccessRights();
			foreach(Group group in user.Groups)
			{
				accessRights = accessRights.Merge(group.GetModuleAccessRights(module));
				accessRights = accessRights.Merge(GetInheritedGroupModuleAccessRights(group,module));
			}
			return accessRights;
		}

		/// <summary>
		/// Walks up ParentGroups recursively, merging each parent's rights and then that parent's
		/// own ancestors. The walk ends only when the parent graph has no cycle, which
		/// CheckForInfiniteIterationsInTree is there to detect.
		/// </summary>
		protected SiteAccessRights GetInheritedGroupSiteAccessRights(Group group,int siteId)
		{
			SiteAccessRights accessRights = new SiteAccessRights();
			foreach(Group parentGroup in group.ParentGroups)
			{
				accessRights = accessRights.Merge(parentGroup.GetSiteAccessRights(siteId));
				accessRights = accessRights.Merge(GetInheritedGroupSiteAccessRights(parentGroup,siteId));
			}
			return accessRights;
		}

		/// <summary>
		/// Module counterpart of the recursive parent walk above. It has the same requirement that
		/// the parent graph has no cycle.
		/// </summary>
		protected ModuleAccessRights GetInheritedGroupModuleAccessRights(Group group,string module)
		{
			ModuleAccessRights accessRights = new ModuleAccessRights();
			foreach(Group parentGroup in group.ParentGroups)
			{
				accessRights = accessRights.Merge(parentGroup.GetModuleAccessRights(module));
				accessRights = accessRights.Merge(GetInheritedGroupModuleAccessRights(parentGroup,module));
			}
			return accessRights;
		}

		/// <summary>
		/// Runs one stored procedure for the group ID inside a transaction. Any failure rolls the
		/// transaction back and is rethrown, and the connection is closed in every case.
		/// </summary>
		public virtual void RemoveGroup(int groupId)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand sqlcmd = new SqlCommand(null, conn);
			sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
			sqlcmd.Transaction = trans;
			sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaRemoveGroupAccessRights";

			sqlcmd.Parameters.Add("@intGroupID",groupId);
			
			try
			{
				sqlcmd.ExecuteNonQuery();
				trans.Commit();
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Persists every administrative section of the group that is flagged as changed, then
		/// writes and deletes its site and module rights. Finally it drops the group's cached
		/// administrative rights so the next read reloads them.
		/// </summary>
		public virtual void UpdateGroup(Group group)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			AdministrativeAccessRights accessRights = group.AdministrativeAccessRights;
			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand sqlcmd = new SqlCommand(null, conn);
			sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
			sqlcmd.Transaction = trans;
			sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaSetGroupAdministrativeAccessRights";

			sqlcmd.Parameters.Add("@intGroupID",group.ID);
			// -1 is a placeholder that only creates the parameters. Each loop pass overwrites both
			// values before the command can run.
			sqlcmd.Parameters.Add("@intAccessRightSectionID",-1);
			sqlcmd.Parameters.Add("@intAccessLevel",-1);
			
			try
			{
				for (int i=0;i<this.AdminSections.Length;i++)
				{
					bool hasChanges = false;
					sqlcmd.Parameters["@intAccessRightSectionID"].Value = this.AdminSections[i];
					// CalculateAdministrativeAccessLevel also clears the section's HasChanges flag
					// on the group's rights object, so a second save of the same object writes
					// nothing for that section.
					sqlcmd.Parameters["@intAccessLevel"].Value = this.CalculateAdministrativeAccessLevel(accessRights,this.AdminSections[i],out hasChanges);
					// Sections whose flag was not set are skipped, so their stored level is left
					// as it is.
					if(hasChanges)sqlcmd.ExecuteNonQuery();
				}

				// These helpers each open their own connection and transaction and commit on their
				// own. The commit below covers only the administrative rows written through
				// sqlcmd.
				this.SetGroupSiteAccessRights(group);
				this.RemoveGroupSiteAccessRights(group);
				SetGroupModuleAccessRights(group);
				RemoveGroupModuleAccessRights(group);
				trans.Commit();
				// The entry is removed only after the commit, so a failed save leaves the cached
				// rights as they were.
				CacheHandler.RemoveCachedObject(CacheType.GroupAdministrativeAccessRightsPerGroup,group.ID);
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// group.SiteAccessRights maps site IDs to SiteAccessRights. Each entry is written as a
		/// packed level in one transaction, so a failure on any site rolls back all of them.
		/// </summary>
		private void SetGroupSiteAccessRights(Group group)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();

			try
			{
				foreach(int keyValue in group.SiteAccessRights.Keys)
				{
					SiteAccessRights accessRights = (SiteAccessRights)group.SiteAccessRights[keyValue];
					int accessLevel = this.CalculateSiteAccessLevel(accessRights);

					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaSetGroupSiteAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Add("@intGroupID",group.ID);
					sqlcmd.Parameters.Add("@intSiteID",keyValue);
					sqlcmd.Parameters.Add("@intAccessLevel",accessLevel);
					sqlcmd.ExecuteNonQuery();
					// Group site changes also feed user totals through group membership, so the
					// user-level merged cache is dropped as well. Only the site string is passed
					// as the key.
					CacheHandler.RemoveCachedObject(CacheType.GroupAdministrativeAccessSitePerGroup,keyValue+"");
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessSitePerGroup,keyValue+"");
					CacheHandler.RemoveCachedObject(CacheType.GroupSiteAccessRightsPerGroup,keyValue+"");
					CacheHandler.RemoveCachedObject(CacheType.GroupSiteAccessRights,keyValue+"");
					CacheHandler.RemoveCachedObject(CacheType.UserSiteAccessRights,keyValue+"");
				}
				trans.Commit();
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Module counterpart of SetGroupSiteAccessRights. Keys of group.ModuleAccessRights are
		/// module names, and values are ModuleAccessRights packed with CalculateModuleAccessLevel.
		/// </summary>
		private void SetGroupModuleAccessRights(Group group)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();

			try
			{
				foreach(string keyValue in group.ModuleAccessRights.Keys)
				{
					ModuleAccessRights accessRights = (ModuleAccessRights)group.ModuleAccessRights[keyValue];
					int accessLevel = this.CalculateModuleAccessLevel(accessRights);

					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaSetGroupModuleAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Add("@intGroupID",group.ID);
					sqlcmd.Parameters.Add("@strModule",keyValue);
					sqlcmd.Parameters.Add("@intAccessLevel",accessLevel);
					sqlcmd.ExecuteNonQuery();
					CacheHandler.RemoveCachedObject(CacheType.GroupAdministrativeAccessModulePerGroup,keyValue);
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessModulePerGroup,keyValue);
					CacheHandler.RemoveCachedObject(CacheType.GroupModuleAccessRightsPerGroup,keyValue);
					CacheHandler.RemoveCachedObject(CacheType.GroupModuleAccessRights,keyValue);
					CacheHandler.RemoveCachedObject(CacheType.UserModuleAccessRights,keyValue);
				}
				trans.Commit();
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}
	
		/// <summary>
		/// Deletes the stored rows for every site ID listed in group.RemovedSiteAccessRights and
		/// drops the same cache types as the set helper. An empty list commits an empty
		/// transaction.
		/// </summary>
		private void RemoveGroupSiteAccessRights(Group group)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();

			try
			{
				foreach(int item in group.RemovedSiteAccessRights)
				{
					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaRemoveGroupSiteAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Add("@intGroupID",group.ID);
					sqlcmd.Parameters.Add("@intSiteID",item);
					sqlcmd.ExecuteNonQuery();
					CacheHandler.RemoveCachedObject(CacheType.GroupAdministrativeAccessSitePerGroup,item+"");
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessSitePerGroup,item+"");
					CacheHandler.RemoveCachedObject(CacheType.GroupSiteAccessRightsPerGroup,item+"");
					CacheHandler.RemoveCachedObject(CacheType.GroupSiteAccessRights,item+"");
					CacheHandler.RemoveCachedObject(CacheType.UserSiteAccessRights,item+"");
				}
				trans.Commit();
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Deletes the stored module rows listed in group.RemovedModuleAccessRights, one procedure
		/// call per module name, all in one transaction.
		/// </summary>
		private void RemoveGroupModuleAccessRights(Group group)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();

			try
			{
				foreach(string item in group.RemovedModuleAccessRights)
				{
					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaRemoveGroupModuleAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Add("@intGroupID",group.ID);
					sqlcmd.Parameters.Add("@strModule",item);
					sqlcmd.ExecuteNonQuery();
					CacheHandler.RemoveCachedObject(CacheType.GroupAdministrativeAccessModulePerGroup,item);
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessModulePerGroup,item);
					CacheHandler.RemoveCachedObject(CacheType.GroupModuleAccessRightsPerGroup,item);
					CacheHandler.RemoveCachedObject(CacheType.GroupModuleAccessRights,item);
					CacheHandler.RemoveCachedObject(CacheType.UserModuleAccessRights,item);
				}
				trans.Commit();
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}
		
		/// <summary>
		/// Same write sequence as UpdateGroup, but it leaves the cache alone and returns the group
		/// it was given. The rows are written for group.ID as it stands, so the group must already
		/// carry its ID.
		/// </summary>
		public virtual Group AddGroup(Group group)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand sqlcmd = new SqlCommand(null, conn);
			sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
			sqlcmd.Transaction = trans;
			sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaSetGroupAdministrativeAccessRights";

			sqlcmd.Parameters.Add("@intGroupID",group.ID);
			sqlcmd.Parameters.Add("@intAccessRightSectionID",-1);
			sqlcmd.Parameters.Add("@intAccessLevel",-1);
			
			try
			{
				for (int i=0;i<this.AdminSections.Length;i++)
				{
					bool hasChanges = false;
					int accessLevel = this.CalculateAdministrativeAccessLevel(group.AdministrativeAccessRights,this.AdminSections[i],out hasChanges);
					sqlcmd.Parameters["@intAccessRightSectionID"].Value = this.AdminSections[i];
					sqlcmd.Parameters["@intAccessLevel"].Value = accessLevel;
					if(hasChanges)sqlcmd.ExecuteNonQuery();
				}

				this.SetGroupSiteAccessRights(group);
				this.RemoveGroupSiteAccessRights(group);
				this.SetGroupModuleAccessRights(group);
				this.RemoveGroupModuleAccessRights(group);
				trans.Commit();
				return group;
			}
			catch (Exception error)
			{
				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Non-permanent removal: it only looks the user up and changes nothing here.
		/// </summary>
		public virtual void RemoveUser(int userId)
		{
			RemoveUser(userId,false);
		}

		/// <summary>
		/// Acts only when permanent is true and GetUser finds the user. It deletes the site and
		/// module rows listed in the user's Removed* collections.
		/// </summary>
		public virtual void RemoveUser(int userId,bool permanent)
		{
			User user = this.GetUser(userId);
			if(permanent && user!=null)
			{
				RemoveUserSiteAccessRights(user);
				RemoveUserSiteAccessRights(user);
				RemoveUserModuleAccessRights(user);
				RemoveUserModuleAccessRights(user);
			}
		}

		/// <summary>
		/// User counterpart of UpdateGroup. It writes changed administrative sections through
		/// spGarlaZaSetUserAdministrativeAccessRights, then site and module rights, then drops the
		/// cached administrative sections for the user.
		/// </summary>
		public virtual void UpdateUser(User user)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			AdministrativeAccessRights accessRights = user.AdministrativeAccessRights;

			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand sqlcmd = new SqlCommand();
			sqlcmd.Connection = conn;
			sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
			sqlcmd.Transaction = trans;
			sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaSetUserAdministrativeAccessRights";

			sqlcmd.Parameters.Add("@intUserID",user.ID);
			sqlcmd.Parameters.Add("@intAccessRightSectionID",-1);
			sqlcmd.Parameters.Add("@intAccessLevel",-1);
			
			try
			{
				for (int i=0;i<this.AdminSections.Length;i++)
				{
					bool hasChanges = false;

					sqlcmd.Parameters["@intAccessRightSectionID"].Value = this.AdminSections[i];
					sqlcmd.Parameters["@intAccessLevel"].Value = this.CalculateAdministrativeAccessLevel(accessRights,this.AdminSections[i],out hasChanges);
					if(hasChanges)sqlcmd.ExecuteNonQuery();
				}

				SetUserSiteAccessRights(user);
				RemoveUserSiteAccessRights(user);
				SetUserModuleAccessRights(user);
				RemoveUserModuleAccessRights(user);
				trans.Commit();
				// This is the cache type GetUserAdministrativeAccessRights reads for this user ID,
				// so the next read reloads from the database.
				CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessRightsPerGroup,user.ID);
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				
				conn.Close();
			}
		}

		/// <summary>
		/// Writes each entry of user.SiteAccessRights as a packed level in one transaction. Only
		/// user-level and AdministrativeAccessSitePerGroup cache entries are dropped, since user
		/// rows do not feed any group total.
		/// </summary>
		private void SetUserSiteAccessRights(User user)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();

			try
			{
				foreach(int keyValue in user.SiteAccessRights.Keys)
				{
					SiteAccessRights accessRights = (SiteAccessRights)user.SiteAccessRights[keyValue];
					int accessLevel = this.CalculateSiteAccessLevel(accessRights);

					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaSetUserSiteAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Add("@intUserID",user.ID);
					sqlcmd.Parameters.Add("@intSiteID",keyValue);
					sqlcmd.Parameters.Add("@intAccessLevel",accessLevel);
					sqlcmd.ExecuteNonQuery();
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessSitePerGroup,keyValue+"");
					CacheHandler.RemoveCachedObject(CacheType.UserSiteAccessRightsPerGroup,keyValue+"");
					CacheHandler.RemoveCachedObject(CacheType.UserSiteAccessRights,keyValue+"");
				}
				trans.Commit();
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Module counterpart of SetUserSiteAccessRights, keyed by module name.
		/// </summary>
		private void SetUserModuleAccessRights(User user)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();

			try
			{
				foreach(string keyValue in user.ModuleAccessRights.Keys)
				{
					ModuleAccessRights accessRights = (ModuleAccessRights)user.ModuleAccessRights[keyValue];
					int accessLevel = this.CalculateModuleAccessLevel(accessRights);

					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaSetUserModuleAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Add("@intUserID",user.ID);
					sqlcmd.Parameters.Add("@strModule",keyValue);
					sqlcmd.Parameters.Add("@intAccessLevel",accessLevel);
					sqlcmd.ExecuteNonQuery();
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessModulePerGroup,keyValue);
					CacheHandler.RemoveCachedObject(CacheType.UserModuleAccessRightsPerGroup,keyValue);
					CacheHandler.RemoveCachedObject(CacheType.UserModuleAccessRights,keyValue);
				}
				trans.Commit();
			}
			catch (Exception error)
			{

				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}
		}
		
		/// <summary>
		/// Deletes the stored rows for each site ID in user.RemovedSiteAccessRights in one
		/// transaction and drops the user-level cache entries for those sites.
		/// </summary>
		private void RemoveUserSiteAccessRights(User user)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();
			try
			{
				foreach(int item in user.RemovedSiteAccessRights)
				{
					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaRemoveUserSiteAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Clear();
					sqlcmd.Parameters.Add("@intUserID",user.ID);
					sqlcmd.Parameters.Add("@intSiteID",item);
					sqlcmd.ExecuteNonQuery();
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessSitePerGroup,item+"");
					CacheHandler.RemoveCachedObject(CacheType.UserSiteAccessRightsPerGroup,item+"");
					CacheHandler.RemoveCachedObject(CacheType.UserSiteAccessRights,item+"");
				}
				trans.Commit();
			}
			catch (Exception error)
			{
				trans.Rollback();
				throw error;
			}
			finally{
				conn.Close();
			}
		}

		/// <summary>
		/// Deletes the stored rows for each module name in user.RemovedModuleAccessRights in one
		/// transaction, mirroring RemoveUserSiteAccessRights.
		/// </summary>
		private void RemoveUserModuleAccessRights(User user)
		{
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();
			try
			{
				foreach(string item in user.RemovedModuleAccessRights)
				{
					SqlCommand sqlcmd = new SqlCommand(m_initParams.SqlCommandPrepend + "spGarlaZaRemoveUserModuleAccessRights", conn, trans);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.Parameters.Clear();
					sqlcmd.Parameters.Add("@intUserID",user.ID);
					sqlcmd.Parameters.Add("@strModule",item);
					sqlcmd.ExecuteNonQuery();
					CacheHandler.RemoveCachedObject(CacheType.AdministrativeAccessModulePerGroup,item);
					CacheHandler.RemoveCachedObject(CacheType.UserModuleAccessRightsPerGroup,item);
					CacheHandler.RemoveCachedObject(CacheType.UserModuleAccessRights,item);
				}
				trans.Commit();
			}
			catch (Exception error)
			{
				trans.Rollback();
				throw error;
			}
			finally{
				conn.Close();
			}
		}

		/// <summary>
		/// Helper for subclasses that have already stored the user. It assigns the ID first because
		/// every stored procedure call below uses user.ID.
		/// </summary>
		protected User AddUser(User user,int userId,int userCount)
		{
			user.SetID(userId);
		    // Runs before any connection is opened, with the current count plus one. For example,
		    // 9 existing users are checked as 10.
		    LicenseProvider.Validate(0, this.UserCount + 1);
			SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand sqlcmd = new SqlCommand(null, conn);
			sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
			sqlcmd.Transaction = trans;
			sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaSetUserAdministrativeAccessRights";

			sqlcmd.Parameters.Add("@intUserID",user.ID);
			sqlcmd.Parameters.Add("@intAccessRightSectionID",-1);
			sqlcmd.Parameters.Add("@intAccessLevel",-1);
			
			try
			{
				for (int i=0;i<this.AdminSections.Length;i++)
				{
					bool hasChanges = false;
					sqlcmd.Parameters["@intAccessRightSectionID"].Value = this.AdminSections[i];
					int accessLevel = this.CalculateAdministrativeAccessLevel(user.AdministrativeAccessRights,this.AdminSections[i],out hasChanges);
					sqlcmd.Parameters["@intAccessLevel"].Value = accessLevel;
					if(hasChanges)sqlcmd.ExecuteNonQuery();
				}

				this.SetUserSiteAccessRights(user);
				this.RemoveUserSiteAccessRights(user);
				this.SetUserModuleAccessRights(user);
				this.RemoveUserModuleAccessRights(user);
				trans.Commit();
				return user;
			}
			catch (Exception error)
			{
				trans.Rollback();
				throw error;
			}
			finally
			{
				conn.Close();
			}

		}

		/// <summary>
		/// Checks both directions around a group. For example, if A lists B as a parent and B lists
		/// A as a parent, walking A's parents reaches A again and the check throws.
		/// </summary>
		protected void CheckForInfiniteIterationsInTree(Group group)
		{
			CheckForInfiniteIterationsInParentTree(group,group.ParentGroups);
			CheckForInfiniteIterationsInChildTree(group,group.Groups);
		}

		/// <summary>
		/// Depth-first walk up ParentGroups. It throws InfiniteIterationsException with direction
		/// Parent as soon as any ancestor has the base group's ID.
		/// </summary>
		private void CheckForInfiniteIterationsInParentTree(Group baseGroup, GroupCollection checkGroups)
		{
			foreach(Group group in checkGroups)
			{
				if(group.ID==baseGroup.ID)
				{
					throw new InfiniteIterationsException("This group is already a member of the parent group '"+group.Name+"'.",group,InfiniteDirection.Parent);
				}
				CheckForInfiniteIterationsInParentTree(baseGroup,group.ParentGroups);
			}
		}

		/// <summary>
		/// Depth-first walk down Groups. It throws InfiniteIterationsException with direction Child
		/// when any descendant has the base group's ID.
		/// </summary>
		private void CheckForInfiniteIterationsInChildTree(Group baseGroup, GroupCollection checkGroups)
		{
			foreach(Group group in checkGroups)
			{
				if(group.ID==baseGroup.ID)
				{
					throw new InfiniteIterationsException("This group is already a member of the child group '"+group.Name+"'.",group,InfiniteDirection.Child);
				}
				CheckForInfiniteIterationsInChildTree(baseGroup,group.Groups);
			}
		}

		/// <summary>
		/// Decodes into a plain AdministrativeAccessRights instance.
		/// </summary>
		protected virtual AdministrativeAccessRights CalculateAdministrativeAccessRights(int sectionId,int accessLevel)
		{
			return this.CalculateAdministrativeAccessRights(sectionId,accessLevel, typeof(AdministrativeAccessRights));
		}

        /// <summary>
        /// Type must have a public parameterless constructor and be assignable to
        /// AdministrativeAccessRights, or the CreateInstance or the cast throws. Only the given
        /// section is filled in, and its HasChanges is reset so freshly loaded rights do not count
        /// as edits.
        /// </summary>
        protected virtual AdministrativeAccessRights CalculateAdministrativeAccessRights(int sectionId, int accessLevel, Type type)
		{
            AdministrativeAccessRights accessRights = (AdministrativeAccessRights)Activator.CreateInstance(type);

			switch(sectionId)
			{
				case ADMIN_SECTION_GARLAZA:
					accessRights.GarlaZa = (1 & accessLevel)>0;
					accessRights.HasChanges = false;
					break;
				case ADMIN_SECTION_SYSTEM_SETTINGS:
					accessRights.SystemSettings.Read		= (1 & accessLevel)>0;
					accessRights.SystemSettings.Change		= (2 & accessLevel)>0;
					accessRights.SystemSettings.HasChanges	= false;
					break;
				case ADMIN_SECTION_SITES:
					accessRights.Sites.Read				= (1 & accessLevel)>0;
					accessRights.Sites.Create			= (2 & accessLevel)>0;
					accessRights.Sites.Change			= (4 & accessLevel)>0;
					accessRights.Sites.Remove			= (8 & accessLevel)>0;
					accessRights.Sites.Administrate		= (16 & accessLevel)>0;
					accessRights.Sites.HasChanges		= false;
					break;
				// Security has no Administrate bit, so its largest meaningful level is 1 + 2 + 4 +
				// 8 = 15.
				case ADMIN_SECTION_SECURITY:
					accessRights.Security.Read			= (1 & accessLevel)>0;
					accessRights.Security.Create		= (2 & accessLevel)>0;
					accessRights.Security.Change		= (4 & accessLevel)>0;
					accessRights.Security.Remove		= (8 & accessLevel)>0;
					accessRights.Security.HasChanges	= false;
					break;
			}
			// An unknown section ID matches no case and returns a blank instance, so stray rows
			// add nothing when merged.
			return accessRights;
		}

		public virtual AdministrativeAccessRights GetGroupAdministrativeAccessRights(int groupId)
		{
			return GetGroupAdministrativeAccessRights(groupId,typeof(AdministrativeAccessRights));
		}

		/// <summary>
		/// The cache holds a Hashtable of raw section ID to level, not decoded objects. The
		/// requested type is therefore applied fresh on every call, even when the data comes from
		/// cache.
		/// </summary>
		public virtual AdministrativeAccessRights GetGroupAdministrativeAccessRights(int groupId, Type type)
		{
			Hashtable sectionAccessRights = (Hashtable)CacheHandler.GetCachedObject(CacheType.GroupAdministrativeAccessRightsPerGroup,groupId);
			if(sectionAccessRights==null)
			{
				sectionAccessRights = new Hashtable();
				SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
				conn.Open();
				SqlDataReader reader = null;
				try
				{
					SqlCommand sqlcmd = new SqlCommand(null, conn);
					sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
					sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaGetGroupAdministrativeAccessRights";

					sqlcmd.Parameters.Add("@intGroupID",groupId);

					reader = sqlcmd.ExecuteReader();
					while(reader.Read())
					{
						// Column 1 is the section ID and column 2 is its packed level.
						int sectionId		= reader.GetInt32(1);
						int accessLevel		= reader.GetInt32(2);

						// Hashtable.Add throws ArgumentException if the procedure returns the same
						// section twice for one group.
						sectionAccessRights.Add(sectionId,accessLevel);
					}
				}
				finally
				{
					if(reader!=null)reader.Close();
					conn.Close();
				}
				// An empty table is cached too, so a group with no rows is not queried again until
				// the entry expires or is removed.
				CacheHandler.SetCachedObject(CacheType.GroupAdministrativeAccessRightsPerGroup,CacheTime.Normal,sectionAccessRights,groupId);
			}

            AdministrativeAccessRights accessRights = (AdministrativeAccessRights)Activator.CreateInstance(type);
			foreach(int sectionId in sectionAccessRights.Keys)
			{
				// Each section decodes into its own object and is merged in. For example, rows
				// (10, 3) and (2, 1) give Sites Read and Create, plus SystemSettings Read.
				accessRights = accessRights.Merge(CalculateAdministrativeAccessRights(sectionId,(int)sectionAccessRights[sectionId]));
			}
			return accessRights;
		}

		public AdministrativeAccessRights GetInheritedGroupAdministrativeAccessRights(Group group)
		{
            return GetInheritedGroupAdministrativeAccessRights(group, typeof(AdministrativeAccessRights));
		}

		/// <summary>
		/// Recursive parent walk, like the site version. It merges each parent's
		/// AdministrativeAccessRights and then that parent's inherited ones, creating the base
		/// object from type each time.
		/// </summary>
		public AdministrativeAccessRights GetInheritedGroupAdministrativeAccessRights(Group group, Type type)
		{
            AdministrativeAccessRights accessRights = (AdministrativeAccessRights)Activator.CreateInstance(type);
			foreach(Group parentGroup in group.ParentGroups)
			{
				accessRights = accessRights.Merge(parentGroup.AdministrativeAccessRights);
				accessRights = accessRights.Merge(GetInheritedGroupAdministrativeAccessRights(parentGroup, type));
			}
			return accessRights;
		}

		public virtual AdministrativeAccessRights GetUserAdministrativeAccessRights(int userId)
		{
			return GetUserAdministrativeAccessRights(userId, typeof(AdministrativeAccessRights));
		}

		/// <summary>
		/// User counterpart of GetGroupAdministrativeAccessRights. The raw section-to-level table
		/// is cached per user ID and decoded into type on every call.
		/// </summary>
		public virtual AdministrativeAccessRights GetUserAdministrativeAccessRights(int userId, Type type)
		{
			// This cache type is keyed here by user ID and is the entry UpdateUser removes after
			// committing.
			Hashtable sectionAccessRights = (Hashtable)CacheHandler.GetCachedObject(CacheType.AdministrativeAccessRightsPerGroup,userId);
			if(sectionAccessRights==null)
			{
				sectionAccessRights = new Hashtable();
				SqlConnection conn = new SqlConnection(m_initParams.SqlConnectionString);
				conn.Open();
				SqlCommand sqlcmd = new SqlCommand(null, conn);
				sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlcmd.CommandText = m_initParams.SqlCommandPrepend + "spGarlaZaGetUserAdministrativeAccessRights";

				sqlcmd.Parameters.Add("@intUserID",userId);

				SqlDataReader reader = sqlcmd.ExecuteReader();
				while(reader.Read())
				{
					int sectionId		= reader.GetInt32(1);
					int accessLevel		= reader.GetInt32(2);

					sectionAccessRights.Add(sectionId,accessLevel);
				}

				reader.Close();
				conn.Close();
				CacheHandler.SetCachedObject(CacheType.AdministrativeAccessRightsPerGroup,CacheTime.Normal,sectionAccessRights,userId);
			}
			
			AdministrativeAccessRights accessRights = (AdministrativeAccessRights)Activator.CreateInstance(type);
			foreach(int sectionId in sectionAccessRights.Keys)
			{
				accessRights = accessRights.Merge(CalculateAdministrativeAccessRights(sectionId,(int)sectionAccessRights[sectionId]));
			}
			return accessRights;
		}

		public virtual AdministrativeAccessRights GetInheritedUserAdministrativeAccessRights(User user)
		{
			return GetInheritedUserAdministrativeAccessRights(user,typeof(AdministrativeAccessRights));
		}

		/// <summary>
		/// Merges each group's TotalAdministrativeAccessRights. The recursion up parent groups
		/// happens inside those totals, not in this method.
		/// </summary>
		public virtual AdministrativeAccessRights GetInheritedUserAdministrativeAccessRights(User user,Type type)
		{
			AdministrativeAccessRights accessRights = (AdministrativeAccessRights)Activator.CreateInstance(type);
			foreach(Group group in user.Groups)
			{
				accessRights = accessRights.Merge(group.TotalAdministrativeAccessRights);
			}
			return accessRights;
		}

		/// <summary>
		/// Packs one section into its bit mask and reports through hasChanges whether that section
		/// was edited. It also clears the section's flag on the passed object, so the call has a
		/// side effect. For example, Sites with Read and Remove gives 1 + 8 = 9.
		/// </summary>
		protected virtual int CalculateAdministrativeAccessLevel(AdministrativeAccessRights accessRights, int sectionId, out bool hasChanges)
		{
			int accessLevel = 0;
			hasChanges = false;
			switch(sectionId)
			{
				// The GarlaZa section uses the top-level HasChanges flag. The other sections each
				// use the flag of their own sub-object.
				case ADMIN_SECTION_GARLAZA:
					if(accessRights.GarlaZa			)accessLevel += 1;
					hasChanges = accessRights.HasChanges;
					accessRights.HasChanges = false;
					break;
				case ADMIN_SECTION_SYSTEM_SETTINGS:
					if(accessRights.SystemSettings.Read		)accessLevel += 1;
					if(accessRights.SystemSettings.Change	)accessLevel += 2;
					hasChanges = accessRights.SystemSettings.HasChanges;
					accessRights.SystemSettings.HasChanges = false;
					break;
				case ADMIN_SECTION_SITES:
					if(accessRights.Sites.Read				)accessLevel += 1;
					if(accessRights.Sites.Create			)accessLevel += 2;
					if(accessRights.Sites.Change			)accessLevel += 4;
					if(accessRights.Sites.Remove			)accessLevel += 8;
					if(accessRights.Sites.Administrate		)accessLevel += 16;
					hasChanges = accessRights.Sites.HasChanges;
					accessRights.Sites.HasChanges = false;
					break;
				case ADMIN_SECTION_SECURITY:
					if(accessRights.Security.Read			)accessLevel += 1;
					if(accessRights.Security.Create			)accessLevel += 2;
					if(accessRights.Security.Change			)accessLevel += 4;
					if(accessRights.Security.Remove			)accessLevel += 8;
					hasChanges = accessRights.Security.HasChanges;
					accessRights.Security.HasChanges = false;
					break;
			}
			return accessLevel;
		}

		/// <summary>
		/// Reverse of GetAdminstrativeAccessRightType for three of its types. Any other object,
		/// including null, gives -1, which matches no section constant.
		/// </summary>
		protected virtual int GetAdministrativeAccessRightSection(object adminAccessRights)
		{
			if(adminAccessRights is SystemSettingsAccessRights)return ADMIN_SECTION_SYSTEM_SETTINGS;
			if(adminAccessRights is SecurityAccessRights)return ADMIN_SECTION_SECURITY;
			if(adminAccessRights is SiteAccessRights)return ADMIN_SECTION_SITES;
			return -1;
		}
		#endregion
	}
}
