using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Caching;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GarlaZa.Core.Cache.Configuration;
using System.Configuration;

[assembly: System.Reflection.AssemblyVersion("2.2.2.42")]
namespace GarlaZa.Core.Cache
{
    /// <summary>
    /// <see cref="ICacheable"/>.
    /// </summary>
    public delegate object CacheObjectGetter(params object[] param);

    /// <summary>
    /// CacheHandler is used to handle items in the cache, and get/set them
    /// </summary>
    public static class CacheHandler
    {
        /// <summary>
        /// The ASP.NET cache holds the expiry entries, while the tree holds the objects themselves.
        /// </summary>
        private static System.Web.Caching.Cache m_cache;
        private static CacheTree m_cacheTree = new CacheTree();
        /// <summary>
        /// Keeps the tree in step when ASP.NET evicts or expires an entry.
        /// </summary>
        private static System.Web.Caching.CacheItemRemovedCallback m_onRemove = new CacheItemRemovedCallback(RemovedCallback);

        /// <summary>
        /// Keys whose getter is running at the moment; a waiting caller polls this dictionary until
        /// its key is gone.
        /// </summary>
        private static Dictionary<string, object> m_activeInvokes = new Dictionary<string, object>();

        private static CacheExpirationProvider m_cacheExpirationProvider = null;

        public delegate void RemoveCacheEventHandler(string key, object val, CacheItemRemovedReason reason);

        /// <summary>
        /// Initialize the cache handler
        /// </summary>
        public static void InitializeCache()
        {
            m_cache = HttpContext.Current.Cache;

            if (CacheSection.Instance != null)
            {
                ProviderSettings cacheExpirationProvider = CacheSection.Instance.CacheExpirationProvider;
                if (cacheExpirationProvider != null)
                {
                    // A type name that cannot be resolved gives null here and CreateInstance then
                    // throws; a type that is not a provider leaves the field null and the default
                    // provider is used.
                    System.Type type = System.Type.GetType(cacheExpirationProvider.Type);
                    CacheHandler.m_cacheExpirationProvider = Activator.CreateInstance(type) as CacheExpirationProvider;
                    if (CacheHandler.m_cacheExpirationProvider != null)
                    {
                        CacheHandler.m_cacheExpirationProvider.Initialize(cacheExpirationProvider.Parameters);
                    }
                }
            }

            if (CacheHandler.m_cacheExpirationProvider == null)
            {
                CacheHandler.m_cacheExpirationProvider = new CacheExpirationProvider();
                CacheHandler.m_cacheExpirationProvider.Initialize(new NameValueCollection());
            }
        }

        public static object GetCachedObject(Delegate cacheObjectGetter, object[] getterArgs, params string[] key)
        {
            return GetCachedObjectImplementation(cacheObjectGetter, getterArgs, null, key);
        }

        public static object GetCachedObject(Delegate cacheObjectGetter, object[] getterArgs, TimeSpan cacheTimeSpan, params string[] key)
        {
            return GetCachedObjectImplementation(cacheObjectGetter, getterArgs, cacheTimeSpan, key);
        }

        /// <summary>
        /// Returns the cached object or calls the getter once per key while others wait for that
        /// call.
        /// </summary>
        private static object GetCachedObjectImplementation(Delegate cacheObjectGetter, object[] getterArgs, TimeSpan? cacheTimeSpan, params string[] key)
        {
            if (cacheObjectGetter == null)
            {
                throw new ArgumentNullException("cacheObjectGetter");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key", "An item in the key path is not allowed to be null.");
            }

            for (int i = 0; i < key.Length; i++)
            {
                if (key[i] == null)
                {
                    throw new ArgumentNullException("key", "An item in the key path is not allowed to be null.");
                }
            }

            // Runs after the per-part check, so an empty array reaches it only when no part was
            // null.
            if (key.Length == 0)
            {
                throw new ArgumentException("The key path can not be null.", "key");
            }

            string cacheKey = GenerateCacheKey(key);

            bool invokeRequired = false;

            // first try to get from cache (remark: will most often succeed)	
            object cacheableObject = GetCachedObject(cacheKey);

