namespace GarlaZa.Core.Licensing
{
    using System;

    /// <summary>
    /// Time restriction used for license checking.
    /// </summary>
    public class TimeRestriction : Restriction
    {
        // Private state
        private DateTime m_expires;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRestriction"/> class.
        /// </summary>
        /// <param name="expires">The expiration date of the license.</param>
        public TimeRestriction(DateTime expires)
        {
            // The value is kept as given, including any time of day; Validate compares it against
            // today's date only.
            m_expires = expires;
        }

        /// <summary>
        /// Gets the expiration date.
        /// </summary>
        /// <value>The expiration date.</value>
        public DateTime Expires
        {
            get
            {
                return m_expires;
            }
        }

        /// <summary>
        /// Clones (deep copy) the object to a new instance.
        /// </summary>
        /// <returns>The clone of the current instance.</returns>
        public override object Clone()
        {
            return new TimeRestriction(m_expires);
        }

        /// <summary>
        /// Validates the restriction.
        /// </summary>
        /// <returns>If validation goes well, this returns null. If it fails,
        /// the failure is returned as a string.</returns>
        public override string Validate()
        {
            // DateTime.Today carries no time part, so a license expiring on a given day still
            // validates through that whole day and fails from the next midnight.
            if (DateTime.Today > m_expires)
            {
                return String.Format("expiration date '{0}' has expired.", m_expires.ToShortDateString());
            }
            return null;
        }

        /// <summary>
        /// Gets the restriction description.
        /// </summary>
        /// <value>The restriction description.</value>
        public override string Description
        {
            get
            {
                return String.Format("Time restriction that expires {0}", m_expires.ToShortDateString());
            }
        }
    }
}
