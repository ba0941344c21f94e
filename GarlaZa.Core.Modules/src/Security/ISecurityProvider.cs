/*
 * Declares the security contract: users and groups with passwords, group links in both directions,
 * and rights at administrative, site and module level. It also declares ISecurityHandler, which
 * looks up, adds, updates and removes users and groups, and declares events for those changes.
 * Every rights interface has a Merge that takes and returns its own type, plus a settable
 * HasChanges flag. Users and groups hold rights per module name and per ISite, each with a plain
 * getter and a Total getter. Event handlers receive the ISecurityHandler as sender and an args
 * interface naming the affected user or group.
 */
using System;
using GarlaZa.Core.Cache;


namespace GarlaZa.Core.Modules.Security
{
    /// <summary>
    /// Administrative rights come as three typed parts and a bool, and can also be reached by an
    /// int section id through the object-typed indexer. That id is the same kind of int that
    /// ISecurityHandler.AdminSections lists and GetAdminstrativeAccessRightType takes.
    /// </summary>
    public interface IAdministrativeAccessRights
    {
        ISecurityAccessRights Security {
			get;
			set;
		}
		ISiteAccessRights Sites {
			get; 
			set; 
		}
		ISystemSettingsAccessRights SystemSettings {
			get; 
			set; 
		}
		bool GarlaZa {
            get; 
			set;
		}
		/// <summary>
		/// Merge returns the same interface type, so rights from several sources can be chained,
		/// e.g. a.Merge(b).Merge(c).
		/// </summary>
		IAdministrativeAccessRights Merge(IAdministrativeAccessRights accessRights);
		bool HasChanges {
			get;
			set;
		}
		object this[int sectionId] {
			get;
			set;
		}
	}

	public interface ICreateUserEventArgs
	{
		IUser User { get; }
	}

	public interface IUpdateUserEventArgs
	{
		IUser User { get; }
	}

    public interface IRemoveUserEventArgs
	{
		IUser User { get; }
		/// <summary>
		/// Carries a permanent-removal flag, the same bool that ISecurityHandler.RemoveUser(IUser,
		/// bool) takes.
		/// </summary>
		bool PermanentRemove { get; }
	}

	public interface IRestoreUserEventArgs
	{
		IUser User { get; }
	}

	public interface ICreateGroupEventArgs
	{
		IGroup Group { get; }
	}

	public interface IRemoveGroupEventArgs
	{
		IGroup Group { get; }
	}

	public interface IUpdateGroupEventArgs
	{
		IGroup Group { get; }
	}

	public interface IChangeUserPasswordEventArgs
	{
		IUser User { get; }
		string OldPassword { get; }
		string NewPassword { get; }
	}

	public interface IUser : ICacheable
	{
		/// <summary>
		/// These bytes have the type that PasswordProvider.EncryptPassword returns and
		/// ValidatePassword takes, which ties them to the user's PasswordProvider property.
		/// </summary>
		byte[] PasswordEncrypted {
			get;
			set;
		}
		
		PasswordProvider PasswordProvider {
			get;
			set;
		}
		
		string UserName {
			get;
			set;
		}

		/// <summary>
		/// Plain string kept next to PasswordEncrypted; this interface does not link the two
		/// values.
		/// </summary>
		string PassWord {
			get;
			set;
		}

		string GivenName {
			get;
			set;
		}

		string SurName {
			get;
			set;
		}

		string Alias {
			get;
			set;
		}

		DateTime BirthDate {
			get;
			set;
		}

		string EMail {
			get;
			set;
		}

		System.Globalization.CultureInfo Culture
		{
			get;
			set;
		}

		int ID {
			get;
		}

		/// <summary>
		/// Only the reference is read-only. GroupCollection still allows Add, Remove, Clear and
		/// index assignment. Add, Remove and Clear raise its Change event; index assignment does
		/// not.
		/// </summary>
		GroupCollection Groups {
			get;
		}

		IAdministrativeAccessRights AdministrativeAccessRights {
			get;
			set;
		}

		/// <summary>
		/// Only readable here; AdministrativeAccessRights is the one that can be assigned through
		/// this interface.
		/// </summary>
		IAdministrativeAccessRights TotalAdministrativeAccessRights {
			get;
		}

		bool Removed {
			get;
			set;
		}

		/// <summary>
		/// CreateDate is read-only, while Removed and RemoveDate are both settable.
		/// </summary>
		DateTime CreateDate {
			get;
		}

		DateTime RemoveDate {
			get;
			set;
		}

		/// <summary>
		/// Module rights are keyed by a module name string and site rights by an ISite; each key
		/// has a get, a set and a remove.
		/// </summary>
		IModuleAccessRights GetModuleAccessRights(string module);

		void SetModuleAccessRights(IModuleAccessRights accessRights, string module);

		void RemoveModuleAccessRights(string module);

		ISiteAccessRights GetSiteAccessRights(ISite site);

		void SetSiteAccessRights(ISiteAccessRights accessRights, ISite site);

		void RemoveSiteAccessRights(ISite site);

		IModuleAccessRights GetTotalModuleAccessRights(string module);

