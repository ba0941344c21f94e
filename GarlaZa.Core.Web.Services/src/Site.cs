/*
 * Carries a site's id, name, culture and domain aliases across the web service as XML, filled by
 * SiteService.ConvertSite.
 */
using System.Xml.Serialization;

namespace GarlaZa.Core.Web.Services {
	/// <summary>
	/// Site representation.
	/// </summary>
	[XmlRoot(Namespace="http://vendor.example/GarlaZa")]
	public class Site {
		private int m_id;
		private string m_name;
		/// <summary>
		/// Each entry is one domain address; the array reference is kept as given, not copied.
		/// </summary>
		private string[] m_alias;
		/// <summary>
		/// Holds the full culture name from CultureInfo.Name, such as "en-US", whereas User carries
		/// only the two-letter language.
		/// </summary>
		private string m_culture;

		/// <summary>
		/// Creates a new empty instance of Site.
		/// </summary>
		public Site() {
		}

		/// <summary>
		/// Internal, so only this assembly builds populated sites; clients use the empty
		/// constructor and the setters.
		/// </summary>
		internal Site(int id, string name, string culture, string[] alias) {
			m_id = id;
			m_name = name;
			m_culture = culture;
			m_alias = alias;
		}

		/// <summary>
		/// Gets or sets the ID of the site. Use when building a Site object to send to the update or delete services.
		/// </summary>
		[XmlElement(DataType="int", IsNullable=false)]
		public int ID {
			get {
				return m_id;
			}
			set {
				m_id = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the name of the site.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string Name {
			get {
				return m_name;
			}
			set {
				m_name = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the culture of the site.
		/// </summary>
		[XmlElement(DataType="string", IsNullable=false)]
		public string Culture {
			get {
				return m_culture;
			}
			set {
				m_culture = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the domain aliases for the site.
		/// </summary>
		[XmlElement(IsNullable=false)]
		public string[] Alias {
			get {
				return m_alias;
			}
			set {
				m_alias = value;
			}
		}
	}
}
