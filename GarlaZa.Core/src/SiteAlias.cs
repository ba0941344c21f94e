namespace GarlaZa.Core
{
	/// <summary>
	/// Represents a site alias. A site may have multiple unique site aliases.
	/// </summary>
	[System.Serializable()]
	public class SiteAlias : GarlaZa.Core.Modules.ISiteAlias
	{
		private string m_address;
		private int m_id;

		/// <summary>
		/// Constructs an instance of the SiteAlias class.
		/// </summary>
		/// <param name="domainAddress">The domain of the site.</param>
		public SiteAlias(string domainAddress)
		{
			// Lower case computers and most web servers respect this
			m_address = domainAddress.ToLower();
		}

		/// <summary>
		/// Used internally only!
		/// </summary>
		protected internal SiteAlias()
		{
		}

		/// <summary>
		/// Represents the unique identifier of a site alias.
		/// </summary>
		public virtual int ID
		{
			get
			{
				return m_id;
			}
		}

		/// <summary>
		/// Represents the domain address of the site alias.
		/// </summary>
		public string DomainAddress
		{
			get
			{
				return m_address;
			}
		}
	}
}
