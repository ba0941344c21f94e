/*
 * Exposes the configured security section and its optional password provider type name, which
 * defaults to an assembly-qualified name.
 */
using System.Configuration;

namespace GarlaZa.Security.Configuration
{
	public sealed class SecuritySection: System.Configuration.ConfigurationSection
	{

		public static SecuritySection Instance
		{
			get
			{
				// The as cast gives null if the section is absent or of another type.
				return ConfigurationManager.GetSection("torletia/garlaza.security") as SecuritySection;
			}
		}

		[ConfigurationProperty("defaultPasswordProviderType",IsRequired = false, DefaultValue = "GarlaZa.Security.CleartextPasswordProvider, GarlaZa.Security")]
		public string DefaultPasswordProviderType
		{
			get
			{
				return (string)this["defaultPasswordProviderType"];
			}
		}
	}
}
