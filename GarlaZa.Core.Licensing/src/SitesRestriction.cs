/*
 * Limits the number of sites: a supplied delegate reports the current count, and Validate returns
 * a failure message when that count exceeds the fixed maximum, or null when it does not.
 */
namespace GarlaZa.Core.Licensing
{
	public class SitesRestriction : Restriction
	{
		private int m_maxNumSites;
		LicenseEnvironmentInformationGetter m_infoDelegate;

		public SitesRestriction(LicenseEnvironmentInformationGetter infoDelegate, 
			int maxNumSites)
		{
			m_infoDelegate = infoDelegate;
			m_maxNumSites = maxNumSites;
		}

		public int MaxSites
		{
			get
			{
				return m_maxNumSites;
			}
		}

		#region Restriction Members

		public override object Clone()
		{
			return new SitesRestriction(m_infoDelegate, m_maxNumSites);
		}

		public override string Validate()
		{
			// The delegate is called again on every validation. A count equal to the maximum
			// passes: with a maximum of 3, a count of 3 returns null and a count of 4 fails.
			if (m_infoDelegate() > m_maxNumSites)
			{
				return string.Format("The maximum number of sites ({0}) has been exceeded.", 
					m_maxNumSites);
			}
			return null;
		}

		public override string Description
		{
			get
			{
				return string.Format(
					"Site restriction on a maximum of {0} sites.", m_maxNumSites);
			}
		}

		#endregion
	}
}
