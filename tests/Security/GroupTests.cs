/*
 * Runs end-to-end tests of groups through the shared security handler. The first test creates a
 * group with one member, finds it several ways, renames it and removes it. It also records the
 * CreatedGroup and RemovedGroup events along the way. The second test builds a three-level parent
 * chain and checks that an update closing a loop is refused, leaving both the stored rows and the
 * cached group unchanged. Every name comes from Unique, so repeated runs against the same database
 * do not collide.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GarlaZa.Core.Data;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Security;
using Xunit;
using static GarlaZa.Tests.Security.SecurityTest;

namespace GarlaZa.Tests.Security
{
    public class GroupTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each test method.
        /// </summary>
        public GroupTests()
        {
            TestEnvironment.StartBehindLicence();
        }

        [Fact]
        public void GroupWithUsersIsCreatedRenamedAndRemoved()
        {
            IUser user = AddUser(Unique("member"));
            string name = Unique("group");
            List<string> events = new List<string>();
            // The handlers capture the group's name when the event fires, so the final list shows
            // that creation carried the original name and removal carried the renamed one.
            GroupCreateEventHandler onCreated = (sender, args) => events.Add("created " + args.Group.Name);
            GroupRemoveEventHandler onRemoved = (sender, args) => events.Add("removed " + args.Group.Name);
            // The handler is shared by all tests, so the subscriptions are undone in finally;
            // otherwise a failing assertion would leave them attached.
            Handler.CreatedGroup += onCreated;
            Handler.RemovedGroup += onRemoved;
            try
            {
                IGroup group = AddGroup(name, user);
                Assert.Equal(group.ID, Handler.GetGroupByName(name).ID);
                // Unique("group") gives "group" plus 12 hex digits, 17 characters in all. The
                // first 12 characters are "group" plus 7 random digits, a pattern only this group
                // should match.
                Assert.Equal(group.ID, Handler.FindGroups(name.Substring(0, 12)).Cast<IGroup>().Single().ID);
                Assert.Contains(Handler.GetGroups().Cast<IGroup>(), g => g.ID == group.ID);
                Assert.Equal(user.ID, Handler.GetGroupUsers(group).Cast<IUser>().Single().ID);
                Assert.Equal(group.ID, Handler.GetUser(user.ID).Groups.Cast<IGroup>().Single().ID);

                group.Name = name + "-renamed";
                Handler.UpdateGroup(group);
                Assert.Equal(name + "-renamed", Handler.GetGroup(group.ID).Name);
                // After the rename the old name no longer resolves, and creating a second group
                // with the new name throws, so group names stay unique.
                Assert.Null(Handler.GetGroupByName(name));
                Assert.Throws<ArgumentException>(() => AddGroup(name + "-renamed"));

                Handler.RemoveGroup(group);
                Assert.Null(Handler.GetGroup(group.ID));
                // Removing the group also ends the membership as seen from the user's side.
                Assert.Empty(Handler.GetUserGroups(Handler.GetUser(user.ID)));
            }
            finally
            {
                Handler.CreatedGroup -= onCreated;
                Handler.RemovedGroup -= onRemoved;
            }
            // The list is checked after unsubscribing, so exactly these two events must have been
            // raised, in this order.
            Assert.Equal(new[] { "created " + name, "removed " + name + "-renamed" }, events);
            // Passing true removes the user for good rather than only marking it removed.
            Handler.RemoveUser(user, true);
        }

        [Fact]
        public void NestedGroupsKnowChildrenAndParentsAndRefuseCycles()
        {
            IGroup parent = AddGroup(Unique("parent"));
            IGroup child = Handler.NewGroup;
            child.Name = Unique("child");
            // The parent link is set on the unsaved group, so it is stored together with the
            // create.
            child.ParentGroups.Add(parent);
            child = Handler.AddGroup(child);
            IGroup grandchild = Handler.NewGroup;
            grandchild.Name = Unique("grandchild");
            grandchild.ParentGroups.Add(child);
            grandchild = Handler.AddGroup(grandchild);

            // Each level sees exactly one neighbour: the parent sees only the child, and the
            // grandchild sees only the child as its parent.
            Assert.Equal(child.ID, Handler.GetChildGroups(parent).Cast<IGroup>().Single().ID);
            Assert.Equal(child.ID, Handler.GetParentGroups(grandchild).Cast<IGroup>().Single().ID);

            IGroup top = Handler.GetGroup(parent.ID);
            // Making the grandchild a parent of the top group would close the loop parent, child,
            // grandchild, parent.
            top.ParentGroups.Add(Handler.GetGroup(grandchild.ID));
            InfiniteIterationsException e = Assert.Throws<InfiniteIterationsException>(() => Handler.UpdateGroup(top));
            // The exception reports the Parent direction and the group whose update caused the
            // loop, here the top group.
            Assert.Equal(new object[] { InfiniteDirection.Parent, parent.ID }, new object[] { e.Direction, e.CausingGroup.ID });
            Assert.Empty(Handler.GetChildGroups(grandchild));
            // Neither the stored nor the cached group keeps the refused link, and other saves go on.
            using (DbDataReader stored = DatabaseHandler.GetReader("spGarlaZaGetParentGroups", parent.ID))
                Assert.False(stored.Read());
            Assert.Equal(0, Handler.GetGroup(parent.ID).ParentGroups.Count);
            // A later save of another group in the chain still succeeds, so the refused update
            // leaves nothing behind that blocks further saves.
            Handler.UpdateGroup(Handler.GetGroup(child.ID));

            // A group's Groups collection holds its child groups.
            Assert.Equal(grandchild.ID, Handler.GetGroup(child.ID).Groups.Cast<IGroup>().Single().ID);
            // Groups are removed leaf first, and removing the grandchild also drops it from the
            // child's Groups.
            Handler.RemoveGroup(grandchild);
            Assert.Equal(0, Handler.GetGroup(child.ID).Groups.Count);
            Handler.RemoveGroup(child);
            Handler.RemoveGroup(parent);
        }
    }
}
