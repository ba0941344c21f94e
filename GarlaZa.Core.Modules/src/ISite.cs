/*
 * Declares a site: a read-only ID, a settable name, aliases and a culture.
 */
using System.Globalization;

namespace GarlaZa.Core.Modules
{
	public interface ISite
	{
		
		#region Eigenschaften

		int ID { get; }
		string Name { get; set; }
		SiteAliasCollection Alias { get; set; }
		CultureInfo Culture { get; set; }

		#endregion
	}
}
