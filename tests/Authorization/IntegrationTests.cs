/*
 * Checks when a user of the in-memory test store gets a matching user in the site's own security
 * store, through a site domain set up with the wrapping membership provider and module. Each
 * lambda runs inside that domain, so the static dictionaries that OtherUser fills are the copies
 * the configured providers there read.
 */
using System;
using System.Linq;
using System.Web.Security;
using GarlaZa.Core;
using GarlaZa.Core.Modules.Security;
using Xunit;

namespace GarlaZa.Tests.Authorization
{
    /// <summary>IntegrationMembershipProvider and IntegrationHttpModule as the README configures them
    /// (SiteDomain.Integration), mirroring the users of another provider into GarlaZa.</summary>
    public class IntegrationTests
    {
        /// <summary>
        /// Registers a user in the in-memory store with password pw1 and the given roles. The
        /// random suffix keeps tests that share the one domain apart. Nothing is mirrored until
        /// something validates or signs the user in.
        /// </summary>
        private static string OtherUser(params string[] roles)
        {
            string name = "other" + Guid.NewGuid().ToString("N").Substring(0, 10);
            OtherMembershipProvider.Passwords[name] = "pw1";
            OtherRoleProvider.UserRoles[name] = roles;
            return name;
        }

        private static bool InGarlaZa(string name, string password)
        {
            return Settings.DefaultSecurity.AuthenticateUser(name, password, out IUser user);
        }

        [Fact]
        public void ValidatedUserIsMirroredAndFollowsPasswordChangeAndDeletion()
        {
            SiteDomain.Integration.Run(() => {
                string sales = "Sales" + Guid.NewGuid().ToString("N").Substring(0, 8), name = OtherUser("Staff", sales);
                // A wrong password must neither validate nor create the mirrored user.
                Assert.False(Membership.ValidateUser(name, "pw2"));
                Assert.Null(Settings.DefaultSecurity.GetUserByUserName(name));
                Assert.True(Membership.ValidateUser(name, "pw1"));
                IUser user = Settings.DefaultSecurity.GetUserByUserName(name);
                Assert.Equal(name + "@other.test", user.EMail);
                // Once the user qualifies through Staff, every role of theirs becomes a group, the
                // unsynchronised random one included. Sorted, "Sales…" comes before "Staff"
                // because 'a' precedes 't'.
                Assert.Equal(new[] { sales, "Staff" }, user.Groups.Cast<IGroup>().Select(g => g.Name).OrderBy(n => n));
                Assert.True(InGarlaZa(name, "pw1"));
                // A change made through the wrapping provider must reach the mirrored user.
                Assert.True(Membership.Provider.ChangePassword(name, "pw1", "pw2"));
                Assert.True(InGarlaZa(name, "pw2"));
                Assert.True(Membership.DeleteUser(name));
                Assert.Null(Settings.DefaultSecurity.GetUserByUserName(name));
            });
        }

        [Fact]
        public void UserOutsideTheSynchronisedRolesIsNotMirrored()
        {
            SiteDomain.Integration.Run(() => {
                // Guests is not the synchronised role, so validation succeeds in the other store
                // but nothing is mirrored.
                string name = OtherUser("Guests");
                Assert.True(Membership.ValidateUser(name, "pw1"));
                Assert.Null(Settings.DefaultSecurity.GetUserByUserName(name));
            });
        }

        [Fact]
        public void ModuleMirrorsSignedInUser()
        {
            SiteDomain.Integration.Run(() => {
                string name = OtherUser("Staff");
                // No Membership call is made here, so the mirrored user can only come from the
                // module handling the signed-in request.
                SiteDomain.Request("Integration.htm", name);
                Assert.NotNull(Settings.DefaultSecurity.GetUserByUserName(name));
            });
        }
    }
}
