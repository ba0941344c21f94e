/*
 * Provides the shared helpers that the test classes import with using static. Handler forwards to
 * the configured default security handler, and Unique builds collision-free names. NewUser and
 * AddUser fill every profile field with fixed values that the user tests later assert, and
 * AddGroup stores a group with its members.
 */
using System;
using System.Globalization;
using GarlaZa.Core;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Tests.Security
{
    /// <summary>
    /// Users and groups made through Settings.DefaultSecurity, with unique names.
    /// </summary>
    internal static class SecurityTest
    {
        public static ISecurityHandler Handler
        {
            get { return Settings.DefaultSecurity; }
        }

        public static string Unique(string prefix)
        {
            // The "N" format gives 32 hex digits without hyphens; keeping 12 of them makes, for
            // example, Unique("pp") 14 characters long.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static IUser NewUser(string userName, string password, PasswordProvider provider = null)
        {
            IUser user = Handler.NewUser;
            user.UserName = userName;
            // When a provider is given it is assigned before the password, so the password is set
            // with that provider already in place; otherwise NewUser's own provider stays.
            if (provider != null)
                user.PasswordProvider = provider;
            user.PassWord = password;
            user.GivenName = "Given";
            user.SurName = "Sur";
            // The e-mail address and alias are derived from the user name, so lookups by e-mail or
            // alias find just this user.
            user.EMail = userName + "@example.org";
            user.BirthDate = new DateTime(1980, 2, 3);
            user.Culture = new CultureInfo("en-GB");
            user.Alias = "alias-" + userName;
            return user;
        }

        public static IUser AddUser(string userName, string password = "pw")
        {
            // The default password "pw" is what the removal test later authenticates with.
            return Handler.AddUser(NewUser(userName, password));
        }

        public static IGroup AddGroup(string name, params IUser[] users)
        {
            IGroup group = Handler.NewGroup;
            group.Name = name;
            // Members are added before AddGroup, so the stored group starts with them.
            foreach (IUser user in users)
                group.Users.Add(user);
            return Handler.AddGroup(group);
        }
    }
}
