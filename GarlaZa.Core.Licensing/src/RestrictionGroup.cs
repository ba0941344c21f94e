namespace GarlaZa.Core.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Restriction group that is a named subset of restrictions with a
    /// logically operation applied to its content.
    /// </summary>
    public sealed class RestrictionGroup
    {
        // Private state
        private RestrictionCondition m_condition;
        private Restriction[] m_restrictions;
        private string m_failureCauses = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestrictionGroup"/> class.
        /// </summary>
        /// <param name="restrictions">The restrictions as a <see cref="IList&lt;Restriction&gt;"/> collection.</param>
        /// <param name="condition">The logically binary operator that is used on the <see cref="Restriction"/>
        /// collection in this instance.</param>
        public RestrictionGroup(IList<Restriction> restrictions, RestrictionCondition condition)
        {
            // Copying the list means later changes to the caller's list do not alter the group.
            m_restrictions = new Restriction[restrictions.Count];
            restrictions.CopyTo(m_restrictions, 0);
            m_condition = condition;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RestrictionGroup"/> class.
        /// </summary>
        /// <param name="restrictions">The restrictions as an array.</param>
        /// <param name="condition">The logically binary operator that is used on the <see cref="Restriction"/>
        /// collection in this instance.</param>
        public RestrictionGroup(Restriction[] restrictions, RestrictionCondition condition)
        {
            // This overload keeps the caller's array itself, not a copy.
            m_restrictions = restrictions;
            m_condition = condition;
        }

        /// <summary>
        /// Gets the restrictions.
        /// </summary>
        /// <value>The restrictions as an array.</value>
        public Restriction[] Restrictions
        {
            get
            {
                return m_restrictions;
            }
        }

        /// <summary>
        /// Validates this instance. 
        /// </summary>
        /// <returns><c>True</c> if validation succeeds.</returns>
        /// <example>
        /// Let's examine the two binary operators in context with a single restriction.
        /// For instance, an ALL-group consisting of only one <see cref="IpRestriction"/> can be
        /// demonstrated as:
        /// <code>
        /// // Validate the IP-address another way (other than using the restricted RestrictionGroup API)
        /// bool isOk = new IpRestriction("127.0.0.1").Validate() == null;
        ///
        /// // Validate the IP-address through a restriction group
        /// RestrictionGroup containerAll = new RestrictionGroup(new Restriction[] { new IpRestriction("127.0.0.1"), }, RestrictionCondition.ALL);
        /// bool containerIsOk = containerAll.Validate();
        ///
        /// // Check the results (ALL-group on single restriction is equal to single)
        /// Console.WriteLine("Is okay by direct call to restriction = {0}", isOk);
        /// Console.WriteLine("Is okay by 'ALL' container = {0}", containerIsOk);
        /// </code>
        /// Now a similar check using an ANY-group:
        /// <code>
        /// // Validate the IP-address another way (other than using the restricted RestrictionGroup API)
        /// bool isOk = new IpRestriction("127.0.0.1").Validate() == null;
        ///
        /// // Validate the IP-address through a restriction group
        /// RestrictionGroup containerAny = new RestrictionGroup(new Restriction[] { new IpRestriction("127.0.0.1"), }, RestrictionCondition.ANY);
        /// bool containerIsOk = containerAny.Validate();
        ///
        /// // Check the results (ANY-group on single restriction is equal to single as well)
        /// Console.WriteLine("Is okay by direct call to restriction = {0}", isOk);
        /// Console.WriteLine("Is okay by 'ANY' container = {0}", containerIsOk);
        /// </code>
        /// Above, the logically equal operation using a <see cref="IList&lt;Restriction&gt;"/> would look like this:
        /// <code>
        /// IList&lt;Restriction&gt; restrictions = new List&lt;Restriction&gt;();
        /// restrictions.Add(new IpRestriction("127.0.0.1"));
        /// RestrictionGroup container = new RestrictionGroup(restrictions, RestrictionCondition.ALL);
        /// bool isOk = container.Validate();
        /// </code>
        /// </example>
        public bool Validate()
        {
            StringBuilder failures = new StringBuilder();
            bool retval = false;
            // ALL starts true and stops at the first failure; ANY starts false and stops at the
            // first success. An empty ALL group therefore passes and an empty ANY group fails.
            if (m_condition == RestrictionCondition.ALL)
            {
                retval = true;
            }
            foreach (Restriction restriction in m_restrictions)
            {
                if (m_condition == RestrictionCondition.ALL)
                {
                    string validationResult = restriction.Validate();
                    if (validationResult != null)
                    {
                        failures.Append(validationResult).Append(Environment.NewLine);
                        // Only the failing restriction's message is recorded, because ALL stops at
                        // the first failure.
                        m_failureCauses = failures.ToString().Trim();
                        return false;
                    }
                }
                else if (m_condition == RestrictionCondition.ANY)
                {
                    string validationResult = restriction.Validate();
                    if (validationResult == null)
                    {
                        // On success the previous FailureCause is left unchanged; it is not
                        // cleared.
                        return true;
                    }
                    else
                    {
                        failures.Append(validationResult).Append(Environment.NewLine);
                    }
                }
                else
                {
                    // An unknown condition fails at once, before any restriction is checked, and
                    // leaves FailureCause unchanged.
                    return false;
                }
            }
            // For ANY this holds every restriction's message, one per line, with the trailing
            // newline trimmed.
            m_failureCauses = failures.ToString().Trim();
            return retval;
        }

        /// <summary>
        /// Gets the failure cause.
        /// </summary>
        /// <value>The failure cause.</value>
        public string FailureCause
        {
            get
            {
                return m_failureCauses;
            }
        }
    }
}
