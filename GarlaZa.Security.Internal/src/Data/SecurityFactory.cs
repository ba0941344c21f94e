/*
 * Data access for users and groups: lookups, searches and changes, each made through a named
 * stored procedure on DatabaseHandler. Reads build User and Group objects from reader rows with
 * the ConstructUser/ConstructGroup helpers of GarlaZa.Security.Data.SecurityFactory, using the
 * concrete types the SecurityHandler provides. Writes share one pattern: note whether a
 * transaction was already running, send every statement with the leading true flag, then tell the
 * handler to update its own state and raise its event. They commit or roll back only when no outer
 * transaction existed, so a caller that already holds one decides the outcome.
 */
using System;
using System.Data;
using System.Data.Common;
using GarlaZa.Core.Data;
using GarlaZa.Security.Internal;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security.Internal.Data {
	public static class SecurityFactory {
		#region Public Methods

		#region Public Methods - Administration

		/// <summary>
		/// The user comes from the handler's lookup by user name. On an unknown name it stays null;
		/// on a wrong password it is set back to null. So the out value is non-null only when the
		/// method returns true.
		/// </summary>
		internal static bool AuthenticateUser(String userName, String passWord, out IUser user, SecurityHandler securityHandler) {
			user = securityHandler.GetUserByUserName(userName);

			if (user != null)
				if (user.PasswordProvider.ValidatePassword(user.PasswordEncrypted, passWord))
					return true;
				else
					user = null;

			return false;
		}

		/// <summary>
		/// Returns the number of users as an Int32, built from the procedure's single scalar
		/// result.
		/// </summary>
		internal static Int32 GetUserCount() {
			// Read outside a running transaction: inside AddUser's, the count (then cached) would
			// hold the row not yet committed, which the licence check adds once more.
			return Convert.ToInt32(
				DatabaseHandler.GetScalar(
					false,
					"spGarlaZaGetUserCount"
				)
			);
		}

		/// <summary>
		/// The procedure yields only an id. An id of 0 or less means no match. A positive id is
		/// turned into a user through the handler's GetUser, not from a reader row.
		/// </summary>
		internal static User GetUserByUserName(String userName, SecurityHandler securityHandler) {
			Int32 userId;

			userId = Convert.ToInt32(
				DatabaseHandler.GetScalar(
					"spGarlaZaGetUserByUserName",
					userName
				)
			);

			if (userId > 0)
				return (User)securityHandler.GetUser(userId);

			return null;
		}

		/// <summary>
		/// E-mail is not treated as unique: every matching row becomes a User. No match gives an
		/// empty collection, not null.
		/// </summary>
		internal static UserCollection GetUsersByEMail(String email, global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetUserByEMail",
					email
				)) {
				while (dbDataReader.Read()) {
					// Each row is built as the handler's ProvidedUserType, so a subclass
					// configured there is what the collection holds.
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Like GetUsersByEMail: every row whose alias matches is returned, and none gives an empty
		/// collection.
		/// </summary>
		internal static UserCollection GetUsersByAlias(String alias, global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetUsersByAlias",
					alias
				)) {
				while (dbDataReader.Read()) {
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Only the first row is read. A missing id returns null.
		/// </summary>
		internal static Group GetGroup(Int32 groupId, global::GarlaZa.Security.SecurityHandler securityHandler) {
			Group groupReturn = null;

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetGroup",
					groupId
				)) {
				if (dbDataReader.Read())
					groupReturn = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
			}

			return groupReturn;
		}

		/// <summary>
		/// Same shape as GetGroup, keyed by name. Rows after the first are ignored.
		/// </summary>
		internal static Group GetGroupByName(String name, global::GarlaZa.Security.SecurityHandler securityHandler) {
			Group group = null;

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetGroupByName",
					name
				)) {
				if (dbDataReader.Read())
					group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
			}

			return group;
		}

		/// <summary>
		/// With loadAll false no user row is read. After an existence check, the handler's user
		/// type is created through its non-public constructor that takes only the id. That type
		/// must have such a constructor, or Activator throws. With loadAll true the full row is
		/// read, and null comes back when there is none.
		/// </summary>
		internal static User GetUser(Int32 userId, Boolean loadAll, global::GarlaZa.Security.SecurityHandler securityHandler) {
			User user;

			if (!loadAll) {
				if (!UserExist(userId))
					return null;

				return (User)Activator.CreateInstance(
					securityHandler.ProvidedUserType,
					System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
					null,
					new Object[] { userId },
					null
				);
			}

			user = null;

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetUser",
					userId
				)) {
				if (dbDataReader.Read())
					user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
			}

			return user;
		}

		/// <summary>
		/// Returning inside the using block still disposes the reader before the collection reaches
		/// the caller.
		/// </summary>
		internal static GroupCollection GetGroups(global::GarlaZa.Security.SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetGroups"
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}

				return groupCollection;
			}
		}

		internal static UserCollection GetUsers(global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetUsers"
				)) {
				while (dbDataReader.Read()) {
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Membership is looked up by group.ID alone, so the group only needs a valid ID here.
		/// </summary>
		internal static UserCollection GetGroupUsers(Group group, global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetGroupUsers",
					group.ID
				)) {
				while (dbDataReader.Read()) {
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		internal static GroupCollection GetUserGroups(User user, global::GarlaZa.Security.SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetUserGroups",
					user.ID
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Returns the groups that hold childGroup as a child, the reverse of GetChildGroups.
		/// </summary>
		internal static GroupCollection GetParentGroups(Group childGroup, global::GarlaZa.Security.SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetParentGroups",
					childGroup.ID
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		internal static GroupCollection GetChildGroups(Group parentGroup, SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetChildGroups",
					parentGroup.ID
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// The module is passed as a plain string key to the procedure.
		/// </summary>
		internal static GroupCollection GetModuleGroups(String module, global::GarlaZa.Security.SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetModuleGroups",
					module
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		internal static UserCollection GetModuleUsers(String module, global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetModuleUsers",
					module
				)) {
				while (dbDataReader.Read()) {
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Only site.ID is used from the site.
		/// </summary>
		internal static GroupCollection GetSiteGroups(global::GarlaZa.Core.Modules.ISite site, global::GarlaZa.Security.SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetSiteGroups",
					site.ID
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		internal static UserCollection GetSiteUsers(global::GarlaZa.Core.Modules.ISite site, global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetSiteUsers",
					site.ID
				)) {
				while (dbDataReader.Read()) {
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// A % is appended, so "adm" is sent as "adm%", a prefix pattern. A null or empty searchFor
		/// sends just "%".
		/// </summary>
		internal static GroupCollection FindGroups(String searchFor, global::GarlaZa.Security.SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaFindGroup",
					searchFor + "%"
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Builds the search term the same way as FindGroups, appending % to searchFor.
		/// </summary>
		internal static UserCollection FindUsers(String searchFor, global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaFindUser",
					searchFor + "%"
				)) {
				while (dbDataReader.Read()) {
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Returns the groups the procedure relates to the given administrative section id.
		/// </summary>
		internal static GroupCollection GetAdministrativeAccessRightGroups(Int32 sectionId, global::GarlaZa.Security.SecurityHandler securityHandler) {
			GroupCollection groupCollection = new GroupCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetAdministrativeAccessRightGroups",
					sectionId
				)) {
				while (dbDataReader.Read()) {
					Group group = (Group)global::GarlaZa.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dbDataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		internal static UserCollection GetAdministrativeAccessRightUsers(Int32 sectionId, global::GarlaZa.Security.SecurityHandler securityHandler) {
			UserCollection userCollection = new UserCollection();

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetAdministrativeAccessRightUsers",
					sectionId
				)) {
				while (dbDataReader.Read()) {
					User user = (User)global::GarlaZa.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dbDataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		#endregion

		#region Public Methods - Changes

		/// <summary>
		/// The new group row is inserted first because every link below needs its id. Parent links
		/// are stored as (parent, new id), child links as (new id, child), then user memberships
		/// follow. All statements carry the true flag, so a failure anywhere rolls back the group
		/// row and its links together.
		/// </summary>
		internal static Group AddGroup(Group group, SecurityHandler securityHandler) {
			Boolean inTransaction = DatabaseHandler.InTransaction;
			Int32 groupId;

			try {
				groupId = Convert.ToInt32(
					DatabaseHandler.GetScalar(
					true,
					"spGarlaZaAddGroup",
					group.Name
					)
				);

				foreach (Group parentGroup in group.ParentGroups) {
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaAddChildGroup",
						parentGroup.ID,
						groupId
					);
				}

				foreach (Group childGroup in group.Groups) {
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaAddChildGroup",
						groupId,
						childGroup.ID
					);
				}

				foreach (User user in group.Users) {
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaAddGroupUsers",
						groupId,
						user.ID
					);
				}

				// The handler gets the stored id and may return a different instance. That
				// returned group is the one passed to the event and given back to the caller.
				group = securityHandler.BaseAddGroup(group, groupId);

				// The event is raised before the commit. An exception from a handler reaches the
				// catch and rolls the whole insert back.
				securityHandler.OnCreateGroup(new CreateGroupEventArgs(group));

				// When the caller was already inside a transaction, commit and rollback are left
				// to that caller.
				if (!inTransaction)
					DatabaseHandler.Commit();

				return group;
			} catch {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// The culture is stored by name, and the password as its encrypted form together with the
		/// provider's type name. AuthenticateUser later validates through that provider. Group
		/// memberships are written as (group, new user id) pairs.
		/// </summary>
		internal static User AddUser(User user, SecurityHandler securityHandler) {
			Boolean inTransaction = DatabaseHandler.InTransaction;
			Int32 userId;

			try {
				userId = Convert.ToInt32(
					DatabaseHandler.GetScalar(
						true,
						"spGarlaZaAddUser",
						user.GivenName,
						user.SurName,
						user.BirthDate,
						user.EMail,
						user.Culture.Name,
						user.UserName,
						user.PasswordEncrypted,
						user.PasswordProvider.TypeName,
						user.Alias
					)
				);

				foreach (Group group in user.Groups)
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaAddGroupUsers",
						group.ID,
						userId
					);

				user = securityHandler.BaseAddUser(user, userId);

				securityHandler.OnCreateUser(new CreateUserEventArgs(user));

				if (!inTransaction)
					DatabaseHandler.Commit();

				// The result is fetched again through the handler by the new id, after the commit.
				// So the caller receives the handler's instance rather than the object passed in.
				return (User)securityHandler.GetUser(userId);
			} catch {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// The remove event fires before any row is deleted, so handlers still see the group and
		/// its links. The group row goes first, then its parent links, its child links and its user
		/// memberships. Only after that is the handler's own state updated.
		/// </summary>
		internal static void RemoveGroup(Group group, SecurityHandler securityHandler) {
			Boolean inTransaction = DatabaseHandler.InTransaction;

			try {
				if (!inTransaction)
					DatabaseHandler.BeginTransaction();

				securityHandler.OnRemoveGroup(new RemoveGroupEventArgs(group));

				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaRemoveGroup",
					group.ID
				);

				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaRemoveParentGroups",
					group.ID
				);

				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaRemoveChildGroups",
					group.ID
				);

				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaRemoveGroupUsers",
					group.ID
				);

				securityHandler.BaseRemoveGroup(group);

				if (!inTransaction)
					DatabaseHandler.Commit();
			} catch {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Handlers are notified and the handler's state is changed before the database call.
		/// Memberships are deleted only when permanent is true, so a non-permanent removal keeps
		/// the user's groups.
		/// </summary>
		internal static void RemoveUser(User user, Boolean permanent, SecurityHandler securityHandler) {
			Boolean inTransaction = DatabaseHandler.InTransaction;

			try {
				if (!inTransaction)
					DatabaseHandler.BeginTransaction();

				securityHandler.OnRemoveUser(new RemoveUserEventArgs(user, permanent));

				securityHandler.BaseRemoveUser(user, permanent);

				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaRemoveUser",
					user.ID,
					permanent
				);

				if (permanent)
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaRemoveUserGroups",
						user.ID
					);

				if (!inTransaction)
					DatabaseHandler.Commit();
			} catch {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// The three change flags are read before anything is written. Each changed relation is
		/// replaced as a whole: all rows are deleted, then the current list is inserted. For
		/// example, users {A, B} becoming {B, C} deletes both rows and inserts B and C. Relations
		/// whose flag is false are left untouched.
		/// </summary>
		internal static void UpdateGroup(Group group, SecurityHandler securityHandler) {
			Boolean inTransaction = DatabaseHandler.InTransaction;

			try {
				if (!inTransaction)
					DatabaseHandler.BeginTransaction();

				Boolean usersChanged = group.UsersChanged;
				Boolean groupsChanged = group.GroupsChanged;
				Boolean parentGroupsChanged = group.ParentGroupsChanged;

				if (usersChanged) {
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaRemoveGroupUsers",
						group.ID
					);

					foreach (User user in group.Users)
						DatabaseHandler.ExecuteNonQuery(
							true,
							"spGarlaZaAddGroupUsers",
							group.ID,
							user.ID
						);
				}

				// Parent links use the same procedure as child links, with the arguments ordered
				// (parent, this group).
				if (parentGroupsChanged) {
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaRemoveParentGroups",
						group.ID
					);

					foreach (Group parentGroup in group.ParentGroups)
						DatabaseHandler.ExecuteNonQuery(
							true,
							"spGarlaZaAddChildGroup",
							parentGroup.ID,
							group.ID
						);
				}

				if (groupsChanged) {
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaRemoveChildGroups",
						group.ID
					);

					foreach (Group childGroup in group.Groups)
						DatabaseHandler.ExecuteNonQuery(
							true,
							"spGarlaZaAddChildGroup",
							group.ID,
							childGroup.ID
						);
				}

				// The name is written after the relations, still inside the same transaction, and
				// before the handler and event calls.
				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaUpdateGroup",
					group.ID,
					group.Name
				);

				securityHandler.BaseUpdateGroup(group);

				securityHandler.OnUpdateGroup(new UpdateGroupEventArgs(group));

				if (!inTransaction)
					DatabaseHandler.Commit();
			} catch {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// The stored copy is loaded before the update. Its Removed value is what the restore check
		/// below compares against.
		/// </summary>
		internal static void UpdateUser(User user, SecurityHandler securityHandler) {
			Boolean inTransaction = DatabaseHandler.InTransaction;
			User userOld = SecurityFactory.GetUser(user.ID, true, securityHandler);

			try {
				Boolean groupsChanged;
				// The group list is read before the update statement is sent; the rewrite of
				// memberships further down uses this list.
				GroupCollection groups = user.Groups;

				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaUpdateUser",
					user.ID,
					user.GivenName,
					user.SurName,
					user.EMail,
					user.BirthDate,
					user.Culture.Name,
					user.UserName,
					user.PasswordEncrypted,
					user.PasswordProvider.TypeName,
					user.Removed,
					user.Alias
				);

				// As in UpdateGroup, the memberships are deleted and re-inserted only when the
				// user reports its groups as changed.
				groupsChanged = user.GroupsChanged;

				if (groupsChanged) {
					DatabaseHandler.ExecuteNonQuery(
						true,
						"spGarlaZaRemoveUserGroups",
						user.ID
					);

					foreach (Group group in groups)
						DatabaseHandler.ExecuteNonQuery(
							true,
							"spGarlaZaAddGroupUsers",
							group.ID,
							user.ID
						);
				}

				securityHandler.BaseUpdateUser(user);

				securityHandler.OnUpdateUser(new UpdateUserEventArgs(user));

				// A restore event is raised only when the stored user was removed and the new
				// state is not. For example, Removed going true to false fires it, while false to
				// false does not.
				if (userOld.Removed && !user.Removed)
					securityHandler.OnRestoreUser(new RestoreUserEventArgs(user));

				// A password event is raised when the old and new password values differ, after
				// the general update event.
				if (user.PasswordOld != user.PasswordNew)
					securityHandler.OnChangeUserPassword(new ChangeUserPasswordEventArgs(user, user.PasswordOld, user.PasswordNew));

				if (!inTransaction)
					DatabaseHandler.Commit();
			} catch {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Deletes the rights of one group for one section only. Other sections and other groups
		/// keep theirs.
		/// </summary>
		internal static void RemoveGroupAdministrativeAccessRights(Int32 section, Group group) {
			Boolean inTransaction = DatabaseHandler.InTransaction;

			try {
				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaRemoveGroupAdministrativeAccessRightSection",
					section,
					group.ID
				);

				if (!inTransaction)
					DatabaseHandler.Commit();
			} catch {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Same as the group variant, for a single user and section.
		/// </summary>
		internal static void RemoveUserAdministrativeAccessRights(Int32 section, User user) {
			Boolean inTransaction = DatabaseHandler.InTransaction;

			try {
				DatabaseHandler.ExecuteNonQuery(
					true,
					"spGarlaZaRemoveUserAdministrativeAccessRightSection",
					section,
					user.ID
				);

				if (!inTransaction)
					DatabaseHandler.Commit();
			} catch (Exception ex) {
				if (!inTransaction)
					DatabaseHandler.Rollback();

				throw ex;
			}
		}

		/// <summary>
		/// Reads the first column of the first row as a Boolean. No row yields false.
		/// </summary>
		internal static Boolean UserExist(Int32 id) {
			Boolean userExistResult = false;

			using (DbDataReader dbDataReader = DatabaseHandler.GetReader(
					"spGarlaZaGetUserExist",
					id
				)) {
				if (dbDataReader.Read())
					userExistResult = dbDataReader.GetBoolean(0);
			}

			return userExistResult;
		}

		#endregion

		#endregion
	}
}