            if (cacheableObject != null)
            {
                // done in first instance - return object
                return cacheableObject;
            }

            // Check if this object is already being retrieved
            lock (m_activeInvokes)
            {
				// Only the first caller claims the key; the others wait for it.
				if (!m_activeInvokes.ContainsKey(cacheKey))
				{
					m_activeInvokes.Add(cacheKey, null);

					invokeRequired = true;
				}
            }

			// If Invoke is required, do so now
			// Otherwise wait for the first invokation to be done.
			if (!invokeRequired)
			{
				bool invokeIsDone = false;
           	 	while (!invokeIsDone)
				{
					// Wait until the invokation is done
					lock (m_activeInvokes)
					{
						if (!m_activeInvokes.ContainsKey(cacheKey))
						{
							invokeIsDone = true;
						}
					}

					// Polls every 50 ms with no timeout, so a getter that never returns blocks
					// every waiter for the same key.
					Thread.Sleep(50);
				}

				cacheableObject = GetCachedObject(cacheKey);
				// The first caller may have failed, got null or had the item evicted already, so
				// the waiter calls the getter itself.
				if (cacheableObject == null)
				{
					// This didn't work out, do the Invoke anyway
					invokeRequired = true;
				}
			}

            if (invokeRequired)
            {
                try
                {
                    // Null results are returned but not cached, so the next call runs the getter
                    // again.
                    cacheableObject = cacheObjectGetter.DynamicInvoke(getterArgs);
					
                    if (cacheableObject != null)
                    {
                        if (cacheTimeSpan.HasValue)
                        {
                            CacheHandler.SetCachedObject(cacheableObject, cacheTimeSpan.Value, CacheItemPriority.Normal, key);
                        }
                        else
                        {
                            CacheHandler.SetCachedObject(cacheableObject, key);
                        }
                    }
                }
                finally
                {
                    // The key is released even when the getter throws, so waiters do not wait for
                    // ever.
                    lock (m_activeInvokes)
                    {
                        m_activeInvokes.Remove(cacheKey);
                    }
                }
            }

            return cacheableObject;
        }


        /// <summary>
        /// Gets the cached object for a key-path, thus determining the hierarchy of the cache.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>The object from the cache</returns>
        public static object GetCachedObject(params string[] key)
        {
            return GetCachedObject(GenerateCacheKey(key));
        }

        /// <summary>
        /// Gets the cached object for a key-path
        /// </summary>
        /// <param name="keyPath"></param>
        /// <returns></returns>
        public static object GetCachedObject(string keyPath)
        {
            CacheNode node = m_cacheTree.GetNode(keyPath);
            // The ASP.NET lookup touches the entry for sliding expiration; an entry that has
            // expired or was dropped gives null, as its node leaves the tree only afterwards.
            if (m_cache.Get(keyPath) == null || node == null)
            {
                return null;
            }
            // The object comes from the tree, so a node created only as an ancestor or for a
            // dependency gives null.
            return node.CachedObject;
        }

        public static void SetCachedObject(ICacheable cacheable)
        {
            if (cacheable == null)
            {
                throw new ArgumentNullException("cacheable");
            }

            SetCachedObject(cacheable, cacheable.CacheKey);
        }

        /// <summary>
        /// Sets the cached object for a key-path.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="key"></param>
        public static void SetCachedObject(object obj, params string[] key)
        {
            if (key.Length == 0)
            {
                throw new ArgumentException("Key can not be empty", "key");
            }

            TimeSpan span = System.Web.Caching.Cache.NoSlidingExpiration;
            DateTime expiry = System.Web.Caching.Cache.NoAbsoluteExpiration;
            CacheItemPriority priority = CacheItemPriority.Normal;

            if (m_cacheExpirationProvider != null)
            {
                m_cacheExpirationProvider.LookupCacheExpiration(obj, key, out expiry, out span, out priority);
            }

            SetCachedObject(obj, expiry, span, priority, key);
        }

