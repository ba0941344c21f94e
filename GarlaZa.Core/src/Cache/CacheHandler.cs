/*
 * Wraps the ASP.NET application cache behind static methods that build string keys from a
 * CacheType prefix and a list of parameters, so callers can store, read and remove entries without
 * spelling out keys. InitializeCache must run first, inside a request, because it captures
 * HttpContext.Current.Cache into the shared static field that every other method uses. All typed
 * stores go through the private SetCachedObject overload into AddCache, reads go through GetCache,
 * and removals go through RemoveCache. RemoveCache reports each removal to
 * Settings.ModuleContext.OnRemoveCache.
 */
using System;
using System.Web.Caching;
using System.Web;

namespace GarlaZa.Core.Cache
{
	public class CacheHandler
	{
		#region Fields
        /// <summary>
        /// Shared by every caller of this static class; it stays null until InitializeCache runs,
        /// so any cache call made before that throws a NullReferenceException.
        /// </summary>
        static System.Web.Caching.Cache m_cache;
        /// <summary>
        /// InitializeCache resets this to zero, and only the two private helpers below change it;
        /// CacheSize exposes it read-only.
        /// </summary>
        static long m_cacheSize; // In bytes
		#endregion

		#region Constructors
		/// <summary>
		/// Internal and empty: every member is static, so an instance carries no state of its own.
		/// </summary>
		internal CacheHandler()
		{
		}
		#endregion

		#region Methods
        #region Intialize cacheHandler
        /// <summary>
        /// Initialize the cachehandler
        /// </summary>
        internal static void InitializeCache()
        {
            // Needs a current HTTP request; outside one, HttpContext.Current is null and this line
            // throws.
            m_cache = HttpContext.Current.Cache;
            m_cacheSize = 0;
        }
        #endregion

        #region Cache handling functions
        #region Properties
        public static long CacheSize
        {
            get { return m_cacheSize; }
        }
        #endregion
		
        #region Private Manage cachesize
        private static void IncrementCacheSize(long inc)
        {
            m_cacheSize += inc;
        }

        private static void DecrementCacheSize(long dec)
        {
            m_cacheSize -= dec;
        }
        #endregion

        #region SetCachedObject overloads
        public static void SetCachedObject(string key, int seconds, object o)
        {
            // Uses the key exactly as given, with no CacheType prefix, so it pairs with the string
            // overloads of GetCachedObject and RemoveCachedObject. The expiry is absolute, that
            // many seconds from now, and TimeSpan.Zero equals NoSlidingExpiration.
            AddCache(key, o, DateTime.Now.AddSeconds(seconds), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Normal);
        }

        public static void SetCachedObject(CacheType type, int seconds, object o, params object[] param)
        {
            // Seconds become an absolute time now: for example, 60 makes an entry that expires one
            // minute after this call, however often it is read in between.
            DateTime expiry = DateTime.Now.AddSeconds(seconds);
            SetCachedObject(type, expiry, o, param);
        }

        public static void SetCachedObject(CacheType type, int seconds, CacheItemPriority priority, object o, params object[] param)
        {
            DateTime expiry = DateTime.Now.AddSeconds(seconds);
            SetCachedObject(type, expiry, priority, o, param);
        }

        public static void SetCachedObject(CacheType type, DateTime absoluteExpiration, object o, params object[] param)
        {
            // Absolute overloads pass NoSlidingExpiration and sliding overloads pass
            // NoAbsoluteExpiration, because the ASP.NET cache rejects an entry that sets both.
            SetCachedObject(type, absoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, o, param);
        }

        public static void SetCachedObject(CacheType type, DateTime absoluteExpiration, CacheItemPriority priority, object o, params object[] param)
        {
            SetCachedObject(type, absoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, priority, o, param);
        }

        public static void SetCachedObject(CacheType type, TimeSpan slidingExpiration, object o, params object[] param)
        {
            // A sliding expiry restarts on each read. For example, ten minutes means the entry is
            // dropped only after ten minutes pass without a read.
            SetCachedObject(type, System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration, CacheItemPriority.Normal, o, param);
        }

        public static void SetCachedObject(CacheType type, TimeSpan slidingExpiration, CacheItemPriority priority, object o, params object[] param)
        {
            SetCachedObject(type, System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration, priority, o, param);
        }
        #endregion

