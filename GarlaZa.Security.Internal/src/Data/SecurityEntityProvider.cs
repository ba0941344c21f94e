/*
 * Builds security users and groups for the data layer. Rows from a DbDataReader are mapped by
 * column position into User or Group objects, while lookups by id go to the security handler.
 * Callers get one shared provider through GetProviderInstance, and the requested type picks the
 * path. Any other type raises NotSupportedException.
 */
using System;
using System.Text;
using System.Data.Common;
using System.IO;
using System.Globalization;

namespace GarlaZa.Security.Internal.Data
{
    using Core.Data;
    using Core.Modules.Security;

    public class SecurityEntityProvider : IEntityProvider
    {
        /// <summary>
        /// Shared instance, created on the first GetProviderInstance call and reused after that.
        /// </summary>
        static SecurityEntityProvider m_instance;
        /// <summary>
        /// Private, so instances come only through GetProviderInstance.
        /// </summary>
        SecurityEntityProvider()
        {
        }

        public static IEntityProvider GetProviderInstance()
        {
            if (m_instance == null)
            {
                m_instance = new SecurityEntityProvider();
            }

            return m_instance;
        }

        /// <summary>
        /// Maps the reader's current row without advancing it, so the caller must already have
        /// moved the reader onto a row; the concrete class and its interface both count as a match.
        /// </summary>
        public object GetEntityInstance(Type type, DbDataReader reader)
        {
            if (type == typeof(User) || type == typeof(IUser))
            {
                return ConstructUser(reader);
            }
            else 
            if (type == typeof(Group) || type == typeof(IGroup))
            {
                return ConstructGroup(reader);
            }
            else
            {
                throw new NotSupportedException(string.Format("The type '{0}' is not supported by this provider.", type.ToString()));
            }
        }

        /// <summary>
        /// Does not query the database here; the security handler resolves the id into an entity.
        /// </summary>
        public object GetEntityInstance(Type type, int id)
        {
            if (type == typeof(User) || type == typeof(IUser))
            {
                return Internal.SecurityHandler.GetSecurityHandlerInstance().GetUser(id);
            }
            else
            if (type == typeof(Group) || type == typeof(IGroup))
            {
                return Internal.SecurityHandler.GetSecurityHandlerInstance().GetGroup(id);
            }
            else
            {
                throw new NotSupportedException(string.Format("The type '{0}' is not supported by this provider.", type.ToString()));
            }
        }

        /// <summary>
        /// Expects an int id in column 0 and a non-null name in column 1.
        /// </summary>
        public static GarlaZa.Security.Group ConstructGroup(DbDataReader reader)
        {
            int id = reader.GetInt32(0);
            string name = reader.GetString(1);

            return new Group(id, name);
        }

        /// <summary>
        /// Reads columns 0 to 12 by position, so the query's column order must match these indexes
        /// exactly. Columns 2, 3, 4, 5, 8 and 10 may be null; the rest are read without a null
        /// check.
        /// </summary>
        public static GarlaZa.Security.User ConstructUser(DbDataReader reader)
        {
            int id = reader.GetInt32(0);
            string name = reader.GetString(1);

            byte[] password = null;
            if (!reader.IsDBNull(2))
            {
                byte[] buffer = new byte[512];
                MemoryStream stream = new MemoryStream(512);

                long bytes = 0;
                long totalBytes = 0;
                // GetBytes copies up to 512 bytes starting at offset totalBytes and returns the
                // count copied. A 1200-byte value takes reads of 512, 512 and 176, and the fourth
                // read returns 0, which ends the loop.
                while ((bytes = reader.GetBytes(2, totalBytes, buffer, 0, buffer.Length)) != 0)
                {
                    stream.Write(buffer, 0, (int)bytes);
                    totalBytes += bytes;
                }

                password = stream.ToArray();
            }

            // A null provider column falls back to the configured default provider.
            PasswordProvider passwordProvider = Settings.DefaultPasswordProvider;
            if (!reader.IsDBNull(3))
            {
                passwordProvider = PasswordProviderHandler.GetPasswordProvider(reader.GetInt32(3));
            }

            string givenName = null;
            if (!reader.IsDBNull(4))
            {
                givenName = reader.GetString(4);
            }

            string surName = null;
            if (!reader.IsDBNull(5))
            {
                surName = reader.GetString(5);
            }

            string email = reader.GetString(6);
            DateTime birthDate = reader.GetDateTime(7);
            CultureInfo culture = null;
            if (!reader.IsDBNull(8))
            {
                // Trimmed so that surrounding spaces, as from a fixed-width column, do not become
                // part of the culture name.
                culture = new CultureInfo(reader.GetString(8).Trim());
            }
            bool removed = reader.GetBoolean(9);
            // DateTime.MinValue stands for "no removal date" when column 10 is null.
            DateTime removeDate = DateTime.MinValue;
            if (!reader.IsDBNull(10))
            {
                removeDate = reader.GetDateTime(10);
            }
            DateTime createDate = reader.GetDateTime(11);
            string alias = reader.GetString(12);

            // The constructor takes alias before createDate, the reverse of their column order.
            return new User(id, name, password, passwordProvider, givenName, surName, email, birthDate, culture, removed, removeDate, alias, createDate);
        }
    }
}
