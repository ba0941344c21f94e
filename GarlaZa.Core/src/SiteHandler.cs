using System;
using System.Web;
using System.Web.Security;
using System.Runtime.Remoting.Messaging;
using GarlaZa.Core.Licensing;
using System.Runtime.CompilerServices;

namespace GarlaZa.Core
{
	/// <summary>
	/// Provides access to sites and keeps the cached site data up to date.
	/// </summary>
	public static class SiteHandler
	{
		/// <summary>
		/// The key in the cache where sites are stored.
		/// </summary>
		internal const string SITE_CACHE_KEY = "Site";
		/// <summary>
		/// The key in the cache where site lists are stored.
		/// </summary>
		internal const string SITE_LIST_CACHE_KEY = "SiteList";
		/// <summary>
		/// The key in the cache where site aliases are stored.
		/// </summary>
		internal const string SITE_ALIAS_CACHE_KEY = "SiteAlias";
		/// <summary>
		/// Also used as the CallContext slot when no HTTP request is present.
		/// </summary>
		private static readonly string CURRENT_SITE_KEY = "GARLAZA_CURRENT_SITE";

		/// <summary>
		/// Event for when a new site has been added.
		/// </summary>
		public static event SiteEventHandler SiteAdded = null;
		/// <summary>
		/// Event for when a site has been removed.
		/// </summary>
		public static event SiteEventHandler SiteRemoved = null;
		/// <summary>
		/// Event for when a site has been updated.
		/// </summary>
		public static event SiteEventHandler SiteUpdated = null;

		internal delegate Site GetSiteCacheObjectDelegate(int siteId);
		private static readonly GetSiteCacheObjectDelegate m_getSiteDelegate = new GetSiteCacheObjectDelegate(GarlaZa.Core.Data.SiteFactory.GetSite);

		/// <summary>
		/// Returns an instance of a site, given the unique identifier.
		/// </summary>
		/// <param name="siteId">The unique identifier of the site to look up.</param>
		/// <returns>The Site instance if it exists, otherwise null.</returns>
		public static Site GetSite(int siteId)
		{
			// Ids below 1 are never stored, so this returns null without a query; this includes -1
			// for unsaved sites.
			if (siteId < 1)
			{
				return null;
			}
			// The factory is only called on a cache miss; the key matches Site.CacheKey.
			return (Site)Cache.CacheHandler.GetCachedObject(m_getSiteDelegate, new object[] { siteId }, new string[] { "GarlaZa", SITE_CACHE_KEY, siteId.ToString() });
		}

		internal delegate Site ResolveSiteCacheObjectDelegate(string alias);
		private readonly static ResolveSiteCacheObjectDelegate m_resolveSiteCacheObjectDelegate = new ResolveSiteCacheObjectDelegate(GarlaZa.Core.Data.SiteFactory.ResolveSite);

		/// <summary>
		/// Resolves a Site object, given a particular alias/domain address.
		/// </summary>
		/// <param name="alias">Alias/Domain address to resolve.</param>
		/// <returns>Returns the matching Site object, or null if not found.</returns>
		public static Site ResolveSite(string alias)
		{
			// A null or empty alias never reaches the cache or the database.
			if (String.IsNullOrEmpty(alias))
			{
				return null;
			}
		
			// Check cache
			alias = alias.ToLower();
			string[] key = new string[] { "GarlaZa", SITE_ALIAS_CACHE_KEY, alias };
			object result = Cache.CacheHandler.GetCachedObject(m_resolveSiteCacheObjectDelegate, new object[] { alias }, key);
			// A cached miss comes back as CacheNull, which is not a Site, so it returns null
			// without a query.
			if (result is Site)
			{
				return (Site)result;
			}
			// Add the lookup to the cache, if the alias wasn't found...
			if (result == null)
			{
				// Caches the miss so repeated unknown domains do not hit the database each time.
				Cache.CacheHandler.SetCachedObject(Cache.CacheNull.Instance, key);
			}
			// Alias was not found
			return null;
		}

		internal delegate GarlaZa.Core.Modules.SiteCollection GetSiteListCacheObjectDelegate();
		private static readonly GetSiteListCacheObjectDelegate m_getSiteListDelegate = new GetSiteListCacheObjectDelegate(GarlaZa.Core.Data.SiteFactory.GetSiteList);

		/// <summary>
		/// Returns a list of all sites in the GarlaZa system.
		/// </summary>
		/// <returns>A list of site objects.</returns>
		public static GarlaZa.Core.Modules.SiteCollection GetSiteList()
		{
			return (GarlaZa.Core.Modules.SiteCollection)Cache.CacheHandler.GetCachedObject(m_getSiteListDelegate, null, new string[] { "GarlaZa", SITE_LIST_CACHE_KEY });
		}

