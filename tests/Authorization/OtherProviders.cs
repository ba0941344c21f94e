/*
 * Provides a minimal second membership store and role store, held in static in-memory
 * dictionaries, for the wrapping provider to sit over in the integration tests. Only the members
 * those tests reach are implemented. Every other member throws NotSupportedException. Tests write
 * to the dictionaries directly, and the providers read them on each call, so there is no
 * registration step.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;

namespace GarlaZa.Tests.Authorization
{
    /// <summary>Another membership store for IntegrationMembershipProvider to wrap: users in memory.</summary>
    public class OtherMembershipProvider : MembershipProvider
    {
        /// <summary>
        /// Maps user name to clear-text password. It is static, so every provider instance in an
        /// application domain shares it, and keys use the default case-sensitive comparer.
        /// </summary>
        public static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
        /// <summary>
        /// Builds a new exception on each access, so every throw carries its own stack trace.
        /// </summary>
        private static Exception No => new NotSupportedException();

        /// <summary>
        /// Fails for unknown names instead of throwing. Passwords are compared as plain text,
        /// matching the Clear format reported below.
        /// </summary>
        public override bool ValidateUser(string username, string password) => Passwords.TryGetValue(username, out string p) && p == password;
        public override MembershipUser GetUser(string username, bool userIsOnline) => !Passwords.ContainsKey(username) ? null
            : new MembershipUser(Name, username, username, username + "@other.test", "", "", true, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.MinValue);
        /// <summary>
        /// Unknown users or wrong old passwords stop at ValidateUser, so the indexer never sees a
        /// missing key. Otherwise the assignment stores the new password, and its value compared
        /// with null gives true, e.g. pw1 to pw2.
        /// </summary>
        public override bool ChangePassword(string username, string oldPassword, string newPassword) => ValidateUser(username, oldPassword) && (Passwords[username] = newPassword) != null;
        /// <summary>
        /// Returns whether the name was present, so a second delete reports false.
        /// </summary>
        public override bool DeleteUser(string username, bool deleteAllRelatedData) => Passwords.Remove(username);
        public override bool EnablePasswordRetrieval => false;
        public override bool EnablePasswordReset => false;
        public override bool RequiresQuestionAndAnswer => false;
        public override bool RequiresUniqueEmail => false;
        public override int MaxInvalidPasswordAttempts => 5;
        public override int PasswordAttemptWindow => 10;
        public override int MinRequiredNonAlphanumericCharacters => 0;
        public override int MinRequiredPasswordLength => 0;
        public override string PasswordStrengthRegularExpression => "";
        public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Clear;
        public override string ApplicationName { get; set; }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw No;
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) => throw No;
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => throw No;
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw No;
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) => throw No;
        public override int GetNumberOfUsersOnline() => throw No;
        public override string GetPassword(string username, string answer) => throw No;
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => throw No;
        public override string GetUserNameByEmail(string email) => throw No;
        public override string ResetPassword(string username, string answer) => throw No;
        public override bool UnlockUser(string userName) => throw No;
        public override void UpdateUser(MembershipUser user) => throw No;
    }

    /// <summary>The other store's roles, in memory.</summary>
    public class OtherRoleProvider : RoleProvider
    {
        /// <summary>
        /// Maps user name to its role names. The integration tests fill it to decide which users
        /// qualify for mirroring.
        /// </summary>
        public static readonly Dictionary<string, string[]> UserRoles = new Dictionary<string, string[]>();
        private static Exception No => new NotSupportedException();

        /// <summary>
        /// A user with no entry gets an empty array, never null.
        /// </summary>
        public override string[] GetRolesForUser(string username) => UserRoles.TryGetValue(username, out string[] roles) ? roles : new string[0];
        public override string ApplicationName { get; set; }
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) => throw No;
        public override void CreateRole(string roleName) => throw No;
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) => throw No;
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw No;
        public override string[] GetAllRoles() => throw No;
        public override string[] GetUsersInRole(string roleName) => throw No;
        public override bool IsUserInRole(string username, string roleName) => throw No;
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) => throw No;
        public override bool RoleExists(string roleName) => throw No;
    }
}
