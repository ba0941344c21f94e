/*
 * Exercises the Membership and Roles facades against the site's configured providers, each test
 * running inside the shared site domain. Users and roles get random names, so tests sharing that
 * domain and its database never see each other's data. Together the tests pin down creation and
 * lookup, password handling, soft and hard deletion, paging, and role membership, including the
 * implicit Everyone role.
 */
using System;
using System.Linq;
using System.Web.Security;
using GarlaZa.Core;
using GarlaZa.Core.Modules.Security;
using Xunit;

namespace GarlaZa.Tests.Authorization
{
    /// <summary>Membership and Roles as site/web.config configures them, behind the test licence.</summary>
    public class MembershipTests
    {
        /// <summary>
        /// Creates a user with password pw1 and an email derived from the random name. Callers rely
        /// on both values.
        /// </summary>
        private static string NewUser()
        {
            string name = "member" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Membership.CreateUser(name, "pw1", name + "@membership.test");
            return name;
        }

        [Fact]
        public void CreateUserThenGetUserByNameAndKeyAndRefuseDuplicate()
        {
            SiteDomain.Site.Run(() => {
                string name = NewUser();
                // The provider key must round-trip: looking the user up by key gives back the same
                // name.
                object key = Membership.GetUser(name).ProviderUserKey;
                Assert.Equal(name, Membership.GetUser(key).UserName);
                // A second create with the same name must fail with the DuplicateUserName status,
                // whatever password or email it carries.
                MembershipCreateUserException duplicate = Assert.Throws<MembershipCreateUserException>(() => Membership.CreateUser(name, "pw2", "x@membership.test"));
                Assert.Equal(MembershipCreateStatus.DuplicateUserName, duplicate.StatusCode);
            });
        }

        [Fact]
        public void ValidateUserAndChangePassword()
        {
            SiteDomain.Site.Run(() => {
                string name = NewUser();
                Assert.True(Membership.ValidateUser(name, "pw1"));
                // A wrong old password must be refused without changing anything, so pw1 still
                // works in the next step.
                Assert.False(Membership.GetUser(name).ChangePassword("wrong", "pw2"));
                Assert.True(Membership.GetUser(name).ChangePassword("pw1", "pw2"));
                Assert.True(Membership.ValidateUser(name, "pw2"));
                Assert.False(Membership.ValidateUser(name, "pw1"));
            });
        }

        [Fact]
        public void PasswordIsNotRetrievableAndChangesInAHashedStore()
        {
            SiteDomain.Site.Run(() => {
                string name = NewUser();
                // The store keeps hashes, so retrieval is off and GetPassword throws rather than
                // returning anything.
                Assert.Equal(MembershipPasswordFormat.Hashed, Membership.Provider.PasswordFormat);
                Assert.False(Membership.EnablePasswordRetrieval);
                Assert.Throws<NotSupportedException>(() => Membership.GetUser(name).GetPassword());
                Assert.False(Membership.GetUser(name).ChangePassword("wrong", "pw2"));
                Assert.True(Membership.GetUser(name).ChangePassword("pw1", "pw2"));
                Assert.True(Membership.ValidateUser(name, "pw2"));
            });
        }

        [Fact]
        public void DeleteUserThenUnlockUser()
        {
            SiteDomain.Site.Run(() => {
                string name = NewUser();
                // Deleting without related data locks the user out instead of removing them, so
                // the user is still found afterwards.
                Assert.True(Membership.DeleteUser(name, false));
                Assert.True(Membership.GetUser(name).IsLockedOut);
                // A second soft delete of an already locked-out user reports false.
                Assert.False(Membership.DeleteUser(name, false));
                Assert.True(Membership.Provider.UnlockUser(name));
                Assert.False(Membership.GetUser(name).IsLockedOut);
                // The default delete removes the user for good. GetUser then gives null and a
                // further delete reports false.
                Assert.True(Membership.DeleteUser(name));
                Assert.Null(Membership.GetUser(name));
                Assert.False(Membership.DeleteUser(name));
            });
        }

