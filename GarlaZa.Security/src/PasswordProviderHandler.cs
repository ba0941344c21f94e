/*
 * A process-wide registry of password provider instances keyed by their database id. It is filled
 * from the database on first use of the class. Unknown provider types are registered in the
 * database on request and then added to the registry. All instances are built through a
 * constructor that takes the int id.
 */
using System;
using System.Collections;
using System.Data.Common;

using GarlaZa.Core;
using GarlaZa.Core.Data;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class PasswordProviderHandler
	{
		private static object m_lockObj = new object();

		private static Hashtable m_passwordProvidersById;

		static PasswordProviderHandler()
		{
			m_passwordProvidersById = new Hashtable();

			LoadProvidersFromDatabase();
		}

		private static void LoadProvidersFromDatabase()
		{
			m_passwordProvidersById.Clear();

			using (DbDataReader dr = DatabaseHandler.GetReader("spGarlaZaGetPasswordProviders"))
			{
				while (dr.Read())
				{
					int passwordProviderID = dr.GetInt32(0);
					string typeName = dr.GetString(1);

					// The stored name is in the "FullName, AssemblyName" form built by
					// GetTypeName, which Type.GetType can resolve. Rows that cannot be resolved
					// are logged and skipped.
					Type type = Type.GetType(typeName);
					if (type != null)
					{
						if (type.IsSerializable)
						{
							m_passwordProvidersById.Add(passwordProviderID, Activator.CreateInstance(type, new object[] { passwordProviderID }));
						}
						else
						{
							LogHandler.WriteLogEntry(string.Format("Password Provider \"{0}\" is not marked as serializable and has therefore not been loaded.", typeName), LogEntryType.Warning);
						}
					}
					else
					{
						LogHandler.WriteLogEntry(string.Format("Password Provider \"{0}\" could not be found.", typeName), LogEntryType.Warning);
					}
				}
			}
		}

		public static PasswordProvider GetPasswordProvider(Type t)
		{
			// Checks the type before anything is written to the database.
			if (!t.IsSubclassOf(typeof(PasswordProvider)))
			{
				throw new ArgumentException("The supplied type must derive from PasswordProvider");
			}

			string fullName = GetTypeName(t);

			// Matches by comparing each item's TypeName with the name built by GetTypeName.
			lock (m_lockObj)
			{
				foreach (PasswordProvider item in m_passwordProvidersById.Values)
				{
					if (item.TypeName.Equals(fullName))
					{
						return item;
					}
				}
			}

			lock (m_lockObj)
			{
				// The stored procedure returns the id for this type name. The ContainsKey check
				// keeps Hashtable.Add from throwing if the id is already loaded.
				int passwordProviderID = Convert.ToInt32(DatabaseHandler.GetScalar("spGarlaZaAddPasswordProvider", fullName));

				if (!m_passwordProvidersById.ContainsKey(passwordProviderID))
				{
					m_passwordProvidersById.Add(passwordProviderID, Activator.CreateInstance(t, new object[] { passwordProviderID }));
				}

				return GetPasswordProvider(passwordProviderID);
			}
		}

		public static PasswordProvider GetPasswordProvider(int passwordProviderID)
		{
			// The Hashtable indexer returns null for an unknown id, so this returns null instead
			// of throwing.
			return m_passwordProvidersById[passwordProviderID] as PasswordProvider;
		}

		public static PasswordProvider[] SupportedPasswordProviders
		{
			get
			{
				// Copies the values into an array while holding the lock, so callers can enumerate
				// the result without holding it.
				lock (m_lockObj)
				{
					ICollection providerValues = m_passwordProvidersById.Values;
					PasswordProvider[] passwordProviders = new PasswordProvider[providerValues.Count];
					int passwordProviderIndex = 0;

					foreach (PasswordProvider item  in providerValues)
					{
						passwordProviders[passwordProviderIndex++] = item;
					}

					return passwordProviders;
				}
			}
		}

		private static string GetTypeName(Type t)
		{
			return string.Format("{0}, {1}", t.FullName, t.Assembly.GetName().Name);
		}
	}
}
