/*
 * Copies a membership user and its roles into the local security store; the integration module and
 * provider both call it. SynchronizeUser takes the roles from the configured role provider and
 * looks up the local user by name. It then either builds a new local user or updates the existing
 * one, creating any missing group through SynchronizeRole.
 */
namespace GarlaZa.Core.Web.Authorization
{
	using GarlaZa.Core.Modules.Security;
	using System;
	using System.Web.Security;

	public class Integrator
	{
		/// <summary>
		/// Returns the local group with this name, adding a new one first when none exists.
		/// </summary>
		public static IGroup SynchronizeRole(string roleName)
		{
			IGroup group = Settings.DefaultSecurity.GetGroupByName(roleName);
			if (group == null)
			{
				group = Settings.DefaultSecurity.NewGroup;
				group.Name = roleName;
				group = Settings.DefaultSecurity.AddGroup(group);
			}

			return group;
		}

		public static IUser SynchronizeUser(System.Web.Security.MembershipUser membershipUser, string password, bool enableCreateNew)
		{
			if (membershipUser == null)
			{
				throw new ArgumentNullException("membershipUser");
			}

			string[] roles = Roles.GetRolesForUser(membershipUser.UserName);
			IUser user = Settings.DefaultSecurity.GetUserByUserName(membershipUser.UserName);

			if (user == null)
			{
				if (!enableCreateNew)
				{
					return null;
				}

				user = Settings.DefaultSecurity.NewUser;
				user.UserName = membershipUser.UserName;
				user.Alias = membershipUser.UserName;
				user.EMail = membershipUser.Email;
				user.BirthDate = new DateTime(1900, 1, 1);
				if (password != null)
				{
					user.PassWord = password;
				}
				else if (Membership.EnablePasswordRetrieval)
				{
					user.PassWord = membershipUser.GetPassword();
				}
				else
				{
					// Neither a given nor a retrievable password is known, so a random
					// 32-character hex value is stored instead.
					user.PassWord = Guid.NewGuid().ToString("N");
				}
				foreach (string roleName in roles)
				{
					user.Groups.Add(SynchronizeRole(roleName));
				}
				return Settings.DefaultSecurity.AddUser(user);
			}
			else
			{
				user.EMail = membershipUser.Email;
				// An existing user's password is replaced only when one is known; otherwise the
				// stored one stays.
				if (password != null)
				{
					user.PassWord = password;
				}
				else if (Membership.EnablePasswordRetrieval)
				{
					user.PassWord = membershipUser.GetPassword();
				}

				// Reconciles groups by exact name. For example, roles [A, B] against groups [A, C]
				// remove C, leave names [B] and add B. Removals are collected first so user.Groups
				// is not changed while it is enumerated.
				System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>(roles);
				System.Collections.Generic.List<IGroup> groupsToRemove = new System.Collections.Generic.List<IGroup>();

				foreach (IGroup group in user.Groups)
				{
					if (!names.Contains(group.Name))
					{
						groupsToRemove.Add(group);
					}
					else
					{
						names.Remove(group.Name);
					}
				}

				foreach (IGroup group in groupsToRemove)
				{
					user.Groups.Remove(group);
				}

				foreach (string roleName in names)
				{
					user.Groups.Add(SynchronizeRole(roleName));
				}
				Settings.DefaultSecurity.UpdateUser(user);

				return user;
			}
		}
	}
}
