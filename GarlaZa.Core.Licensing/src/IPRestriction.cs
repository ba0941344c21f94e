namespace GarlaZa.Core.Licensing
{
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// IP-address restriction used for license checking.
    /// </summary>
    public sealed class IpRestriction : Restriction
    {
        // Private state
        private static IList<string> m_ipAddresses;
        private string m_ipAddress;

        // Static constructor
        static IpRestriction()
        {
            m_ipAddresses = new List<string>();

            // Attempt to get the IP address
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress[] ipAddresses = hostEntry.AddressList;
            m_ipAddresses.Clear();
            foreach (IPAddress ip in ipAddresses)
            {
                // Addresses are kept in their IPAddress.ToString form, so the license must use the
                // same textual form, for example no leading zeros in IPv4.
                m_ipAddresses.Add(ip.ToString());
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IpRestriction"/> class.
        /// </summary>
        /// <param name="ipAddress">The IP-address.</param>
        public IpRestriction(string ipAddress)
        {
            m_ipAddress = ipAddress;
        }

        /// <summary>
        /// Gets the IP-address.
        /// </summary>
        /// <value>The IP-address.</value>
        public string IPAddress
        {
            get
            {
                return m_ipAddress;
            }
        }

        /// <summary>
        /// Clones (deep copy) the object to a new instance.
        /// </summary>
        /// <returns>The clone of the current instance.</returns>
        public override object Clone()
        {
            return new IpRestriction(m_ipAddress);
        }

        /// <summary>
        /// Validates the restriction.
        /// </summary>
        /// <returns>If validation goes well, this returns null. If it fails,
        /// the failure is returned as a string.</returns>
        public override string Validate()
        {
            // This is an exact string comparison against the startup address list, not a subnet or
            // range match.
            if (m_ipAddresses.Contains(m_ipAddress))
            {
                return null;
            }
            else
            {
                return string.Format("The IP-address {0} could not be found on this machine.", m_ipAddress);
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
                return string.Format("IP-address restriction that requires {0} to be configured on the machine.", m_ipAddress);
            }
        }
    }
}
