using System.Globalization;

namespace GarlaZa.Core
{
	/// <summary>
	/// Represents a site in GarlaZa. Each node should only have one site, but many
	/// nodes may run under the same site. Sites are used to separate data logically,
	/// within the same data node.
	/// </summary>
	[System.Serializable()]
	public class Site : GarlaZa.Core.Cache.ICacheable, GarlaZa.Core.Modules.ISite
	{
		private int m_id;
		private string m_name;
		private GarlaZa.Core.Modules.SiteAliasCollection m_alias;
		private System.Globalization.CultureInfo m_culture;
		private string[] m_cacheKey;

		/// <summary>
		/// Creates an instance of the Site class.
		/// </summary>
		public Site(string name, CultureInfo culture, GarlaZa.Core.Modules.SiteAliasCollection alias) : this(-1, name, culture, alias)
		{
		}

		/// <summary>
		/// Used internally only!
		/// </summary>
		protected internal Site(int id, string name, CultureInfo culture, GarlaZa.Core.Modules.SiteAliasCollection alias)
		{
			m_id = id;
			m_name = name;
			m_culture = culture;
			m_alias = alias;
			// The key is fixed at construction from the id and matches the key SiteHandler.GetSite
			// uses.
			m_cacheKey = new string[] { "GarlaZa", "Site", id.ToString() };
		}

		/// <summary>
		/// Used internally only!
		/// </summary>
		protected internal Site()
		{
		}

		/// <summary>
		/// Represents the unique identifier of the site.
		/// </summary>
		public int ID
		{
			get
			{
				return m_id;
			}
		}

		/// <summary>
		/// Name of the site.
		/// </summary>
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		/// <summary>
		/// Culture of the site.
		/// </summary>
		public CultureInfo Culture
		{
			get
			{
				return m_culture;
			}
			set
			{
				m_culture = value;
			}
		}

		/// <summary>
		/// Alias of the site.
		/// </summary>
		public GarlaZa.Core.Modules.SiteAliasCollection Alias
		{
			get
			{
				return m_alias;
			}
			set
			{
				m_alias = value;
			}
		}

		#region ICacheable Members

		/// <summary>
		/// For a site built with id -1 this key ends in "-1" and does not change after insert.
		/// </summary>
		public string[] CacheKey
		{
			get
			{
				return m_cacheKey;
			}
		}

		#endregion
	}
}
