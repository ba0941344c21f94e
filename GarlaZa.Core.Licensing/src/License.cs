using System;
using System.Collections;
using System.Management;
using System.Collections.Generic;

namespace GarlaZa.Core.Licensing
{
	/// <summary>
	/// Represents a license containing one or more ProductLicenses
	/// </summary>
	public class License : IDisposable
	{
		private string						m_issuedTo;
		private DateTime					m_issued;
		private string[]                    m_ipRestrictions;
        private string[]                    m_macRestrictions;
		private SitesRestriction			m_sitesRestriction;
		private UsersRestriction			m_usersRestriction;
		private TimeRestriction				m_timeRestriction;
        private Hashtable                   m_licensedAssemblies = new Hashtable();
        private Dictionary<string, ProductLicense> m_products = new Dictionary<string, ProductLicense>();
        private IList<RestrictionGroup>	    m_restrictionGroups;



		internal License(string issuedTo, DateTime issued, IList<RestrictionGroup> restrictionGroups, IList<ProductLicense> products)
		{
			m_issuedTo = issuedTo;
			m_issued = issued;
			m_restrictionGroups = restrictionGroups;
            foreach (ProductLicense product in products)
            {
                // Product names must be unique, because Dictionary.Add throws ArgumentException on
                // a duplicate name.
                m_products.Add(product.Name, product);   
            }
			Init();
		}

		private void Init()
		{
            m_licensedAssemblies.Clear();
            foreach (ProductLicense p in m_products.Values)
            {
                foreach (LicensedAssembly la in p.LicensedAssemblies)
                {
                    // If two products list the same assembly name, the product enumerated later
                    // wins the entry without an error.
                    m_licensedAssemblies[la.AssemblyName] = p;
                }  
            }

			ArrayList ips = new ArrayList();
			ArrayList macs = new ArrayList();
			foreach (RestrictionGroup g in m_restrictionGroups)
			{
				foreach (Restriction r in g.Restrictions)
				{
					// When a license holds several sites, users or time restrictions, only the
					// last one found is kept. IP and MAC restrictions are all collected instead.
					if (r is SitesRestriction)
					{
						m_sitesRestriction = (SitesRestriction) r;
					}
					else if (r is UsersRestriction)
					{
						m_usersRestriction = (UsersRestriction) r;
					}
					else if (r is TimeRestriction)
					{
						m_timeRestriction = (TimeRestriction) r;
					}
					else if (r is IpRestriction)
					{
						ips.Add(((IpRestriction) r).IPAddress);
					}
					else if (r is MacRestriction)
					{
						macs.Add(((MacRestriction) r).MACAddress);
					}

				}
			}
			// The arrays are always built, so IPRestrictions and MACRestrictions return an empty
			// array rather than null when there are no such restrictions.
			m_ipRestrictions = (string[]) ips.ToArray(typeof(string));
			m_macRestrictions = (string[]) macs.ToArray(typeof(string));
		}

		/// <summary>
		/// Whom the license is issued to
		/// </summary>
		public string IssuedTo
		{
			get
			{
				return m_issuedTo;
			}
		}

		/// <summary>
		/// The date the license was issued
		/// </summary>
		public DateTime Issued
		{
			get
			{
				return m_issued;
			}
		}

		/// <summary>
		/// The maximum number of sites for the license
		/// </summary>
		public int MaxNumSites
		{
			get
			{
				// A value of zero means no sites restriction was found, not a limit of zero sites.
				if (m_sitesRestriction == null)
				{
					return 0;
				}
				return m_sitesRestriction.MaxSites;
			}
		}

		/// <summary>
		/// The expiry date for the license
		/// </summary>
		public DateTime Expires
		{
			get
			{
				// DateTime.MinValue marks a license with no time restriction. Validate(string)
				// skips the expiry check in that case.
				if (m_timeRestriction == null)
				{
					return DateTime.MinValue;
				}
				return m_timeRestriction.Expires;
			}
		}


		/// <summary>
		/// The maximum number of users for the license
		/// </summary>
		public int MaxNumUsers
		{
			get
			{
				if (m_usersRestriction == null)
				{
					return 0;
				}
				return m_usersRestriction.MaxUsers;
			}
		}

        /// <summary>
        /// The products licensed within this license
        /// </summary>
        public ProductLicense[] Products
        {
            get 
            {
                ProductLicense[] pls = new ProductLicense[m_products.Count];
                m_products.Values.CopyTo(pls, 0);
                return pls;   
            }
        }

		/// <summary>
		/// All the IP address restrictions
		/// </summary>
		public string[] IPRestrictions
		{
			get
			{
				return m_ipRestrictions;
			}
		}

        /// <summary>
        /// All the MAC address restrictions
        /// </summary>
        public string[] MACRestrictions
        {
            get
            {
                return m_macRestrictions;
            }
        }

        public ProductLicense GetProductLicense(string uniqueName)
        {
            // Throws KeyNotFoundException for an unknown name instead of returning null.
            return m_products[uniqueName];
        }

        /// <summary>
		/// Validates the license
		/// </summary>
		public void Validate()
		{
			foreach (RestrictionGroup rg in m_restrictionGroups)
			{
				if (!rg.Validate())
				{
					throw new LicenseException("Failed to validate license because: " + rg.FailureCause);
				}
			}
		}

        public void Validate(Type licensedType)
        {
            Validate(licensedType.Assembly.GetName().Name);
        }

        /// <summary>
        /// This checks only the license expiry and the product that owns the assembly. The
        /// restriction groups are checked by Validate() with no arguments.
        /// </summary>
        public void Validate(string assemblyName)
        {
            if (Expires != DateTime.MinValue)
            {
                // if this license has expired, fail
                if (DateTime.Today > Expires)
                {
                    throw new LicenseException(string.Format("The expiry date '{0}' for the license has passed.",
                                                             Expires));
                }
                
            }

            // Hashtable returns null for a missing key, so an unknown assembly ends in the
            // exception below rather than a lookup error.
            ProductLicense p = (ProductLicense) m_licensedAssemblies[assemblyName];
            if (p == null)
            {
                throw new LicenseException(
                    string.Format("There is no product license for the assembly '{0}'", assemblyName));
            }

            p.Validate(assemblyName);
        }

        /// <summary>
        /// Determines if a given type is licensed in this license
        /// </summary>
        /// <param name="licensedType">The type to examine</param>
        /// <returns>
        /// True if the type is licensed, false if it is not
        /// </returns>
        public bool IsLicensed(Type licensedType)
        {
            // Types are matched by the simple assembly name, without version or culture.
            string assemblyName = licensedType.Assembly.GetName().Name;

            ProductLicense p = (ProductLicense)m_licensedAssemblies[assemblyName];
            if (p != null)
            {
                return p.IsLicensed(licensedType);
            }
            return false;
        }

		#region IDisposable Members

		public void Dispose()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
