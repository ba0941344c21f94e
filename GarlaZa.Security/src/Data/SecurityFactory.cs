/*
 * Reads and writes the access rights of users and groups for sites, modules and four
 * administrative sections, storing each set of flags as one integer bit mask per row through
 * stored procedures. Read paths run a procedure, decode the mask into a rights object, and then
 * combine direct rights with rights inherited through parent groups using Merge. Write paths
 * encode each rights object back into a mask and run set procedures before remove procedures. Each
 * write method joins a transaction that is already open, or commits and rolls back on its own.
 * Many steps go through a SecurityHandler passed in by the caller rather than calling into this
 * class directly.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using GarlaZa.Core;
using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security.Data
{
    //------------------------------------------------------------------
    /// <summary>
    /// Handles how the Security module objects are persisted to the database
    /// </summary>
    public static class SecurityFactory
    {
        /// <summary>
        /// Section ids are passed to the set procedures and read back from the get procedures,
        /// where the switch statements below match them. Changing a value stops existing rows from
        /// matching any case.
        /// </summary>
        internal const int ADMIN_SECTION_GARLAZA = 1;
        internal const int ADMIN_SECTION_SYSTEM_SETTINGS = 2;
        internal const int ADMIN_SECTION_SITES = 10;
        internal const int ADMIN_SECTION_SECURITY = 11;

        #region Internal static members

        /// <summary>
        /// Each read builds a fresh array, so no caller can reorder or overwrite the sequence that
        /// the add and update loops walk through. The loops read the property on every pass, which
        /// allocates a new array each time.
        /// </summary>
        internal static int[] AdminSections
        {
            get
            {
                return new int[] 
                {
                    ADMIN_SECTION_GARLAZA,
                    ADMIN_SECTION_SYSTEM_SETTINGS,
                    ADMIN_SECTION_SITES,
                    ADMIN_SECTION_SECURITY
                };
            }
        }

        /// <summary>
        /// The group's own rights for the site come first. Rights collected from its parent chain
        /// are then folded in with Merge, and the returned value is reassigned because Merge yields
        /// the combined rights.
        /// </summary>
        internal static ISiteAccessRights GetTotalGroupSiteAccessRights(Group group,
            ISite site, SecurityHandler securityHandler)
        {
            ISiteAccessRights accessRights = securityHandler.GetGroupSiteAccessRights(group, site);
            accessRights = accessRights.Merge(
                securityHandler.GetInheritedGroupSiteAccessRights(group, site));

            return accessRights;
        }

        /// <summary>
        /// This follows the same pattern as the site total, but keys the lookup by module name
        /// instead of by site.
        /// </summary>
        internal static IModuleAccessRights GetTotalGroupModuleAccessRights(Group group,
            string module, SecurityHandler securityHandler)
        {
            IModuleAccessRights accessRights = securityHandler.GetGroupModuleAccessRights(group, module);
            accessRights = accessRights.Merge(
                securityHandler.GetInheritedGroupModuleAccessRights(group, module));

            return accessRights;
        }

        /// <summary>
        /// Only the first row the procedure returns is used. With no row, the rights object keeps
        /// the defaults it was constructed with.
        /// </summary>
        internal static ISiteAccessRights GetGroupSiteAccessRights(Group group,
            ISite site)
        {
            int siteId = site.ID;
            SiteAccessRights siteAccessRights = new SiteAccessRights();

            using (IDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetGroupSiteAccessRights",
                group.ID, siteId))
            {
                if (reader.Read())
                {
                    // The mask is in the third column and holds one bit per flag. For example, 21
                    // (16+4+1) decodes to Read, Change and Administrate, with Create and Remove
                    // false.
                    int siteAccessLevel = reader.GetInt32(2);

                    siteAccessRights.Read = ((1 & siteAccessLevel) > 0);
                    siteAccessRights.Create = ((2 & siteAccessLevel) > 0);
                    siteAccessRights.Change = ((4 & siteAccessLevel) > 0);
                    siteAccessRights.Remove = ((8 & siteAccessLevel) > 0);
                    siteAccessRights.Administrate = ((16 & siteAccessLevel) > 0);
                }
            }

            return siteAccessRights;
        }

        /// <summary>
        /// A module mask uses only two bits: 1 for Read and 2 for Administrate. A mask of 3
        /// therefore grants both, and higher bits are ignored.
        /// </summary>
        internal static IModuleAccessRights GetGroupModuleAccessRights(Group group, string module)
        {
            ModuleAccessRights moduleAccessRights = new ModuleAccessRights();

            using (IDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetGroupModuleAccessRights",
                group.ID, module))
            {
                if (reader.Read())
                {
                    int accessLevel = reader.GetInt32(2);

                    moduleAccessRights.Read = ((1 & accessLevel) > 0);
                    moduleAccessRights.Administrate = ((2 & accessLevel) > 0);
                }
            }

            return moduleAccessRights;
        }

        /// <summary>
        /// This combines the user's direct site rights with the rights gathered from every group
        /// the user belongs to, as worked out by GetInheritedUserSiteAccessRights.
        /// </summary>
        internal static ISiteAccessRights GetTotalUserSiteAccessRights(User user,
            ISite site, SecurityHandler securityHandler)
        {
            ISiteAccessRights accessRights = securityHandler.GetUserSiteAccessRights(user, site);
            accessRights = accessRights.Merge(
                securityHandler.GetInheritedUserSiteAccessRights(user, site));

            return accessRights;
        }

        /// <summary>
        /// The module counterpart of the user site total works the same way: direct rights first,
        /// then group rights merged in.
        /// </summary>
        internal static IModuleAccessRights GetTotalUserModuleAccessRights(User user,
            string module, SecurityHandler securityHandler)
        {
            IModuleAccessRights accessRights = securityHandler.GetUserModuleAccessRights(user, module);
            accessRights = accessRights.Merge(
                securityHandler.GetInheritedUserModuleAccessRights(user, module));

            return accessRights;
        }

        /// <summary>
        /// This mirrors the group version, but the procedure is keyed by user id. Its result is
        /// decoded with the same five-bit layout.
        /// </summary>
        internal static ISiteAccessRights GetUserSiteAccessRights(User user,
            ISite site)
        {
            int siteId = site.ID;
            SiteAccessRights siteAccessRights = new SiteAccessRights();

            using (IDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetUserSiteAccessRights",
                user.ID, siteId))
            {
                if (reader.Read())
                {
                    int siteAccessLevel = reader.GetInt32(2);

                    siteAccessRights.Read = ((1 & siteAccessLevel) > 0);
                    siteAccessRights.Create = ((2 & siteAccessLevel) > 0);
                    siteAccessRights.Change = ((4 & siteAccessLevel) > 0);
                    siteAccessRights.Remove = ((8 & siteAccessLevel) > 0);
                    siteAccessRights.Administrate = ((16 & siteAccessLevel) > 0);
                }
            }

            return siteAccessRights;
        }

        /// <summary>
        /// The same two-bit module layout as the group version is decoded here, and the rights keep
        /// their defaults when no row is found.
        /// </summary>
        internal static IModuleAccessRights GetUserModuleAccessRights(User user, string module)
        {
            ModuleAccessRights moduleAccessRights = new ModuleAccessRights();

            using (IDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetUserModuleAccessRights",
                user.ID, module))
            {
                if (reader.Read())
                {
                    int accessLevel = reader.GetInt32(2);

                    moduleAccessRights.Read = ((1 & accessLevel) > 0);
                    moduleAccessRights.Administrate = ((2 & accessLevel) > 0);
                }
            }

            return moduleAccessRights;
        }

        /// <summary>
        /// One procedure call keyed by the group id clears the group's access rights.
        /// </summary>
        internal static void RemoveGroup(Group group)
        {
            // The flag is captured on entry so that this method commits or rolls back only when no
            // outer transaction was open. Inside an outer transaction, the outer caller decides
            // the outcome.
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaRemoveGroupAccessRights", group.ID);
                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                // A bare throw rethrows the original exception with its stack intact after the
                // local rollback.
                throw;
            }
        }

        /// <summary>
        /// Administrative sections are written first, then site rights, then module rights, all
        /// inside one transaction that is started here unless one is already open.
        /// </summary>
        internal static void UpdateGroup(Group group, SecurityHandler securityHandler)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                if (!inTransaction)
                {
                    DatabaseHandler.BeginTransaction();
                }

                IAdministrativeAccessRights accessRights = group.AdministrativeAccessRights;
                // A section row is written only when that section reports pending changes, so
                // unchanged sections cost no database call.
                for (int i = 0; i < AdminSections.Length; i++)
                {
                    bool hasChanges;
                    // This goes through the handler. In this class's own implementation, the
                    // calculation also clears the section's HasChanges flag, so a second pass over
                    // the same rights would report no changes.
                    int accessLevel = securityHandler.CalculateAdministrativeAccessLevel(accessRights,
                        AdminSections[i], out hasChanges);
                    if (hasChanges)
                    {
                        DatabaseHandler.ExecuteNonQuery(true,
                            "spGarlaZaSetGroupAdministrativeAccessRights",
                            group.ID, AdminSections[i], accessLevel);
                    }
                }

                // Set runs before remove. A site id that appears both as a key and in the removed
                // list is deleted last, so the removal wins.
                securityHandler.SetGroupSiteAccessRights(group);
                securityHandler.RemoveGroupSiteAccessRights(group);

                securityHandler.SetGroupModuleAccessRights(group);
                securityHandler.RemoveGroupModuleAccessRights(group);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Every entry in the group's site dictionary is written, whether or not it changed. An
        /// empty dictionary writes nothing and only commits.
        /// </summary>
        internal static void SetGroupSiteAccessRights(Group group)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (int siteId in group.SiteAccessRights.Keys)
                {
                    // The stored value is cast to the concrete SiteAccessRights type, so an entry
                    // of another ISiteAccessRights implementation throws InvalidCastException
                    // here.
                    SiteAccessRights accessRights = (SiteAccessRights)group.SiteAccessRights[siteId];
                    int accessLevel = CalculateSiteAccessLevel(accessRights);

                    DatabaseHandler.ExecuteNonQuery(true, 
                        "spGarlaZaSetGroupSiteAccessRights",
                        group.ID, siteId, accessLevel);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Every module entry is written with its two-bit mask. The cast to ModuleAccessRights
        /// requires entries of that concrete type.
        /// </summary>
        internal static void SetGroupModuleAccessRights(Group group)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (string module in group.ModuleAccessRights.Keys)
                {
                    ModuleAccessRights accessRights = (ModuleAccessRights)group.ModuleAccessRights[module];
                    int accessLevel = CalculateModuleAccessLevel(accessRights);

                    DatabaseHandler.ExecuteNonQuery(true,
                        "spGarlaZaSetGroupModuleAccessRights",
                        group.ID, module, accessLevel);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Site ids queued in RemovedSiteAccessRights are deleted one procedure call at a time. An
        /// empty list performs no deletions.
        /// </summary>
        internal static void RemoveGroupSiteAccessRights(Group group)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (int siteId in group.RemovedSiteAccessRights)
                {
                    DatabaseHandler.ExecuteNonQuery(true,
                        "spGarlaZaRemoveGroupSiteAccessRights",
                        group.ID, siteId);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Module names queued in RemovedModuleAccessRights are deleted one call each for this
        /// group.
        /// </summary>
        internal static void RemoveGroupModuleAccessRights(Group group)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (string module in group.RemovedModuleAccessRights)
                {
                    DatabaseHandler.ExecuteNonQuery(true,
                        "spGarlaZaRemoveGroupModuleAccessRights",
                        group.ID, module);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Writing follows the same order as UpdateGroup: admin sections, then site set and remove,
        /// then module set and remove. The group passed in is returned once all writes have
        /// finished.
        /// </summary>
        internal static Group AddGroup(Group group, SecurityHandler securityHandler)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                for (int i = 0; i < AdminSections.Length; i++)
                {
                    bool hasChanges;
                    int accessLevel = CalculateAdministrativeAccessLevel(group.AdministrativeAccessRights,
                        AdminSections[i], out hasChanges);
                    if (hasChanges)
                    {
                        // This call omits the leading boolean argument that the other set calls
                        // pass.
                        DatabaseHandler.ExecuteNonQuery("spGarlaZaSetGroupAdministrativeAccessRights",
                            group.ID, AdminSections[i], accessLevel);
                    }
                }

                securityHandler.SetGroupSiteAccessRights(group);
                securityHandler.RemoveGroupSiteAccessRights(group);

                securityHandler.SetGroupModuleAccessRights(group);
                securityHandler.RemoveGroupModuleAccessRights(group);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }

                return group;
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// This is the user counterpart of UpdateGroup, using the user procedures and the same
        /// section, site and module order.
        /// </summary>
        internal static void UpdateUser(User user, SecurityHandler securityHandler)
        {
            bool inTransaction = DatabaseHandler.InTransaction;
            // The rights are read before the try block, so an exception from this property is not
            // followed by a rollback.
            IAdministrativeAccessRights accessRights = user.AdministrativeAccessRights;

            try
            {
                if (!inTransaction)
                {
                    DatabaseHandler.BeginTransaction();
                }

                for (int i = 0; i < AdminSections.Length; i++)
                {
                    bool hasChanges;
                    // The static calculation is called here directly, and it clears each section's
                    // HasChanges flag as it runs.
                    int accessLevel = CalculateAdministrativeAccessLevel(accessRights, AdminSections[i], out hasChanges);
                    if (hasChanges)
                    {
                        DatabaseHandler.ExecuteNonQuery(true,
                            "spGarlaZaSetUserAdministrativeAccessRights",
                            user.ID, AdminSections[i], accessLevel);
                    }
                }

                securityHandler.SetUserSiteAccessRights(user);
                securityHandler.RemoveUserSiteAccessRights(user);
                securityHandler.SetUserModuleAccessRights(user);
                securityHandler.RemoveUserModuleAccessRights(user);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Every site entry of the user is encoded and written, whether or not it changed.
        /// </summary>
        internal static void SetUserSiteAccessRights(User user)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (int siteId in user.SiteAccessRights.Keys)
                {
                    ISiteAccessRights accessRights = user.SiteAccessRights[siteId];
                    int accessLevel = CalculateSiteAccessLevel(accessRights);

                    DatabaseHandler.ExecuteNonQuery(true,
                        "spGarlaZaSetUserSiteAccessRights",
                        user.ID, siteId, accessLevel);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Module entries are read through the interface here, so no cast to a concrete type is
        /// needed.
        /// </summary>
        internal static void SetUserModuleAccessRights(User user)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (string module in user.ModuleAccessRights.Keys)
                {
                    IModuleAccessRights accessRights = user.ModuleAccessRights[module];
                    int accessLevel = CalculateModuleAccessLevel(accessRights);

                    DatabaseHandler.ExecuteNonQuery(true,
                        "spGarlaZaSetUserModuleAccessRights",
                        user.ID, module, accessLevel);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Each site id in the user's RemovedSiteAccessRights list is deleted with its own
        /// procedure call.
        /// </summary>
        internal static void RemoveUserSiteAccessRights(User user)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (int siteId in user.RemovedSiteAccessRights)
                {
                    DatabaseHandler.ExecuteNonQuery(true,
                        "spGarlaZaRemoveUserSiteAccessRights",
                        user.ID, siteId);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Each queued module name is deleted for this user.
        /// </summary>
        internal static void RemoveUserModuleAccessRights(User user)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                foreach (string module in user.RemovedModuleAccessRights)
                {
                    DatabaseHandler.ExecuteNonQuery(true,
                        "spGarlaZaRemoveUserModuleAccessRights",
                        user.ID, module);
                }

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Writes a new user's rights in the same order as UpdateUser, after a license check. The
        /// userCount parameter is not read; the count comes from the handler.
        /// </summary>
        internal static User AddUser(User user, int userCount, SecurityHandler securityHandler)
        {
            bool inTransaction = DatabaseHandler.InTransaction;

            // The check uses the handler's current count plus one, the count after this user is
            // added. It runs before the try block, so a failed validation throws before any write
            // and without a rollback.
            LicenseProvider.Validate(LicenseModule.ADD_USER, securityHandler.UserCount + 1);

            try
            {
                for (int i = 0; i < AdminSections.Length; i++)
                {
                    bool hasChanges;
                    int accessLevel = CalculateAdministrativeAccessLevel(user.AdministrativeAccessRights,
                        AdminSections[i], out hasChanges);
                    if (hasChanges)
                    {
                        DatabaseHandler.ExecuteNonQuery(
                            "spGarlaZaSetUserAdministrativeAccessRights",
                            user.ID, AdminSections[i], accessLevel);
                    }
                }

                securityHandler.SetUserSiteAccessRights(user);
                securityHandler.RemoveUserSiteAccessRights(user);

                securityHandler.SetUserModuleAccessRights(user);
                securityHandler.RemoveUserModuleAccessRights(user);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }

                return user;
            }
            catch
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }

        /// <summary>
        /// Builds the group's direct administrative rights as an instance of the given type. One
        /// row is read per section, holding the section id in the second column and the mask in the
        /// third.
        /// </summary>
        internal static IAdministrativeAccessRights GetGroupAdministrativeAccessRights(Group group, 
            Type type, SecurityHandler securityHandler)
        {
            Hashtable sectionAccessLevels = new Hashtable();
            using (IDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetGroupAdministrativeAccessRights",
                group.ID))
            {
                while (reader.Read())
                {
                    int sectionId = reader.GetInt32(1);
                    int accessLevel = reader.GetInt32(2);

                    // Hashtable.Add throws ArgumentException on a repeated key, so two rows for
                    // the same section make this method fail.
                    sectionAccessLevels.Add(sectionId, accessLevel);
                }
            }

            // The type must have a public parameterless constructor and implement
            // IAdministrativeAccessRights; otherwise this line throws.
            IAdministrativeAccessRights accessRights = (IAdministrativeAccessRights)Activator.CreateInstance(type);
            foreach (int sectionId in sectionAccessLevels.Keys)
            {
                // Each stored section is decoded into its own rights object and merged in, so
                // sections with no row keep the starting instance's values.
                accessRights = accessRights.Merge(securityHandler.CalculateAdministrativeAccessRights(sectionId,
                    (int)sectionAccessLevels[sectionId]));
            }

            return accessRights;
        }

        /// <summary>
        /// This is the user counterpart and shares the same column layout and duplicate-section
        /// rule.
        /// </summary>
        internal static IAdministrativeAccessRights GetUserAdministrativeAccessRights(User user, 
            Type type, SecurityHandler securityHandler)
        {
            Hashtable sectionAccessLevels = new Hashtable();
            using (IDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetUserAdministrativeAccessRights",
                user.ID))
            {
                while (reader.Read())
                {
                    int sectionId = reader.GetInt32(1);
                    int accessLevel = reader.GetInt32(2);

                    sectionAccessLevels.Add(sectionId, accessLevel);
                }
            }

            IAdministrativeAccessRights accessRights = (IAdministrativeAccessRights)Activator.CreateInstance(type);
            foreach (int sectionId in sectionAccessLevels.Keys)
            {
                accessRights = accessRights.Merge(securityHandler.CalculateAdministrativeAccessRights(sectionId,
                    (int)sectionAccessLevels[sectionId]));
            }

            return accessRights;
        }

        /// <summary>
        /// Encodes one section of the administrative rights as a bit mask and reports whether that
        /// section had pending changes. As a side effect, it clears the section's HasChanges flag,
        /// so this call marks the section as saved.
        /// </summary>
        internal static int CalculateAdministrativeAccessLevel(IAdministrativeAccessRights accessRights, 
            int sectionId, out bool hasChanges)
        {
            int result = 0;
            hasChanges = false;
            // A section id that matches no case returns 0 with hasChanges false, and no flag is
            // reset.
            switch (sectionId)
            {
                case ADMIN_SECTION_GARLAZA:
                    if (accessRights.GarlaZa)
                    {
                        result++;
                    }
                    hasChanges = accessRights.HasChanges;
                    accessRights.HasChanges = false;
                    break;

                case ADMIN_SECTION_SYSTEM_SETTINGS:
                    if (accessRights.SystemSettings.Read)
                    {
                        result++;
                    }
                    if (accessRights.SystemSettings.Change)
                    {
                        result += 2;
                    }
                    hasChanges = accessRights.SystemSettings.HasChanges;
                    accessRights.SystemSettings.HasChanges = false;
                    break;

                // For example, Read, Change and Administrate give 1+4+16 = 21, the same layout
                // CalculateSiteAccessLevel uses.
                case ADMIN_SECTION_SITES:
                    if (accessRights.Sites.Read)
                    {
                        result++;
                    }
                    if (accessRights.Sites.Create)
                    {
                        result += 2;
                    }
                    if (accessRights.Sites.Change)
                    {
                        result += 4;
                    }
                    if (accessRights.Sites.Remove)
                    {
                        result += 8;
                    }
                    if (accessRights.Sites.Administrate)
                    {
                        result += 16;
                    }
                    hasChanges = accessRights.Sites.HasChanges;
                    accessRights.Sites.HasChanges = false;
                    break;

                // The security section has four bits, so its mask runs from 0 to 15.
                case ADMIN_SECTION_SECURITY:
                    if (accessRights.Security.Read)
                    {
                        result++;
                    }
                    if (accessRights.Security.Create)
                    {
                        result += 2;
                    }
                    if (accessRights.Security.Change)
                    {
                        result += 4;
                    }
                    if (accessRights.Security.Remove)
                    {
                        result += 8;
                    }
                    hasChanges = accessRights.Security.HasChanges;
                    accessRights.Security.HasChanges = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// The first matching interface wins, so an object implementing several of these interfaces
        /// gets the earliest section in this order. Null and any other object, including the
        /// GarlaZa section, give -1.
        /// </summary>
        internal static int GetAdministrativeAccessRightSection(object adminAccessRights)
        {
            if (adminAccessRights is ISystemSettingsAccessRights)
            {
                return ADMIN_SECTION_SYSTEM_SETTINGS;
            }
            else if (adminAccessRights is ISecurityAccessRights)
            {
                return ADMIN_SECTION_SECURITY;
            }
            else if (adminAccessRights is ISiteAccessRights)
            {
                return ADMIN_SECTION_SITES;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Walks up the parent chain. Each parent contributes its AdministrativeAccessRights, and
        /// then a recursive call through the handler adds that parent's own ancestors. For a chain
        /// C under B under A, C gets B's rights merged with A's, and a group with no parents gets a
        /// fresh instance.
        /// </summary>
        internal static IAdministrativeAccessRights GetInheritedGroupAdministrativeAccessRights(
            Group group, Type type, SecurityHandler securityHandler)
        {
            IAdministrativeAccessRights accessRights = (IAdministrativeAccessRights)Activator.CreateInstance(type);
            foreach (IGroup iGroup in group.ParentGroups)
            {
                Group parentGroup = (Group)iGroup;
                accessRights = accessRights.Merge(parentGroup.AdministrativeAccessRights);
                accessRights = accessRights.Merge(
                    securityHandler.GetInheritedGroupAdministrativeAccessRights(parentGroup, type));
            }

            return accessRights;
        }

        /// <summary>
        /// Decodes one stored mask into a fresh rights instance in which only the named section is
        /// set. An unknown section returns the instance as it was constructed.
        /// </summary>
        internal static IAdministrativeAccessRights CalculateAdministrativeAccessRights(int sectionId, 
            int accessLevel, Type type)
        {
            IAdministrativeAccessRights accessRights = (IAdministrativeAccessRights)Activator.CreateInstance(type);
            switch (sectionId)
            {
                case ADMIN_SECTION_GARLAZA:
                    accessRights.GarlaZa = ((1 & accessLevel) > 0);
                    // Each case clears HasChanges after setting the flags, so values just loaded
                    // from the database are not treated as edits that need saving.
                    accessRights.HasChanges = false;
                    break;

                case ADMIN_SECTION_SYSTEM_SETTINGS:
                    accessRights.SystemSettings.Read = ((1 & accessLevel) > 0);
                    accessRights.SystemSettings.Change = ((2 & accessLevel) > 0);
                    accessRights.SystemSettings.HasChanges = false;
                    break;

                case ADMIN_SECTION_SITES:
                    accessRights.Sites.Read = ((1 & accessLevel) > 0);
                    accessRights.Sites.Create = ((2 & accessLevel) > 0);
                    accessRights.Sites.Change = ((4 & accessLevel) > 0);
                    accessRights.Sites.Remove = ((8 & accessLevel) > 0);
                    accessRights.Sites.Administrate = ((16 & accessLevel) > 0);
                    accessRights.Sites.HasChanges = false;
                    break;

                case ADMIN_SECTION_SECURITY:
                    accessRights.Security.Read = ((1 & accessLevel) > 0);
                    accessRights.Security.Create = ((2 & accessLevel) > 0);
                    accessRights.Security.Change = ((4 & accessLevel) > 0);
                    accessRights.Security.Remove = ((8 & accessLevel) > 0);
                    accessRights.Security.HasChanges = false;
                    break;
            }

            return accessRights;
        }

        /// <summary>
        /// Searches depth-first through descendants for a group with the same id as baseGroup and
        /// throws at the first match. The exception names the group found and marks the child
        /// direction.
        /// </summary>
        internal static void CheckForInfiniteIterationsInChildTree(IGroup baseGroup,
            GroupCollection checkGroups)
        {
            foreach (IGroup group in checkGroups)
            {
                if (group.ID == baseGroup.ID)
                {
                    throw new InfiniteIterationsException("This group is already a " +
                        "member of the child group '" + group.Name + "'.", group,
                        InfiniteDirection.Child);
                }

                // Recursion continues into each child's own Groups, so matches at any depth below
                // are found.
                CheckForInfiniteIterationsInChildTree(baseGroup, group.Groups);
            }
        }

        /// <summary>
        /// This mirrors the child check but walks upward through ParentGroups. It casts each entry
        /// to Group to reach that property.
        /// </summary>
        internal static void CheckForInfiniteIterationsInParentTree(IGroup baseGroup,
            GroupCollection checkGroups)
        {
            foreach (IGroup iGroup in checkGroups)
            {
                Group group = (Group)iGroup;

                if (group.ID == baseGroup.ID)
                {
                    throw new InfiniteIterationsException("This group is already a " +
                        "member of the parent group '" + group.Name + "'.", group, InfiniteDirection.Parent);
                }

                CheckForInfiniteIterationsInParentTree(baseGroup, group.ParentGroups);
            }
        }

        /// <summary>
        /// Clears the user's site and module rights only when the removal is permanent and a user
        /// is given. Otherwise nothing is done.
        /// </summary>
        internal static void RemoveUser(User user, bool permanent, SecurityHandler securityHandler)
        {
            if (permanent)
            {
                if (user != null)
                {
                    securityHandler.RemoveUserSiteAccessRights(user);
                    securityHandler.RemoveUserSiteAccessRights(user);
                    securityHandler.RemoveUserModuleAccessRights(user);
                    securityHandler.RemoveUserModuleAccessRights(user);
                }
            }
        }

        /// <summary>
        /// Collects module rights from every ancestor group. Each parent's rights for the module
        /// are merged, followed by the recursive result for that parent's own parents.
        /// </summary>
        internal static IModuleAccessRights GetInheritedGroupModuleAccessRights(Group group,
            string module, SecurityHandler securityHandler)
        {
            IModuleAccessRights accessRights = new ModuleAccessRights();
            foreach (IGroup iGroup in group.ParentGroups)
            {
                Group parentGroup = (Group)iGroup;
                accessRights = accessRights.Merge(parentGroup.GetModuleAccessRights(module));
                accessRights = accessRights.Merge(
                    securityHandler.GetInheritedGroupModuleAccessRights(parentGroup, module));
            }

            return accessRights;
        }

        /// <summary>
        /// For C under B under A, C's inherited site rights are B's rights for the site merged with
        /// A's, and A adds nothing further. With no parents, a new empty SiteAccessRights is
        /// returned.
        /// </summary>
        internal static ISiteAccessRights GetInheritedGroupSiteAccessRights(Group group,
            ISite site, SecurityHandler securityHandler)
        {
            ISiteAccessRights accessRights = new SiteAccessRights();
            foreach (IGroup iGroup in group.ParentGroups)
            {
                Group parentGroup = (Group)iGroup;
                accessRights = accessRights.Merge(parentGroup.GetSiteAccessRights(site));
                accessRights = accessRights.Merge(
                    securityHandler.GetInheritedGroupSiteAccessRights(parentGroup, site));
            }

            return accessRights;
        }

        /// <summary>
        /// Starts from the groups the user belongs to. Each group's own module rights and
        /// everything inherited above it are merged together.
        /// </summary>
        internal static IModuleAccessRights GetInheritedUserModuleAccessRights(User user,
            string module, SecurityHandler securityHandler)
        {
            IModuleAccessRights accessRights = new ModuleAccessRights();
            foreach (IGroup iGroup in user.Groups)
            {
                Group parentGroup = (Group)iGroup;

                accessRights = accessRights.Merge(parentGroup.GetModuleAccessRights(module));
                accessRights = accessRights.Merge(
                    securityHandler.GetInheritedGroupModuleAccessRights(parentGroup, module));
            }

            return accessRights;
        }

        /// <summary>
        /// The site counterpart works the same way: rights from each of the user's groups plus
        /// those groups' ancestors.
        /// </summary>
        internal static ISiteAccessRights GetInheritedUserSiteAccessRights(User user,
            ISite site, SecurityHandler securityHandler)
        {
            ISiteAccessRights accessRights = new SiteAccessRights();
            foreach (IGroup iGroup in user.Groups)
            {
                Group parentGroup = (Group)iGroup;
                accessRights = accessRights.Merge(parentGroup.GetSiteAccessRights(site));
                accessRights = accessRights.Merge(
                    securityHandler.GetInheritedGroupSiteAccessRights(parentGroup, site));
            }

            return accessRights;
        }

        /// <summary>
        /// This is the inverse of the decode in GetGroupModuleAccessRights: Read adds 1 and
        /// Administrate adds 2, so both give 3.
        /// </summary>
        internal static int CalculateModuleAccessLevel(IModuleAccessRights accessRights)
        {
            int result = 0;
            if (accessRights.Read)
            {
                result++;
            }
            if (accessRights.Administrate)
            {
                result += 2;
            }

            return result;
        }

        /// <summary>
        /// Each flag adds its own bit. Read, Create and Remove give 1+2+8 = 11, which decodes back
        /// to the same three flags.
        /// </summary>
        internal static int CalculateSiteAccessLevel(ISiteAccessRights accessRights)
        {
            int result = 0;
            if (accessRights.Read)
            {
                result++;
            }
            if (accessRights.Create)
            {
                result += 2;
            }
            if (accessRights.Change)
            {
                result += 4;
            }
            if (accessRights.Remove)
            {
                result += 8;
            }
            if (accessRights.Administrate)
            {
                result += 16;
            }

            return result;
        }

        /// <summary>
        /// Maps a section id to the concrete rights type for that section. Ids outside the four
        /// constants throw NotSupportedException.
        /// </summary>
        internal static Type GetAdminstrativeAccessRightType(int sectionId)
        {
            switch (sectionId)
            {
                case ADMIN_SECTION_GARLAZA:
                    return typeof(AdministrativeAccessRights);

                case ADMIN_SECTION_SITES:
                    return typeof(SiteAccessRights);

                case ADMIN_SECTION_SECURITY:
                    return typeof(SecurityAccessRights);

                case ADMIN_SECTION_SYSTEM_SETTINGS:
                    return typeof(SystemSettingsAccessRights);

                default:
                    throw new NotSupportedException(
                        string.Format("Administrative Access Section '{0}' is not supported", sectionId));
            }
        }

        /// <summary>
        /// Merges TotalAdministrativeAccessRights from each of the user's groups into a fresh
        /// instance. The foreach casts each element to Group.
        /// </summary>
        internal static IAdministrativeAccessRights GetInheritedUserAdministrativeAccessRights(User user, Type type)
        {
            IAdministrativeAccessRights accessRights = (IAdministrativeAccessRights)Activator.CreateInstance(type);
            foreach (Group group in user.Groups)
            {
                accessRights = accessRights.Merge(group.TotalAdministrativeAccessRights);
            }

            return accessRights;
        }

        /// <summary>
        /// The parent direction is checked first, then the child direction, so a group found in
        /// both is reported as a parent conflict.
        /// </summary>
        internal static void CheckForInfiniteIterationsInTree(IGroup group)
        {
            CheckForInfiniteIterationsInParentTree(group, group.ParentGroups);
            CheckForInfiniteIterationsInChildTree(group, group.Groups);
        }

        #endregion

        #region Public conversions

        /// <summary>
        /// Looks up the entity provider registered for the type and builds an instance from the
        /// reader's current row. The result is cast to IUser, which throws InvalidCastException if
        /// the built object is not one.
        /// </summary>
        public static IUser ConstructUser(Type userType, DbDataReader reader)
        {
            return (IUser)EntityProviderHandler.GetEntityProvider(userType).GetEntityInstance(userType, reader);
        }

        /// <summary>
        /// This is the group counterpart, building an instance through the provider for groupType
        /// and casting it to IGroup.
        /// </summary>
        public static IGroup ConstructGroup(Type groupType, DbDataReader reader)
        {
            return (IGroup)EntityProviderHandler.GetEntityProvider(groupType).GetEntityInstance(groupType, reader);
        }

        #endregion
    }
}