		ISiteAccessRights GetTotalSiteAccessRights(ISite site);

		/// <summary>
		/// Takes both the old and the new password and reports the outcome as a bool;
		/// IChangeUserPasswordEventArgs carries the same old and new pair.
		/// </summary>
		bool ChangePassword(string oldPassword, string newPassword);

	}

	public interface ISecurityAccessRights
	{
		ISecurityAccessRights Merge(ISecurityAccessRights accessRights);
		bool Change {
			get;
			set;
		}

		bool Create {
			get;
			set;
		}

		bool Read {
			get;
			set;
		}

		bool Remove {
			get;
			set;
		}

		bool HasChanges {
			get;
			set;
		}
	}

	public interface ISiteAccessRights
	{
		ISiteAccessRights Merge(ISiteAccessRights accessRights);
		bool Create {
			get;
			set;
		}

		bool Read {
			get;
			set;
		}

		bool Change {
			get;
			set;
		}

		bool Remove {
			get;
			set;
		}

		bool Administrate {
			get;
			set;
		}

		bool HasChanges {
			get;
			set;
		}
	}

	public interface IModuleAccessRights
	{
		IModuleAccessRights Merge(IModuleAccessRights accessRights);
		bool Read {
			get;
			set;
		}

		bool Administrate {
			get;
			set;
		}

		bool HasChanges {
			get;
			set;
		}
	}

	public interface ISystemSettingsAccessRights
	{
		ISystemSettingsAccessRights Merge(ISystemSettingsAccessRights accessRights);
		bool Read {
			get;
			set;
		}

		bool Change {
			get;
			set;
		}

		bool HasChanges {
			get;
			set;
		}
	}

	public interface IGroup : ICacheable
	{
		int ID {
			get;
		}

		string Name {
			get;
			set;
		}

		/// <summary>
		/// Users, Groups and ParentGroups are all read-only references; ParentGroups and Groups
		/// give the group hierarchy in both directions, matching ISecurityHandler.GetParentGroups
		/// and GetChildGroups.
		/// </summary>
		UserCollection Users {
			get;
		}

		GroupCollection Groups {
			get;
		}

		GroupCollection ParentGroups {
			get;
		}

		/// <summary>
		/// As on IUser, only this part is assignable; TotalAdministrativeAccessRights below can
		/// only be read.
		/// </summary>
		IAdministrativeAccessRights AdministrativeAccessRights {
			get;
			set;
		}

        IAdministrativeAccessRights TotalAdministrativeAccessRights
        {
            get;
        }

		IModuleAccessRights GetModuleAccessRights(string module);

		void SetModuleAccessRights(IModuleAccessRights accessRights, string module);

		void RemoveModuleAccessRights(string module);

		ISiteAccessRights GetSiteAccessRights(ISite site);

		void SetSiteAccessRights(ISiteAccessRights accessRights, ISite site);

		void RemoveSiteAccessRights(ISite site);

		IModuleAccessRights GetTotalModuleAccessRights(string module);

		ISiteAccessRights GetTotalSiteAccessRights(ISite site);

	}

    /// <summary>
    /// Cleartext is the zero value, so an unset format reads as Cleartext.
    /// </summary>
    public enum PasswordProviderFormat { Cleartext = 0, Hashed, Encrypted }

    /// <summary>
    /// Each handler gets the ISecurityHandler as a typed sender, not object, plus an args interface
    /// that holds the affected user or group.
    /// </summary>
    public delegate void UserCreateEventHandler(ISecurityHandler sender, ICreateUserEventArgs args);
    public delegate void UpdateUserEventHandler(ISecurityHandler sender, IUpdateUserEventArgs args);
    public delegate void RemoveUserEventHandler(ISecurityHandler sender, IRemoveUserEventArgs args);
    public delegate void RestoreUserEventHandler(ISecurityHandler sender, IRestoreUserEventArgs args);
    public delegate void GroupCreateEventHandler(ISecurityHandler sender, ICreateGroupEventArgs args);
    public delegate void GroupRemoveEventHandler(ISecurityHandler sender, IRemoveGroupEventArgs args);
    public delegate void GroupUpdateEventHandler(ISecurityHandler sender, IUpdateGroupEventArgs args);
    public delegate void ChangeUserPasswordEventHandler(ISecurityHandler sender, IChangeUserPasswordEventArgs args);


    /// <summary>
    /// For each declared event there is a public OnX method with the same args interface. Lookups
    /// accept an id, a name, an e-mail, an alias or a search string.
    /// </summary>
    public interface ISecurityHandler
    {

		#region Events

		event UserCreateEventHandler CreatedUser;
		event UpdateUserEventHandler UpdatedUser;
		event RemoveUserEventHandler RemovedUser;
        event RestoreUserEventHandler RestoredUser;
		event GroupCreateEventHandler CreatedGroup;
		event GroupRemoveEventHandler RemovedGroup;
        event ChangeUserPasswordEventHandler ChangedUserPassword;

		#endregion

		#region AddX-Methoden

		/// <summary>
		/// These return an IUser or IGroup rather than void.
		/// </summary>
		IUser AddUser(IUser user);
		IGroup AddGroup(IGroup group);