		/// <summary>
		/// Adds a specific site to the database.
		/// </summary>
		/// <param name="site">Site object to add to the database.</param>
		public static Site AddSite(Site site)
		{
			Site newSite = GarlaZa.Core.Data.SiteFactory.AddSite(site);

			// Invalidate site list
			Cache.CacheHandler.RemoveCachedObject(new string[] { "GarlaZa", SITE_LIST_CACHE_KEY });

			// Invalidate site alias
			foreach (GarlaZa.Core.Modules.ISiteAlias alias in site.Alias)
			{
				SiteAlias siteAlias = (SiteAlias)alias;
				Cache.CacheHandler.RemoveCachedObject(new string[] { "GarlaZa", SITE_ALIAS_CACHE_KEY, siteAlias.DomainAddress });
			}

			return newSite;
		}

		/// <summary>
		/// Update the attributes of a specific site.
		/// </summary>
		/// <param name="site">Site object containing new attributes, the Id specifies the site to update.</param>
		public static void UpdateSite(Site site)
		{
			// An unknown or unsaved id makes this a silent no-op.
			Site oldSite = GetSite(site.ID);

			if (oldSite == null)
			{
				return;
			}

			GarlaZa.Core.Data.SiteFactory.UpdateSite(site);

			// Invalidate site
			Cache.CacheHandler.RemoveCachedObject(new string[] { "GarlaZa", SITE_CACHE_KEY, site.ID.ToString() });

			// Invalidate site alias
			foreach (GarlaZa.Core.Modules.ISiteAlias alias in site.Alias)
			{
				SiteAlias siteAlias = (SiteAlias)alias;
				Cache.CacheHandler.RemoveCachedObject(new string[] { "GarlaZa", SITE_ALIAS_CACHE_KEY, siteAlias.DomainAddress });
			}
		}

		/// <summary>
		/// Remove a specific site.
		/// </summary>
		/// <param name="site">Site object to remove from database.</param>
		public static void RemoveSite(Site site)
		{
			Site oldSite = GetSite(site.ID);
			if (oldSite == null)
			{
				return;
			}

			// The site list and the alias entries are cached as dependents of the site entry, so
			// removing the site entry below clears them too.
			GarlaZa.Core.Data.SiteFactory.RemoveSite(site);

			// Invalidate site from cache
			Cache.CacheHandler.RemoveCachedObject(new string[] { "GarlaZa", SITE_CACHE_KEY, site.ID.ToString() });
		}

		/// <summary>
		/// Returns or sets the current site.
		/// </summary>
		public static Site CurrentSite
		{
			get
			{
				// Per request storage under ASP.NET; otherwise the logical call context of the
				// thread is used.
				if (HttpContext.Current != null)
				{
					return (Site)HttpContext.Current.Items[CURRENT_SITE_KEY];
				}
				return (Site)CallContext.GetData(CURRENT_SITE_KEY);
			}
			set
			{
				if (HttpContext.Current != null)
				{
					HttpContext.Current.Items[CURRENT_SITE_KEY] = value;
				}
				else
				{
					CallContext.SetData(CURRENT_SITE_KEY, value);
				}
			}
		}

		internal static void OnSiteAdded(GarlaZa.Core.Modules.ISite site)
		{
			if (SiteAdded != null)
			{
				SiteAdded(new SiteEventArgs(site));
			}
		}

		internal static void OnSiteUpdated(GarlaZa.Core.Modules.ISite site)
		{
			if (SiteUpdated != null)
			{
				SiteUpdated(new SiteEventArgs(site));
			}
		}

		internal static void OnSiteRemoved(GarlaZa.Core.Modules.ISite site)
		{
			if (SiteRemoved != null)
			{
				SiteRemoved(new SiteEventArgs(site));
			}
		}
	}

	/// <summary>
	/// Event data for site events.
	/// </summary>
	public class SiteEventArgs
	{
		private GarlaZa.Core.Modules.ISite m_site;

		/// <summary>
		/// Creates an instance of the SiteEventArgs class.
		/// </summary>
		/// <param name="site">The site the event concerns.</param>
		public SiteEventArgs(GarlaZa.Core.Modules.ISite site)
		{
			m_site = site;
		}

		/// <summary>
		/// The site the event concerns.
		/// </summary>
		public GarlaZa.Core.Modules.ISite Site
		{
			get
			{
				return m_site;
			}
		}
	}
}
