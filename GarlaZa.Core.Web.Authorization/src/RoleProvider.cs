/*
 * Maps ASP.NET roles onto groups in the local security store. Lookups go through
 * GetGarlaZaGroupByRoleName, which narrows FindGroups to an exact, case-sensitive name match.
 * Membership changes edit a user's Groups collection and then save the user with UpdateUser. Every
 * known user also holds a built-in Everyone role, which is reported and checked but never stored
 * as a group.
 */
namespace GarlaZa.Core.Web.Authorization
{
	using GarlaZa.Core.Modules.Security;
	using System;
	using System.Web.Hosting;

	using IUser = GarlaZa.Core.Modules.Security.IUser;

	public class RoleProvider : System.Web.Security.RoleProvider
	{
		private string m_applicationName = "";

		public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			// Uses the same defaults as MembershipProvider: the name GarlaZaRoleProvider, a
			// generic description, and the virtual path when applicationName is blank.
			if (name == null || name.Trim().Length == 0)
			{
				name = "GarlaZaRoleProvider";
			}
			if (string.IsNullOrEmpty(config["description"]))
			{
				config.Remove("description");
				config.Add("description", "GarlaZa Role provider");
			}
		
			//Call Base Initialization
			base.Initialize (name, config);

			//Capture Config Settings 
			m_applicationName = config["applicationName"];
			if (m_applicationName == null || m_applicationName.Trim().Length == 0)
			{
				m_applicationName = HostingEnvironment.ApplicationVirtualPath;
			}
		}

		public override string ApplicationName
		{
			get
			{
				return m_applicationName;
			}
			set
			{
				m_applicationName = value;
			}
		}

		public override void AddUsersToRoles(string[] usernames, string[] roleNames)
		{
			// First convert RoleNames into Roles - doing this up front takes slighty longer if errors are encoutered, but saves time if we don't encoutner errors
			System.Collections.Generic.List<IGroup> roles = new System.Collections.Generic.List<IGroup>();
			// Unknown role names are skipped silently, as are unknown users below.
			foreach (string roleName in roleNames)
			{
				IGroup role = GetGarlaZaGroupByRoleName(roleName);
				if (role != null)
				{
					roles.Add(role);
				}
			}

			//Now do the work
			foreach (string userName in usernames)
			{
				IUser user = Settings.DefaultSecurity.GetUserByUserName(userName);
				if (user != null)
				{
					GroupCollection userGroups = user.Groups;
					bool userGroupsChanged = false;
					foreach (IGroup role in roles)
					{
						bool isUserMemberOfRole = false;
						// Membership is compared by group ID, not by name, and the user is saved
						// only when at least one group was added.
						foreach (IGroup userGroup in userGroups)
						{
							if (role.ID == userGroup.ID)
							{
								isUserMemberOfRole = true;
								break;
							}
						}
						if (!isUserMemberOfRole)
						{
							userGroups.Add(role);
							userGroupsChanged = true;
						}
					}
					if (userGroupsChanged)
					{
						Settings.DefaultSecurity.UpdateUser(user);
					}
				}
			}
		}

		public override void CreateRole(string roleName)
		{
			// Names are compared exactly, so a role that differs only in case is created as a
			// separate group.
			IGroup group = GetGarlaZaGroupByRoleName(roleName);
			if (group != null)
			{
				throw new GarlaZaProviderException("A role by that name already exist.");
			}

			group = Settings.DefaultSecurity.NewGroup;
			group.Name = roleName;
			Settings.DefaultSecurity.AddGroup(group);
		}


		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
		{
			IGroup group = GetGarlaZaGroupByRoleName(roleName);
			if (group == null)
			{
				return false;
			}
			// Without throwOnPopulatedRole, the group is removed even if users still belong to it.
			if (throwOnPopulatedRole)
			{
				if (group.Users.Count > 0)
				{
					throw new GarlaZaProviderException("Role is not empty and throwOnPopulatedRole is set.");
				}
			}
			Settings.DefaultSecurity.RemoveGroup(group);
			return true;
		}

		public override string[] FindUsersInRole(string roleName, string usernameToMatch)
		{
			IGroup group = GetGarlaZaGroupByRoleName(roleName);
			if (group == null)
			{
				throw new GarlaZaProviderException("Cannot find a role by that name.");
			}

			throw new System.NotImplementedException("The method or operation is not implemented.");
		}

		public override string[] GetAllRoles()
		{
			GroupCollection groups = Settings.DefaultSecurity.GetGroups();
			string[] roleNames = new string[groups.Count];
			for (int i = 0; i < roleNames.Length; i++)
			{
				roleNames[i] = groups[i].Name;
			}
			return roleNames;
		}

		public override string[] GetRolesForUser(string username)
		{
			IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
			if (user == null)
			{
				return new string[] { };
			}

			GroupCollection groups = user.Groups;
			// One extra slot holds Everyone at the end, so groups [Editors, Admins] give [Editors,
			// Admins, Everyone]. An unknown user gets an empty array without Everyone.
			string[] roleNames = new string[groups.Count+1];
            for(int i=0; i<groups.Count; i++)
            {
				roleNames[i] = groups[i].Name;
			}
			roleNames[roleNames.Length - 1] = "Everyone";
			return roleNames;
		}

		private IGroup GetGarlaZaGroupByRoleName(string roleName)
		{
			// The results of FindGroups are filtered to the first group whose name equals roleName
			// exactly, case included; no match gives null.
			GroupCollection groups = Settings.DefaultSecurity.FindGroups(roleName);
			foreach (IGroup group in groups)
			{
				if (group.Name == roleName)
					return group;
			}
			return null;
		}

		public override string[] GetUsersInRole(string roleName)
		{
			IGroup group = GetGarlaZaGroupByRoleName(roleName);
			UserCollection users = Settings.DefaultSecurity.GetGroupUsers(group);
			string[] usernames = new string[users.Count];
			for (int i = 0; i < users.Count; i++)
			{
				usernames[i] = users[i].UserName;
			}
			return usernames;
		}

		public override bool IsUserInRole(string username, string roleName)
		{
			IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
			if (user == null)
			{
				return false;
			}

			// Everyone is matched ignoring case and holds for any known user; other role names
			// must match a group name exactly.
			if (roleName.Equals("Everyone", StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}

			foreach (IGroup group in user.Groups)
			{
				if (group.Name == roleName)
					return true;
			}
			return false;
		}

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
		{
			// First convert Role to GarlaZa Group -- doing this up fronttakes slighlty longer if there's an error, but saves time if there's not an error.
			System.Collections.Hashtable groupHash = new System.Collections.Hashtable();
			foreach (string roleName in roleNames)
			{
				IGroup group = GetGarlaZaGroupByRoleName(roleName);
				if (group != null)
				{
					// Keys are group IDs and the null values are unused. A role that resolves
					// twice makes Hashtable.Add throw ArgumentException.
					groupHash.Add(group.ID, null);
				}
			}
			foreach (string userName in usernames)
			{
				IUser user = Settings.DefaultSecurity.GetUserByUserName(userName);
				if (user != null)
				{
					GroupCollection groups = user.Groups;
					// Walks backward so that RemoveAt does not shift entries not yet visited. The
					// user is saved even when nothing was removed.
					for (int i = groups.Count - 1; i >= 0; i--)
					{
						if (groupHash.ContainsKey(groups[i].ID))
						{
							groups.RemoveAt(i);
						}
					}
					Settings.DefaultSecurity.UpdateUser(user);
				}
			}
		}



		public override bool RoleExists(string roleName)
		{
			return GetGarlaZaGroupByRoleName(roleName) != null;
		}
	}
}