        [Fact]
        public void FindUsersByNameAndEmailWithPagingAndGetUserNameByEmail()
        {
            SiteDomain.Site.Run(() => {
                string prefix = "find" + Guid.NewGuid().ToString("N").Substring(0, 8), email = prefix + "@membership.test";
                // Three users share one email and one name prefix, which gives a known total for
                // both searches.
                for (int i = 0; i < 3; i++)
                    Membership.CreateUser(prefix + i, "pw1", email);
                // With a page size of 2 and 3 matches, page 0 holds 2 users and page 1 holds 1.
                // The total is always 3.
                Assert.Equal(2, Membership.FindUsersByName(prefix, 0, 2, out int total).Count);
                Assert.Equal(3, total);
                Assert.Equal(1, Membership.FindUsersByName(prefix, 1, 2, out total).Count);
                Assert.Equal(2, Membership.FindUsersByEmail(email, 0, 2, out total).Count);
                Assert.Equal(3, total);
                // The last page holds only the third user created, so results come back in name
                // order.
                Assert.Equal(prefix + "2", Membership.FindUsersByEmail(email, 1, 2, out total).Cast<MembershipUser>().Single().UserName);
                // Any of the three users may be returned, so the test only checks the prefix.
                Assert.StartsWith(prefix, Membership.GetUserNameByEmail(email));
                Assert.Null(Membership.GetUserNameByEmail("none-" + email));
            });
        }

        [Fact]
        public void CreateRoleRoleExistsGetAllRolesDeleteRole()
        {
            SiteDomain.Site.Run(() => {
                string role = "role" + Guid.NewGuid().ToString("N").Substring(0, 10);
                Assert.False(Roles.RoleExists(role));
                Roles.CreateRole(role);
                Assert.True(Roles.RoleExists(role));
                Assert.Contains(role, Roles.GetAllRoles());
                // Creating a role that already exists must raise a provider exception.
                Assert.ThrowsAny<System.Configuration.Provider.ProviderException>(() => Roles.CreateRole(role));
                Assert.True(Roles.DeleteRole(role));
                Assert.False(Roles.RoleExists(role));
            });
        }

        [Fact]
        public void AddUsersToRolesThenRemove()
        {
            SiteDomain.Site.Run(() => {
                string name = NewUser(), other = NewUser(), role = "role" + Guid.NewGuid().ToString("N").Substring(0, 10);
                Roles.CreateRole(role);
                Assert.Empty(Roles.GetUsersInRole(role));
                Roles.AddUsersToRoles(new[] { name }, new[] { role });
                Assert.True(Roles.IsUserInRole(name, role));
                Assert.False(Roles.IsUserInRole(other, role));
                // Every user is in Everyone without being added to it.
                Assert.True(Roles.IsUserInRole(other, "Everyone"));
                // GetRolesForUser lists the explicit role before Everyone.
                Assert.Equal(new[] { role, "Everyone" }, Roles.GetRolesForUser(name));
                Assert.Equal(new[] { name }, Roles.GetUsersInRole(role));
                // The default DeleteRole refuses a role that still has members.
                Assert.ThrowsAny<System.Configuration.Provider.ProviderException>(() => Roles.DeleteRole(role));
                Roles.RemoveUsersFromRoles(new[] { name }, new[] { role });
                Assert.False(Roles.IsUserInRole(name, role));
                Assert.Empty(Roles.GetUsersInRole(role));
                Assert.Equal(new[] { "Everyone" }, Roles.GetRolesForUser(name));
                Roles.AddUsersToRoles(new[] { name }, new[] { role });
                Assert.Equal(new[] { role, "Everyone" }, Roles.GetRolesForUser(name));
                // With throwOnPopulatedRole false, the populated role is deleted and the user
                // falls back to Everyone alone.
                Roles.DeleteRole(role, false);
                Assert.Equal(new[] { "Everyone" }, Roles.GetRolesForUser(name));
            });
        }

        [Fact]
        public void RoleListsUserAddedWithItsGroupUntilRemovedForGood()
        {
            SiteDomain.Site.Run(() => {
                string role = "role" + Guid.NewGuid().ToString("N").Substring(0, 10);
                Roles.CreateRole(role);
                Assert.Empty(Roles.GetUsersInRole(role));
                // The user is added through the security store, not Membership, with the role's
                // group attached. The role must list them all the same.
                IUser user = Security.SecurityTest.NewUser(Security.SecurityTest.Unique("member"), "pw");
                user.Groups.Add(Settings.DefaultSecurity.GetGroupByName(role));
                Settings.DefaultSecurity.AddUser(user);
                Assert.Equal(new[] { user.UserName }, Roles.GetUsersInRole(role));
                Assert.ThrowsAny<System.Configuration.Provider.ProviderException>(() => Roles.DeleteRole(role, true));
                // Deleting with related data removes the user entirely, so the role is empty again
                // and the random role is left behind without members.
                Membership.DeleteUser(user.UserName, true);
                Assert.Empty(Roles.GetUsersInRole(role));
            });
        }
    }
}
