using System.Configuration;

namespace GarlaZa.Core.Cache.Configuration
{
    /// <summary>
    /// Configuration setting section for the cache configuration
    /// </summary>
    public sealed class CacheSection : ConfigurationSection
    {
        /// <summary>
        /// The current instance of the cache configuration section
        /// </summary>
        public static CacheSection Instance
        {
            get
            {
                // Returns null when the section is absent or has another type, and the handler
                // then falls back to the default provider.
                return ConfigurationManager.GetSection("torletia/garlaza.core.cache") as CacheSection;
            }
        }


        /// <summary>
        /// Property containing the CacheExpirationProvider settings element
        /// </summary>
        [ConfigurationProperty("cacheExpirationProvider", IsRequired = false)]
        public ProviderSettings CacheExpirationProvider
        {
            // The Type of this element must be a name that Type.GetType can resolve.
            get { return (ProviderSettings)this["cacheExpirationProvider"]; }
        }
    }
}
