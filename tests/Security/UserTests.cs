/*
 * Tests the user lifecycle through the default security handler. This covers the seeded
 * administrator's login, creating and finding users, and the licence's user limit. It also covers
 * profile and password updates, soft removal with name reuse and restoring, permanent removal, and
 * when UserCollection raises Change. Handler events are recorded as strings in try/finally blocks,
 * so the order and arguments of events are asserted along with the stored data. Each test
 * permanently removes the users it made.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Modules.Security;
using Xunit;
using static GarlaZa.Tests.Security.SecurityTest;

namespace GarlaZa.Tests.Security
{
    public class UserTests
    {
        public UserTests()
        {
            TestEnvironment.StartBehindLicence();
        }

        [Fact]
        public void SeededAdministratorAuthenticatesOnlyWithItsPassword()
        {
            IUser user;
            Assert.True(Handler.AuthenticateUser("admin", "admin-password", out user));
            Assert.True(user.TotalAdministrativeAccessRights.GarlaZa);
            Assert.False(Handler.AuthenticateUser("admin", "wrong", out user));
            // A failed login sets the out user to null rather than leaving the earlier result.
            Assert.Null(user);
        }

        [Fact]
        public void CreatedUserIsFoundByIdNameEMailAliasAndPattern()
        {
            string name = Unique("find");
            // The count is taken before the add, so exactly one more user is expected afterwards.
            int count = Handler.UserCount;
            List<string> created = new List<string>();
            UserCreateEventHandler onCreated = (sender, args) => created.Add(args.User.UserName);
            Handler.CreatedUser += onCreated;
            IUser user;
            try
            {
                user = AddUser(name);
            }
            finally
            {
                Handler.CreatedUser -= onCreated;
            }
            Assert.Equal(new[] { name }, created);
            Assert.Equal(count + 1, Handler.UserCount);

            IUser read = Handler.GetUser(user.ID);
            // Comparing arrays reports every differing field at once; Culture is compared by its
            // name, and a new user is not marked removed.
            Assert.Equal(new object[] { name, "Given", "Sur", name + "@example.org", new DateTime(1980, 2, 3), "en-GB", "alias-" + name, false },
                new object[] { read.UserName, read.GivenName, read.SurName, read.EMail, read.BirthDate, read.Culture.Name, read.Alias, read.Removed });
            // CreateDate is stamped when the user is added, and only its date part is compared.
            Assert.Equal(DateTime.Today, read.CreateDate.Date);
            Assert.Equal(user.ID, Handler.GetUserByUserName(name).ID);
            Assert.Equal(user.ID, Handler.GetUsersByEMail(name + "@example.org").Cast<IUser>().Single().ID);
            Assert.Equal(user.ID, Handler.GetUsersByAlias("alias-" + name).Cast<IUser>().Single().ID);
            // "find" plus 6 of the 12 hex digits is a prefix of this name only.
            Assert.Equal(user.ID, Handler.FindUsers(name.Substring(0, 10)).Cast<IUser>().Single().ID);
            Assert.Contains(Handler.GetUsers().Cast<IUser>(), u => u.ID == user.ID);
            // An unknown ID or user name gives null instead of throwing.
            Assert.Null(Handler.GetUser(0));
            Assert.Null(Handler.GetUserByUserName(Unique("none")));
            Handler.RemoveUser(user, true);
        }

        [Fact]
        public void LicenceRefusesUsersPastItsMaximumUntilOneIsRemoved()
        {
            // This name is kept for the add that the licence should refuse.
            string name = Unique("licence");
            IUser first = AddUser(Unique("licence"));
            try
            {
                // The second argument caps users at the current count, so the next AddUser exceeds
                // the licence.
                TestEnvironment.SetLicence(0, Handler.UserCount);
                Assert.Throws<LicenseException>(() => AddUser(name));
                // A refused add leaves no user behind under that name.
                Assert.Null(Handler.GetUserByUserName(name));
                // Softly removing one user frees a place, so the same add now succeeds;
                // soft-removed users do not count against the limit.
                Handler.RemoveUser(first);
                Handler.RemoveUser(AddUser(name), true);
            }
            finally
            {
                // The finally block resets the licence and permanently removes the first user even
                // when an assertion failed.
                TestEnvironment.SetLicence(0, 0);
                Handler.RemoveUser(first, true);
            }
        }

        [Fact]
        public void UpdatedProfileAndChangedPasswordAreStored()
        {
            IUser user = AddUser(Unique("update"), "old");
            List<string> events = new List<string>();
            UpdateUserEventHandler onUpdated = (sender, args) => events.Add("updated " + args.User.ID);
            // The event arguments carry both the old and the new password as typed.
            ChangeUserPasswordEventHandler onChanged = (sender, args) => events.Add(args.OldPassword + ">" + args.NewPassword);
            Handler.UpdatedUser += onUpdated;
            Handler.ChangedUserPassword += onChanged;
            try
            {
                user.GivenName = "New given";
                user.EMail = "changed-" + user.UserName + "@example.org";
                user.BirthDate = new DateTime(1975, 6, 7);
                user.Culture = new CultureInfo("sv-SE");
                // A wrong old password makes ChangePassword return false and raises no event,
                // since only one password change is recorded.
                Assert.False(user.ChangePassword("wrong", "new"));
                Assert.True(user.ChangePassword("old", "new"));
                // ChangePassword runs before UpdateUser, yet its event is recorded after
                // "updated", so the password change event is raised during the update, after
                // UpdatedUser.
                Handler.UpdateUser(user);
            }
            finally
            {
                Handler.UpdatedUser -= onUpdated;
                Handler.ChangedUserPassword -= onChanged;
            }
            Assert.Equal(new[] { "updated " + user.ID, "old>new" }, events);
            IUser read = Handler.GetUser(user.ID);
            Assert.Equal(new object[] { "New given", "changed-" + user.UserName + "@example.org", new DateTime(1975, 6, 7), "sv-SE" },
                new object[] { read.GivenName, read.EMail, read.BirthDate, read.Culture.Name });
            IUser authenticated;
            // Only the new password logs in after the update.
            Assert.False(Handler.AuthenticateUser(user.UserName, "old", out authenticated));
            Assert.True(Handler.AuthenticateUser(user.UserName, "new", out authenticated));
            Handler.RemoveUser(user, true);
        }

        [Fact]
        public void NewUserTakesTheNameOfASoftlyRemovedOne()
        {
            string name = Unique("reuse");
            IUser removed = AddUser(name);
            // A soft removal frees the user name; the lookup then returns the new user, not the
            // removed one.
            Handler.RemoveUser(removed);
            IUser user = AddUser(name);
            Assert.Equal(user.ID, Handler.GetUserByUserName(name).ID);
            Handler.RemoveUser(user, true);
            // The removed user is fetched again so the permanent removal acts on its current
            // stored state.
            Handler.RemoveUser(Handler.GetUser(removed.ID), true);
        }

        [Fact]
        public void RemovedUserIsRestoredOrGoneForGood()
        {
            IUser user = AddUser(Unique("remove"));
            List<string> events = new List<string>();
            RemoveUserEventHandler onRemoved = (sender, args) => events.Add("removed " + args.PermanentRemove);
            RestoreUserEventHandler onRestored = (sender, args) => events.Add("restored");
            Handler.RemovedUser += onRemoved;
            Handler.RestoredUser += onRestored;
            IUser authenticated;
            try
            {
                Handler.RemoveUser(user);
                // FindUsers leaves out softly removed users, while GetUser by ID still returns
                // them flagged.
                Assert.Empty(Handler.FindUsers(user.UserName));
                IUser removed = Handler.GetUser(user.ID);
                Assert.True(removed.Removed);
                Assert.Equal(DateTime.Today, removed.RemoveDate.Date);
                // A softly removed user still passes the password check; CurrentUser is what refuses it.
                Assert.True(Handler.AuthenticateUser(user.UserName, "pw", out authenticated));
                Assert.True(authenticated.Removed);

                // Restoring means clearing Removed and saving, which raises RestoredUser.
                removed.Removed = false;
                Handler.UpdateUser(removed);
                Assert.False(Handler.GetUser(user.ID).Removed);

                Handler.RemoveUser(Handler.GetUser(user.ID), true);
            }
            finally
            {
                Handler.RemovedUser -= onRemoved;
                Handler.RestoredUser -= onRestored;
            }
            // The soft removal reports PermanentRemove false, then the restore, then the permanent
            // removal reports true.
            Assert.Equal(new[] { "removed False", "restored", "removed True" }, events);
            Assert.Null(Handler.GetUser(user.ID));
            // After permanent removal the user can no longer authenticate.
            Assert.False(Handler.AuthenticateUser(user.UserName, "pw", out authenticated));
        }

        [Fact]
        public void UserCollectionRaisesChangeAfterTheAdd()
        {
            UserCollection users = new UserCollection();
            List<int> counts = new List<int>();
            // The handler reads Count when it runs, so a recorded 1 shows Change fires after the
            // user is already in the collection.
            users.Change += (sender, args) => counts.Add(users.Count);
            users.Add(Handler.GetUserByUserName("admin"));
            Assert.Equal(new[] { 1 }, counts);
        }
    }
}
