namespace GarlaZa.Core.Licensing
{
    using System;
    using System.Collections;

    /// <summary>
    /// Class representing a product license definition.
    /// </summary>
    public class ProductLicense
    {
        // Private state
        private string m_name;
        private DateTime m_expires;
        private Hashtable m_licensedAssemblies;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductLicense"/> class.
        /// </summary>
        /// <param name="name">The name of the product.</param>
        /// <param name="expires">The expiration date/time stamp.</param>
        /// <param name="licensedAssemblies">The collection of licensed assemblies.</param>
        internal ProductLicense(string name, DateTime expires, Hashtable licensedAssemblies)
        {
            m_name = name;
            m_expires = expires;
            m_licensedAssemblies = licensedAssemblies;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Gets the expiration date/time stamp.
        /// </summary>
        /// <value>The expiration date/time stamp.</value>
        public DateTime Expires
        {
            get
            {
                return m_expires;
            }
        }

        /// <summary>
        /// Gets the licensed assemblies.
        /// </summary>
        /// <value>The licensed assemblies.</value>
        public LicensedAssembly[] LicensedAssemblies
        {
            get
            {
                // A fresh array is built on each call, so callers cannot change the internal table
                // through it.
                LicensedAssembly[] assemblies = new LicensedAssembly[m_licensedAssemblies.Count];
                m_licensedAssemblies.Values.CopyTo(assemblies, 0);
                return assemblies;
            }
        }

        /// <summary>
        /// Validates the product against the specified type.
        /// </summary>
        /// <param name="licensedType">Type of the licensed.</param>
        public void Validate(Type licensedType)
        {
            // Only the simple assembly name is matched; version and public key token play no part.
            Validate(licensedType.Assembly.GetName().Name);
        }

        /// <summary>
        /// Validates the specified assembly name.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        public void Validate(string assemblyName)
        {
            // MinValue means the product has no expiry date. Otherwise the check is against
            // today's date, so the product stays valid through its expiry day.
            if (Expires != DateTime.MinValue)
            {
                if (DateTime.Today > Expires)
                {
                    throw new LicenseException(string.Format("The expiry date '{0}' for product '{1}' has passed.",
                        Expires, Name));
                }
            }

            LicensedAssembly licensedAssembly = (LicensedAssembly)m_licensedAssemblies[assemblyName];
            // The Hashtable indexer returns null for a missing key, which is how unlicensed
            // assemblies are detected.
            if (licensedAssembly == null)
            {
                throw new LicenseException(string.Format("'{0}' is not a licensed assembly.",
                    assemblyName));
            }
            if (licensedAssembly.Expires != DateTime.MinValue)
            {
                if (DateTime.Today > licensedAssembly.Expires)
                {
                    throw new LicenseException(string.Format("The expiry date '{0}' for assembly '{1}' has passed.",
                        licensedAssembly.Expires, licensedAssembly.AssemblyName));
                }
            }
        }

        /// <summary>
        /// Determines whether the specified licensed type is licensed.
        /// </summary>
        /// <param name="licensedType">Type of the licensed.</param>
        /// <returns>
        /// 	<c>true</c> if the specified licensed type is licensed; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLicensed(Type licensedType)
        {
            // This runs the same checks as Validate(string) but returns false instead of throwing.
            if (Expires != DateTime.MinValue)
            {
                if (DateTime.Today > Expires)
                {
                    return false;
                }
            }

            string assemblyName = licensedType.Assembly.GetName().Name;

            LicensedAssembly licensedAssembly = (LicensedAssembly)m_licensedAssemblies[assemblyName];
            if (licensedAssembly == null)
            {
                return false;
            }

            if (licensedAssembly.Expires != DateTime.MinValue)
            {
                if (DateTime.Today > licensedAssembly.Expires)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