        /// <summary>
        /// Sets the cached object for a key-path and specifies a sliding expiration.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="seconds"></param>
        /// <param name="key"></param>
        public static void SetCachedObject(object obj, int seconds, params string[] key)
        {
            if (key.Length == 0)
            {
                throw new ArgumentException("Key can not be empty", "key");
            }

            // The value is a sliding expiration in seconds, e.g. 300 keeps the item while it is
            // read at least every five minutes.
            SetCachedObject(obj, TimeSpan.FromSeconds(seconds), CacheItemPriority.Normal, key);
        }

        /// <summary>
        /// Sets the cached object for a key-path with an absolute expiration date.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="expiry"></param>
        /// <param name="key"></param>
        public static void SetCachedObject(object obj, DateTime expiry, params string[] key)
        {
            if (key.Length == 0)
            {
                throw new ArgumentException("Key can not be empty", "key");
            }

            SetCachedObject(obj, expiry, CacheItemPriority.Normal, key);
        }

        /// <summary>
        /// Sets the cached object for a key-path with a sliding expiration and specified priority for the expiration.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="span"></param>
        /// <param name="priority"></param>
        /// <param name="key"></param>
        public static void SetCachedObject(object obj, TimeSpan span, CacheItemPriority priority, params string[] key)
        {
            SetCachedObject(obj, System.Web.Caching.Cache.NoAbsoluteExpiration, span, priority, key);
        }

        /// <summary>
        /// Sets the cached object for a key-path with an absolute expiration date and specified priority for the expiration.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="expiry"></param>
        /// <param name="priority"></param>
        /// <param name="key"></param>
        public static void SetCachedObject(object obj, DateTime expiry, CacheItemPriority priority, params string[] key)
        {
            SetCachedObject(obj, expiry, System.Web.Caching.Cache.NoSlidingExpiration, priority, key);
        }

        /// <summary>
        /// Stores the object in the tree and the ASP.NET cache, then caches its ICacheable items as
        /// dependents of it.
        /// </summary>
        private static void SetCachedObject(object obj, DateTime expiry, TimeSpan span, CacheItemPriority priority, params string[] key)
        {
            if (key.Length == 0)
            {
                throw new ArgumentException("Key cannot be empty", "key");
            }

            if (obj == null)
            {
                throw new ArgumentNullException("obj", "Object cannot be null");
            }

            // Marked read-only before storing, so the shared instance cannot be changed after it
            // is cached.
            if (obj is CacheableCollectionBase)
            {
                ((CacheableCollectionBase)obj).SetReadOnly(true);
            }

            CacheNode node = new CacheNode(obj, key);

            m_cacheTree.AddNode(node);

            // An existing ASP.NET entry is removed first, so the new expiration applies; the
            // tree has already taken the new object, so the callback leaves that removal alone.
            m_cache.Remove(node.CacheString);
            m_cache.Add(node.CacheString, node, null, expiry, span, priority, m_onRemove);

            // make depending objects cached as well.
            List<System.Collections.IEnumerable> dependent = new List<System.Collections.IEnumerable>();
            if (obj is System.Collections.IEnumerable)
            {
                dependent.Add((IEnumerable)obj);
            }
            if (obj is ICacheableDependent)
            {
                dependent.Add(((ICacheableDependent)obj).DependencyItems);
            }
            foreach (IEnumerable enumerable in dependent)
            {
                foreach (object item in enumerable)
                {
                    if (item is ICacheable)
                    {
                        // The dependency is added before the item is cached, so removing the item
                        // later also removes this parent entry.
                        AddDependency(((ICacheable)item).CacheKey, node.CacheKey);
                        SetCachedObject((ICacheable)item);
                    }
                }
            }

            // Make sure that the cacheable object can be retrieved by its own key
            if (obj is ICacheable && node.CacheString != GenerateCacheKey(((ICacheable)obj).CacheKey))
            {
                // Cache the object under its own cache key as well, with the same expiration.
                SetCachedObject(obj, expiry, span, priority, ((ICacheable)obj).CacheKey);

                // Set a dependency between the default key-path and the objects own key
                AddDependency(((ICacheable)obj).CacheKey, key);
            }
        }

        public static void RemoveCachedObject(ICacheable cacheable)
        {
            if (cacheable == null)
            {
                throw new ArgumentNullException("cacheable");
            }
            RemoveCachedObject(cacheable.CacheKey);
        }

