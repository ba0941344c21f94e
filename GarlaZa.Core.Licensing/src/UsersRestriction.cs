namespace GarlaZa.Core.Licensing
{
    /// <summary>
    /// Maximum number of users restriction used for license checking.
    /// </summary>
    public class UsersRestriction : Restriction
    {
        // Private state
        private int m_maxNumUsers;
        private LicenseEnvironmentInformationGetter m_infoDelegate;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsersRestriction"/> class.
        /// </summary>
        /// <param name="infoDelegate">The delegate responsible for fetching the
        /// current number of users in the envirnoment.</param>
        /// <param name="maxNumUsers">The maximum number of users.</param>
        public UsersRestriction(LicenseEnvironmentInformationGetter infoDelegate, int maxNumUsers)
        {
            // The delegate is called on every Validate, so the user count is read live rather than
            // fixed at construction.
            m_infoDelegate = infoDelegate;
            m_maxNumUsers = maxNumUsers;
        }

        /// <summary>
        /// Gets the maximum number of users.
        /// </summary>
        /// <value>The maximum number of users.</value>
        public int MaxUsers
        {
            get
            {
                return m_maxNumUsers;
            }
        }

        /// <summary>
        /// Clones (deep copy) the object to a new instance.
        /// </summary>
        /// <returns>The clone of the current instance.</returns>
        public override object Clone()
        {
            // The clone shares the same delegate, so both copies report the same live user count.
            return new UsersRestriction(m_infoDelegate, m_maxNumUsers);
        }

        /// <summary>
        /// Validates the restriction.
        /// </summary>
        /// <returns>If validation goes well, this returns null. If it fails,
        /// the failure is returned as a string.</returns>
        public override string Validate()
        {
            // The limit is inclusive: with a maximum of 10, a count of 10 passes and 11 fails.
            if (m_infoDelegate() > m_maxNumUsers)
            {
                return string.Format("The maximum number of users ({0}) has been exceeded.", m_maxNumUsers);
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
                return string.Format("User restriction on a maximum of {0} users.", m_maxNumUsers);
            }
        }
    }
}