		#endregion

		#region OnX-Methoden

		void OnCreateUser(ICreateUserEventArgs args);

		void OnUpdateUser(IUpdateUserEventArgs args);

		void OnRemoveUser(IRemoveUserEventArgs args);

		void OnRestoreUser(IRestoreUserEventArgs args);

		void OnCreateGroup(ICreateGroupEventArgs args);

		void OnRemoveGroup(IRemoveGroupEventArgs args);

        void OnChangeUserPassword(IChangeUserPasswordEventArgs args);

		#endregion

		#region GetX-Methoden

		IUser GetUser(int id);

		IUser GetUser(int id, bool loadAll);

		IUser GetUserByUserName(string userName);

		UserCollection GetUsers();

		UserCollection GetUsersByEMail(string email);

        UserCollection GetUsersByAlias(string alias);

		/// <summary>
		/// Reports success as a bool and passes the user back through the out parameter in the same
		/// call.
		/// </summary>
		bool AuthenticateUser(string userName, string passWord, out IUser user);

		IGroup GetGroup(int id);

		IGroup GetGroupByName(string name);

		GroupCollection GetGroups();

		#endregion

		#region Methoden

		void UpdateUser(IUser user);

		void RemoveUser(IUser user);

		/// <summary>
		/// The permanent flag has its counterpart in IRemoveUserEventArgs.PermanentRemove.
		/// </summary>
		void RemoveUser(IUser user, bool permanent);

		GroupCollection GetChildGroups(IGroup parentGroup);
		
		GroupCollection GetParentGroups(IGroup childGroup);

		void UpdateGroup(IGroup group);

		void RemoveGroup(IGroup group);

		IGroup NewGroup {
            get;
        }

		IUser NewUser {
            get;
        }

		IUser CurrentUser { get; }

		string DisplayName { get; }

		string UniqueName { get; }

        /// <summary>
        /// Type objects for users and groups, next to the NewUser and NewGroup instances above.
        /// </summary>
        Type ProvidedUserType { get; }

        Type ProvidedGroupType { get; }

        int[] AdminSections { get; }

        /// <summary>
        /// Maps a section id from AdminSections to a Type. The Type overloads of the administrative
        /// rights lookups below take such a Type.
        /// </summary>
        Type GetAdminstrativeAccessRightType(int sectionId);

        #region Benutzer

        UserCollection GetSiteUsers(ISite site);

        GroupCollection GetUserGroups(IUser user);

		UserCollection FindUsers(string searchFor);

		UserCollection GetModuleUsers(string module);

		IModuleAccessRights GetUserModuleAccessRights(IUser user, string module);

		/// <summary>
		/// Each rights lookup for users and for groups comes in a plain form and a Total form,
		/// keyed by module name or by ISite.
		/// </summary>
		IModuleAccessRights GetTotalUserModuleAccessRights(IUser user, string module);

		ISiteAccessRights GetUserSiteAccessRights(IUser user, ISite site);

		ISiteAccessRights GetTotalUserSiteAccessRights(IUser user, ISite site);
		
		UserCollection GetAdministrativeAccessRightUsers(int sectionId);

		IAdministrativeAccessRights GetUserAdministrativeAccessRights(IUser user);
		
		IAdministrativeAccessRights GetUserAdministrativeAccessRights(IUser user, Type type);

		/// <summary>
		/// Like the plain lookup, this has an overload with an extra Type taken from
		/// GetAdminstrativeAccessRightType.
		/// </summary>
		IAdministrativeAccessRights GetInheritedUserAdministrativeAccessRights(IUser user);

		IAdministrativeAccessRights GetInheritedUserAdministrativeAccessRights(IUser user, Type type);

		#endregion

		#region Gruppen

		GroupCollection GetSiteGroups(ISite site);

        UserCollection GetGroupUsers(IGroup group);

        GroupCollection FindGroups(string searchFor);

		GroupCollection GetModuleGroups(string module);

		IModuleAccessRights GetGroupModuleAccessRights(IGroup group, string module);

		IModuleAccessRights GetTotalGroupModuleAccessRights(IGroup group, string module);

		ISiteAccessRights GetGroupSiteAccessRights(IGroup group, ISite site);

		ISiteAccessRights GetTotalGroupSiteAccessRights(IGroup group, ISite site);

		GroupCollection GetAdministrativeAccessRightGroups(int sectionId);
		
		IAdministrativeAccessRights GetGroupAdministrativeAccessRights(IGroup group);
		
		IAdministrativeAccessRights GetGroupAdministrativeAccessRights(IGroup group, Type type);

		IAdministrativeAccessRights GetInheritedGroupAdministrativeAccessRights(IGroup group);

		IAdministrativeAccessRights GetInheritedGroupAdministrativeAccessRights(IGroup group, Type type);

		#endregion

		#region Adminrechte

		/// <summary>
		/// The section int is the same id used by AdminSections and the rights indexer.
		/// </summary>
		void RemoveUserAdministrativeAccessRights(int section, IUser user);

		void RemoveGroupAdministrativeAccessRights(int section, IGroup group);

		#endregion

        int UserCount { get; }
        #endregion
	}
}