        /// <summary>
        /// All typed overloads end here: a null object is refused, the key is derived from the
        /// parameters, and the entry is inserted under the prefix for the given type.
        /// </summary>
        private static void SetCachedObject(CacheType type, DateTime expiry, TimeSpan slidingExpiry, CacheItemPriority priority, object o, params object[] param)
        {
            // Null is refused with an ArgumentException naming o; a stored null could not be told
            // apart from a miss anyway, since GetCache returns null for an absent key.
            if (o == null)
            {
                throw (new ArgumentException("The object can not be null.", "o"));
            }

            string key = "";

            // Each parameter is appended after a triple underscore in its string form, so Document
            // with params 5 and "en" gives "document___5___en". A null parameter adds just "___",
            // and no parameters leave the bare prefix, such as "siteList". A parameter that
            // contains "___" yields the same key as a longer list, e.g. ("a___b") and ("a", "b").
            for (int i = 0; i < param.Length; i++)
            {
                key += "___" + param[i];
            }

            // Each CacheType maps to its own camel-case prefix. GetCachedObject repeats the same
            // table, so a new type has to be added to both switches for its entries to be
            // readable.
            switch (type)
            {
                case CacheType.Control:
                    AddCache("control" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.ControlTreeNode:
                    AddCache("controlTreeNode" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.ControlType:
                    AddCache("controlType" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.ControlTypeList:
                    AddCache("controlTypeList" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.ControlVersion:
                    AddCache("controlVersion" + key, o, expiry, slidingExpiry, priority);
                    return;

                case CacheType.Document:
                    AddCache("document" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.DocumentBase:
                    AddCache("documentBase" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.DocumentBaseDocumentList:
                    AddCache("documentBaseDocumentList" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.DocumentBaseList:
                    AddCache("documentBaseList" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.DocumentChildDocumentList:
                    AddCache("documentChildDocumentList" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.DocumentTreeNode:
                    AddCache("documentTreeNode" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.DocumentVersion:
                    AddCache("documentVersion" + key, o, expiry, slidingExpiry, priority);
                    return;
                
                case CacheType.Site:
                    AddCache("site" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.SiteList:
                    AddCache("siteList" + key, o, expiry, slidingExpiry, priority);
                    return;

                case CacheType.Template:
                    AddCache("template" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.TemplateDocumentBaseList:
                    AddCache("templateDocumentBaseList" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.TemplateList:
                    AddCache("templateList" + key, o, expiry, slidingExpiry, priority);
                    return;
                case CacheType.Unknown:
                    AddCache("unknown" + key, o, expiry, slidingExpiry, priority);
                    return;
            }

            // Reached only by a CacheType value that has no case, such as an integer cast to the
            // enum.
            throw (new ArgumentException("The specified CacheType is not caught.", "type"));
        }

        public static object GetCachedObject(string key)
        {
            // The key must be the full stored key with its prefix, e.g. "document___5" for a
            // Document entry stored with param 5. It returns null on a miss or after expiry.
            return GetCache(key);
        }

        public static object GetCachedObject(CacheType type, params object[] param)
        {
            // Rebuilds the key exactly as SetCachedObject does, so a hit needs the same type and
            // the same parameters in the same order.
            string key = "";

            for (int i = 0; i < param.Length; i++)
            {
                key += "___" + param[i];
            }

            switch (type)
            {
                case CacheType.Control:
                    return GetCache("control" + key);
                case CacheType.ControlTreeNode:
                    return GetCache("controlTreeNode" + key);
                case CacheType.ControlType:
                    return GetCache("controlType" + key);
                case CacheType.ControlTypeList:
                    return GetCache("controlTypeList" + key);
                case CacheType.ControlVersion:
                    return GetCache("controlVersion" + key);

                case CacheType.Document:
                    return GetCache("document" + key);
                case CacheType.DocumentBase:
                    return GetCache("documentBase" + key);
                case CacheType.DocumentBaseDocumentList:
                    return GetCache("documentBaseDocumentList" + key);
                case CacheType.DocumentBaseList:
                    return GetCache("documentBaseList" + key);
                case CacheType.DocumentChildDocumentList:
                    return GetCache("documentChildDocumentList" + key);
                case CacheType.DocumentTreeNode:
                    return GetCache("documentTreeNode" + key);
                case CacheType.DocumentVersion:
                    return GetCache("documentVersion" + key);
                
                case CacheType.Site:
                    return GetCache("site" + key);
                case CacheType.SiteList:
                    return GetCache("siteList" + key);

                case CacheType.Template:
                    return GetCache("template" + key);
                case CacheType.TemplateDocumentBaseList:
                    return GetCache("templateDocumentBaseList" + key);
                case CacheType.TemplateList:
                    return GetCache("templateList" + key);
                case CacheType.Unknown:
                    return GetCache("unknown" + key);
            }

            throw (new ArgumentException("The specified CacheType is not caught.", "type"));
        }

        public static void RemoveCachedObject(string key)
        {
            // Removes by the raw key and fires the removal event even when no entry existed under
            // it.
            RemoveCache(key, true);
        }
			
        public static void RemoveCachedObject(CacheType type, params object[] param)
        {
            string key = "";

            // Find string to use to locate resource to remove
            for (int i = 0; i < param.Length; i++)
            {
                key += "___" + param[i];
            }


            // Only Site, SiteList and Unknown can be removed by type; every other CacheType
            // throws. Entries of those other types can be dropped only through the string overload
            // with the full prefixed key, or by expiry.
            switch (type)
            {
                case CacheType.Site:
                    // Site does not use the built key: it takes the first parameter as the site
                    // id, which must convert to Int32 (e.g. "7" gives 7). Calling it with no
                    // parameters throws IndexOutOfRangeException.
                    RemoveSiteCache( Convert.ToInt32(param[0]) );
                    break;

                case CacheType.SiteList:
                    RemoveCache("siteList" + key);
                    break;

                case CacheType.Unknown:
                    RemoveCache("unknown" + key);
                    break;
                default:
                    throw (new ArgumentException("The specified CacheType is not caught.", "type"));
            }
        }

        #region Remove cachedObjects
        /// <summary>
        /// Removes all cached site data
        /// </summary>
        /// <param name="siteId">The site to remove data for</param>
        private static void RemoveSiteCache(int siteId)
        {
            // For site 7 this removes "site___7", then "siteList", then
            // "unknown___document_index___7", "unknown___document_404___7" and
            // "unknown___document_access_denied___7", firing one removal event per key. The first
            // key matches only a Site entry stored with the id as its sole parameter.
            RemoveCache("site___" + siteId);

            RemoveCachedObject(CacheType.SiteList);
            RemoveCachedObject(CacheType.Unknown, "document_index", siteId);
            RemoveCachedObject(CacheType.Unknown, "document_404", siteId);
            RemoveCachedObject(CacheType.Unknown, "document_access_denied", siteId);
        } 
        #endregion
        #endregion

        #region Cache proxy functions
        private static object GetCache(string key)
        {
            // Cache.Get returns null for a missing or expired key, and callers receive that null
            // as a miss.
            object o = m_cache.Get(key);
            return o;
        }

        /// <summary>
        /// Insert replaces any entry already under the key. No dependency and no removal callback
        /// are passed, so entries that expire or are evicted never reach OnCacheItemRemoved.
        /// </summary>
        private static void AddCache(string key, object o, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemPriority priority)
        {
            // NOTE: This is the only spot where data is actually cached!

            // Cache the data
            m_cache.Insert(key, o, null, absoluteExpiration, slidingExpiration, priority, null);
        }

        private static void RemoveCache(string key)
        {
            // Always fires the removal event.
            RemoveCache(key, true);
        }

        private static void RemoveCache(string key, bool fireEvent)
        {
            // The value is read before Remove so the event can carry it. If the key is absent, the
            // value is null and the event still fires.
            object removedItem = m_cache[key];

            // Remove the cached resource
            m_cache.Remove(key);

            // Fire removed event
            if (fireEvent) OnCacheItemRemoved(key, removedItem, CacheItemRemovedReason.Removed);
        } 
        #endregion

        #region Event functions
        private static void OnCacheItemRemoved(string key, Object val, CacheItemRemovedReason reason)
        {
            // Passes the key, the removed value (possibly null) and the reason on to
            // Settings.ModuleContext.OnRemoveCache. Only explicit removals through RemoveCache get
            // here, always with reason Removed.
            Settings.ModuleContext.OnRemoveCache(key, val, reason);
        } 
        #endregion
        #endregion
	}
}
