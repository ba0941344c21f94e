/*
 * Checks each built-in password provider. The provider must appear in the database's provider list
 * under its type name, and a user stored with it must read back with the same provider type. The
 * stored password must validate, and authentication must accept only the exact password, rejecting
 * variants that differ in letter case or accent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using GarlaZa.Core.Data;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Security;
using Xunit;
using static GarlaZa.Tests.Security.SecurityTest;

namespace GarlaZa.Tests.Security
{
    public class PasswordProviderTests
    {
        public PasswordProviderTests()
        {
            TestEnvironment.StartBehindLicence();
        }

        /// <summary>
        /// Reads the stored procedure's rows; column 1 holds the type name in the form
        /// "Namespace.Type, GarlaZa.Security", which is what the test compares against.
        /// </summary>
        private static List<string> RegisteredTypeNames()
        {
            List<string> names = new List<string>();
            using (DbDataReader reader = DatabaseHandler.GetReader("spGarlaZaGetPasswordProviders"))
                while (reader.Read())
                    names.Add(reader.GetString(1));
            return names;
        }

        [Theory]
        [InlineData(typeof(CleartextPasswordProvider))]
        [InlineData(typeof(HMACMD5PasswordProvider))]
        [InlineData(typeof(HMACSHA256PasswordProvider))]
        public void ProviderIsRegisteredAndStoresAndValidatesPasswords(Type type)
        {
            PasswordProvider provider = PasswordProviderHandler.GetPasswordProvider(type);
            Assert.Contains(type.FullName + ", GarlaZa.Security", RegisteredTypeNames());
            // The password contains a non-ASCII letter, so the provider's handling of accented
            // characters is part of what is checked.
            IUser user = Handler.AddUser(NewUser(Unique("pp"), "sécret", provider));

            IUser read = Handler.GetUser(user.ID);
            // The provider comes back from storage as the same type it was saved with.
            Assert.IsType(type, read.PasswordProvider);
            Assert.True(read.PasswordProvider.ValidatePassword(read.PasswordEncrypted, "sécret"));
            IUser authenticated;
            Assert.True(Handler.AuthenticateUser(user.UserName, "sécret", out authenticated));
            // These two attempts differ from the password only by a capital first letter and by a
            // grave instead of an acute accent, so matching must be exact.
            Assert.False(Handler.AuthenticateUser(user.UserName, "Sécret", out authenticated));
            Assert.False(Handler.AuthenticateUser(user.UserName, "sècret", out authenticated));
            // The copy read back is removed permanently, which also covers the user created above,
            // since both share one ID.
            Handler.RemoveUser(read, true);
        }
    }
}
