/*
 * Checks the security handler's site, module and administrative rights against live storage.
 * Rights set on users and groups are stored, read back, listed per site, module or index, and
 * removed; the totals combine them through group membership and parent groups. Each test creates
 * uniquely named users, groups and sites with the helpers imported from SecurityTest, and removes
 * them at the end.
 */
using System.Globalization;
using System.Linq;
using GarlaZa.Core;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Security;
using Xunit;
using static GarlaZa.Tests.Security.SecurityTest;

namespace GarlaZa.Tests.Security
{
    public class AccessRightsTests
    {
        public AccessRightsTests()
        {
            TestEnvironment.StartBehindLicence();
        }

        [Fact]
        public void SiteAndModuleRightsAreSetReadRemovedAndInheritedThroughGroups()
        {
            Site site = SiteHandler.AddSite(new Site(Unique("rights"), new CultureInfo("en-GB"), new SiteAliasCollection()));
            string module = Unique("module");
            IUser user = AddUser(Unique("rights"));
            IGroup parent = AddGroup(Unique("parent"));
            // The group is built from NewGroup with its parent and member in place before
            // AddGroup. The group that AddGroup returns replaces the local one, and its ID is used
            // from then on.
            IGroup group = Handler.NewGroup;
            group.Name = Unique("group");
            group.ParentGroups.Add(parent);
            group.Users.Add(user);
            group = Handler.AddGroup(group);

            // Rights are set on the in-memory objects and then stored by UpdateGroup or
            // UpdateUser.
            parent.SetSiteAccessRights(new SiteAccessRights { Change = true }, site);
            parent.SetModuleAccessRights(new ModuleAccessRights { Administrate = true }, module);
            Handler.UpdateGroup(parent);
            group.SetSiteAccessRights(new SiteAccessRights { Create = true }, site);
            Handler.UpdateGroup(group);
            user.SetSiteAccessRights(new SiteAccessRights { Read = true }, site);
            user.SetModuleAccessRights(new ModuleAccessRights { Read = true }, module);
            Handler.UpdateUser(user);

            IUser read = Handler.GetUser(user.ID);
            ISiteAccessRights own = read.GetSiteAccessRights(site), total = read.GetTotalSiteAccessRights(site);
            Assert.Equal(new[] { true, false, false }, new[] { own.Read, own.Create, own.Change });
            // The total merges own and inherited rights: Read from the user, Create from group,
            // and Change from parent through group; nobody grants Remove or Administrate.
            Assert.Equal(new[] { true, true, true, false, false }, new[] { total.Read, total.Create, total.Change, total.Remove, total.Administrate });
            IModuleAccessRights moduleTotal = read.GetTotalModuleAccessRights(module);
            Assert.Equal(new[] { true, true }, new[] { moduleTotal.Read, moduleTotal.Administrate });
            ISiteAccessRights groupTotal = Handler.GetGroup(group.ID).GetTotalSiteAccessRights(site);
            // A group's total includes its parent's Change but not its member's Read, so rights do
            // not flow down from members.
            Assert.Equal(new[] { false, true, true }, new[] { groupTotal.Read, groupTotal.Create, groupTotal.Change });
            Assert.Equal(new[] { user.ID }, Handler.GetSiteUsers(site).Cast<IUser>().Select(u => u.ID));
            // The group and its parent both hold site rights and are both listed; the IDs are
            // sorted so that order does not matter.
            Assert.Equal(new[] { group.ID, parent.ID }.OrderBy(i => i), Handler.GetSiteGroups(site).Cast<IGroup>().Select(g => g.ID).OrderBy(i => i));
            Assert.Equal(new[] { user.ID }, Handler.GetModuleUsers(module).Cast<IUser>().Select(u => u.ID));
            // Only parent holds module rights itself, so group is not listed even though it
            // inherits them.
            Assert.Equal(new[] { parent.ID }, Handler.GetModuleGroups(module).Cast<IGroup>().Select(g => g.ID));

            read.RemoveSiteAccessRights(site);
            read.RemoveModuleAccessRights(module);
            Handler.UpdateUser(read);
            read = Handler.GetUser(user.ID);
            Assert.False(read.GetSiteAccessRights(site).Read);
            Assert.False(read.GetModuleAccessRights(module).Read);
            // With the user's module rights removed, no user is listed for the module any more.
            Assert.Empty(Handler.GetModuleUsers(module));

            Handler.RemoveGroup(group);
            Handler.RemoveGroup(parent);
            Handler.RemoveUser(read, true);
            SiteHandler.RemoveSite(site);
            // Once both groups are removed, no group is listed for the module.
            Assert.Empty(Handler.GetModuleGroups(module));
        }

        [Fact]
        public void AdministrativeRightsAreStoredListedRemovedAndInherited()
        {
            IUser user = AddUser(Unique("admin"));
            IGroup group = AddGroup(Unique("admins"), user);
            user.AdministrativeAccessRights.Sites.Read = true;
            Handler.UpdateUser(user);
            // The member is read (and cached) before its group gets rights.
            Assert.False(Handler.GetUser(user.ID).TotalAdministrativeAccessRights.GarlaZa);
            group.AdministrativeAccessRights.GarlaZa = true;
            // The group also gets Change at index 11, set by index rather than by property.
            group.AdministrativeAccessRights[11] = new SecurityAccessRights { Change = true };
            Handler.UpdateGroup(group);

            // Reading the user again after the group update must show the group's new rights in
            // the totals, despite the earlier read.
            IUser read = Handler.GetUser(user.ID);
            // The user's own rights are only Sites.Read; the group's GarlaZa flag does not appear
            // in them.
            Assert.Equal(new[] { true, false }, new[] { read.AdministrativeAccessRights.Sites.Read, read.AdministrativeAccessRights.GarlaZa });
            IAdministrativeAccessRights total = read.TotalAdministrativeAccessRights;
            Assert.Equal(new[] { true, true, true, false }, new[] { total.GarlaZa, total.Security.Change, total.Sites.Read, total.Security.Read });
            Assert.Contains(user.ID, Handler.GetAdministrativeAccessRightUsers(10).Cast<IUser>().Select(u => u.ID));
            Assert.Contains(group.ID, Handler.GetAdministrativeAccessRightGroups(11).Cast<IGroup>().Select(g => g.ID));

            // Removal works by index: the user's right at 10 and the group's at 11 go, while the
            // group stays listed at index 1.
            Handler.RemoveUserAdministrativeAccessRights(10, read);
            Handler.RemoveGroupAdministrativeAccessRights(11, group);
            total = Handler.GetUser(user.ID).TotalAdministrativeAccessRights;
            Assert.Equal(new[] { false, false, true }, new[] { total.Sites.Read, total.Security.Change, total.GarlaZa });
            Assert.DoesNotContain(user.ID, Handler.GetAdministrativeAccessRightUsers(10).Cast<IUser>().Select(u => u.ID));
            Assert.DoesNotContain(group.ID, Handler.GetAdministrativeAccessRightGroups(11).Cast<IGroup>().Select(g => g.ID));
            Assert.Contains(group.ID, Handler.GetAdministrativeAccessRightGroups(1).Cast<IGroup>().Select(g => g.ID));

            Handler.RemoveGroup(group);
            Handler.RemoveUser(read, true);
            // Removing the group also takes it off the index 1 listing.
            Assert.DoesNotContain(group.ID, Handler.GetAdministrativeAccessRightGroups(1).Cast<IGroup>().Select(g => g.ID));
        }
    }
}
