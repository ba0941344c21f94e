namespace GarlaZa.Services.Replication.Shared
{
	using System.Collections;


	/// <summary>
	/// The replicated sections of this subscriber: section name to folder (without a trailing
	/// separator), filled from Replication.config at start-up.
	/// </summary>
	public class SectionSettings
	{
		private static Hashtable m_sections = Hashtable.Synchronized(new Hashtable());

		public static Hashtable Sections
		{
			get { return m_sections; }
		}

		/// <summary>
		/// The folder of the section, or null if this subscriber does not replicate it.
		/// </summary>
		public static string GetSectionPath(string section)
		{
			return (string)m_sections[section];
		}
	}
}
