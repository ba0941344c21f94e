using System;
using System.Data.Common;

namespace GarlaZa.Core.Data
{
	/// <summary>
	/// Entity provider that may be used for wrapping an existing entity layer
	/// into a format that GarlaZa understands.
	/// </summary>
	public class SiteEntityProvider : IEntityProvider
	{
		private static SiteEntityProvider m_siteEntityProvider;

		/// <summary>
		/// Creates (if necessary) an instance of the SiteEntityProvider class, and returns a reference to this object.
		/// </summary>
		/// <returns>A SiteEntityProvider object instance.</returns>
		public static IEntityProvider GetProviderInstance()
		{
			if (m_siteEntityProvider == null)
			{
				m_siteEntityProvider = new SiteEntityProvider();
			}
			return m_siteEntityProvider;
		}

		#region IEntityProvider Members

		/// <summary>
		/// Given a type and a DbDataReader object, constructs the specified entity.
		/// </summary>
		/// <param name="reader">Open DbDataReader object containing entity information.</param>
		/// <param name="type">Type of entity to be constructed.</param>
		/// <returns>A new instance of the GarlaZa entity.</returns>
		public object GetEntityInstance(Type type, DbDataReader reader)
		{
			if (type == typeof(GarlaZa.Core.Site))
			{
				return ConstructSite(reader);
			}
			else
			{
				throw new NotSupportedException("The specified type does not exist.");
			}
		}

		public object GetEntityInstance(Type type, int id)
		{
			if (type == typeof(GarlaZa.Core.Site))
			{
				return GarlaZa.Core.SiteHandler.GetSite(id);
			}
			else
			{
				throw new NotSupportedException("The specified type does not exist.");
			}
		}
		#endregion

		/// <summary>
		/// Expects id, name and culture name in columns 0, 1 and 2. The culture is trimmed because
		/// fixed-width columns are padded.
		/// </summary>
		private GarlaZa.Core.Site ConstructSite(DbDataReader reader)
		{
			int id = reader.GetInt32(0);
			string name = reader.GetString(1);
			string culture = reader.GetString(2).Trim();

			// Aliases are left null; callers that iterate over Alias need them set some other way.
			return new GarlaZa.Core.Site(id, name, new System.Globalization.CultureInfo(culture), null);
		}
	}
}
