namespace GarlaZa.Core.Licensing
{
    using System.Collections.Generic;
    using System.Management;

    /// <summary>
    /// MAC-address restriction used for license checking.
    /// </summary>
    public class MacRestriction : Restriction
    {
        // Private state
        static private IList<string> m_macAddresses;
        private string m_macAddress;

        /// <summary>
        /// The adapter list is read once per process, so adapters added or enabled later are not
        /// seen until restart.
        /// </summary>
        static MacRestriction()
        {
            m_macAddresses = new List<string>();
            SelectQuery selectQuery = new SelectQuery("Win32_NetworkAdapterConfiguration", "IPEnabled='TRUE'");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(selectQuery);
            foreach (ManagementObject objCN in searcher.Get())
            {
                // Addresses are stored in upper case so that the case-insensitive match in
                // Validate works against the normalized value from the constructor.
                m_macAddresses.Add(objCN.GetPropertyValue("MACAddress").ToString().ToUpper());
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MacRestriction"/> class.
        /// </summary>
        /// <param name="macAddress">The MAC-address.</param>
        public MacRestriction(string macAddress)
        {
            // Remove the dash, add the colon.
            m_macAddress = macAddress.Replace('-', ':').ToUpper();
        }

        /// <summary>
        /// Gets the MAC-address.
        /// </summary>
        /// <value>The MAC-address.</value>
        public string MACAddress
        {
            get
            {
                return m_macAddress;
            }
        }

        /// <summary>
        /// Clones (deep copy) the object to a new instance.
        /// </summary>
        /// <returns>The clone of the current instance.</returns>
        public override object Clone()
        {
            return new MacRestriction(m_macAddress);
        }

        /// <summary>
        /// Validates the restriction.
        /// </summary>
        /// <returns>If validation goes well, this returns null. If it fails,
        /// the failure is returned as a string.</returns>
        public override string Validate()
        {
            // Only an exact string match counts; a license address without separators or with
            // other spacing never matches.
            if (m_macAddresses.Contains(m_macAddress))
            {
                return null;
            }
            else
            {
                return string.Format("The MAC address {0} could not be found on this machine.", m_macAddress);
            }
        }

        /// <summary>
        /// Gets the restriction description.
        /// </summary>
        /// <value>The restriction description.</value>
        public override string Description
        {
            get
            {
                return string.Format("MAC address restriction that requires {0} to be on the local machine.", m_macAddress);
            }
        }
    }
}
