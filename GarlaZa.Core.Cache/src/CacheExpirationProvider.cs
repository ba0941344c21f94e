/*
 * Turns two optional config settings into default expiration values for cache entries. Initialize
 * parses them once into fields. LookupCacheExpiration then derives an absolute deadline or a
 * sliding window from those fields on each call, always with Normal priority. A derived class can
 * override either step.
 */
using System;
using System.Collections.Specialized;
using System.Web.Caching;

namespace GarlaZa.Core.Cache
{
    /// <summary>
    /// Base provider used for configuring expiration for different
    /// objects in the cache.
    /// </summary>
    public class CacheExpirationProvider
    {
        /// <summary>
        /// Null means no absolute deadline; when set, each lookup adds it to the current time.
        /// </summary>
        private TimeSpan? m_defaultAbsoluteExpirationIncrement = null;
        private TimeSpan m_defaultSlidingExpiration = System.Web.Caching.Cache.NoSlidingExpiration;

        /// <summary>
        /// Generic configuration setting, allows the following settings:
        /// absoluteExpirationIncrement (TimeSpan): 
        /// slidingExpiration (TimeSpan):
        /// </summary>
        /// <param name="config"></param>
        public virtual void Initialize(NameValueCollection config)
        {
            string absoluteExpirationIncrement = config["absoluteExpirationIncrement"];
            TimeSpan outTimeSpan;
            // A value that TimeSpan.TryParse rejects is ignored and the default stays; for example
            // "00:05:00" gives five minutes.
            if (absoluteExpirationIncrement != null && TimeSpan.TryParse(absoluteExpirationIncrement, out outTimeSpan))
            {
                this.m_defaultAbsoluteExpirationIncrement = outTimeSpan;
            }

            string slidingExpiration = config["slidingExpiration"];
            // Tests presence, not validity: when both keys are present this throws even if one
            // fails to parse, and by then the absolute increment may already be stored.
            if (absoluteExpirationIncrement != null && slidingExpiration != null)
            {
                throw new System.ApplicationException("absoluteExpirationIncrement and slidingExpiration cannot both be set at the same time.");
            }
            if (slidingExpiration != null && TimeSpan.TryParse(slidingExpiration, out outTimeSpan))
            {
                this.m_defaultSlidingExpiration = outTimeSpan;
            }
        }

        /// <summary>
        /// Look up default expiration for cached object
        /// </summary>
        /// <returns></returns>
        public virtual void LookupCacheExpiration(object o, string[] cacheKey, out DateTime absoluteExpiration, out TimeSpan slidingExpiration, out CacheItemPriority priority)
        {
            if (this.m_defaultAbsoluteExpirationIncrement.HasValue)
            {
                // Uses local time; with an increment of 00:05:00 and a call at 12:00, the entry
                // expires at 12:05.
                absoluteExpiration = DateTime.Now.Add(this.m_defaultAbsoluteExpirationIncrement.Value);
            }
            else
            {
                absoluteExpiration = System.Web.Caching.Cache.NoAbsoluteExpiration;
            }

            slidingExpiration = this.m_defaultSlidingExpiration;
            priority = CacheItemPriority.Normal;
        }
    }
}