        /// <summary>
        /// Removes the key path from the cache
        /// </summary>
        /// <param name="key"></param>
        public static void RemoveCachedObject(params string[] key)
        {
            if (key.Length == 0)
            {
                throw new ArgumentException("Key cannot be null", "key");
            }

            RemoveCachedObject(GenerateCacheKey(key));
        }

        /// <summary>
        /// Removed the key path from the cache
        /// </summary>
        /// <param name="keyPath"></param>
        public static void RemoveCachedObject(string keyPath)
        {
            // The tree is cleared first, so the callback raised by removing the ASP.NET entry
            // finds nothing left to do.
            m_cacheTree.RemoveNode(keyPath);

            m_cache.Remove(keyPath);

            OnRemoveCache(keyPath, null, CacheItemRemovedReason.Removed);
        }

        #region Handle Dependancies

        /// <summary>
        /// Adds a dependency between two key paths in the cache.
        /// </summary>
        /// <param name="dependsOn"></param>
        /// <param name="dependent"></param>
        public static void AddDependency(string[] dependsOn, string[] dependent)
        {
            // First get the associated nodes of the cache
            CacheNode node = m_cacheTree.GetNode(dependsOn);
            if (node == null)
            {
                node = new CacheNode(null, dependsOn);
                m_cacheTree.AddNode(node);
            }

            CacheNode dependNode = m_cacheTree.GetNode(dependent);
            if (dependNode == null)
            {
                dependNode = new CacheNode(null, dependent);
                m_cacheTree.AddNode(dependNode);
            }

            // Add dependent node
            node.AddDependent(dependNode);
        }

        /// <summary>
        /// Removes a dependency between two key paths
        /// </summary>
        /// <param name="dependsOn"></param>
        /// <param name="dependent"></param>
        public static void RemoveDependency(string[] dependsOn, string[] dependent)
        {
            // First get the associated nodes of the cache
            CacheNode node = m_cacheTree.GetNode(dependsOn);
            CacheNode dependNode = m_cacheTree.GetNode(dependent);

            if (node != null && dependNode != null)
            {
                // Remove dependent node
                node.RemoveDependent(dependNode);
            }
        }
        #endregion

        /// <summary>
        /// Runs on expiry and memory pressure, so the subtree and dependents go with the entry; an
        /// entry the handler removes itself has already left the tree or is being replaced. Mono
        /// calls this under its cache lock, which may not be taken again, so the subtree is
        /// removed on a pool thread.
        /// </summary>
        internal static void RemovedCallback(string key, Object value, CacheItemRemovedReason reason)
        {
            if (value is CacheNode && reason != CacheItemRemovedReason.Removed)
            {
                ThreadPool.QueueUserWorkItem(delegate { m_cacheTree.RemoveNode(key); });
            }
        }

        public static void OnRemoveCache(string key, object val, CacheItemRemovedReason reason)
        {
            if (RemovedCache != null)
                RemovedCache(key, val, reason);
        }

        public static event RemoveCacheEventHandler RemovedCache;

        /// <summary>
        /// Generates Cache Key
        /// </summary>
        /// <param name="keyParts"></param>
        /// <returns></returns>
        public static string GenerateCacheKey(params string[] keyParts)
        {
            if (keyParts == null)
            {
                throw new ArgumentNullException("keyParts");
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < keyParts.Length; i++)
            {
                string key = keyParts[i];
                if (key == null)
                {
                    throw new ArgumentException("keyParts", "One or more elements are null");
                }

                // Doubling makes a part that contains "-_-" differ from two parts joined together.
                sb.Append(key.Replace("_", "__"));
                if (i < keyParts.Length - 1)
                {
                    sb.Append("-_-");
                }
            }

            return sb.ToString();
        }

        public static string[] ParseCacheKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // Restores the parts of a joined key, though parts that start or end with "_" can be
            // split at the wrong place.
            string[] matches = Regex.Split(key, @"-_-");

            for (int i = 0; i < matches.Length; i++)
            {
                matches[i] = matches[i].Replace("__", "_");
            }

            return matches;
        }
    }
}
