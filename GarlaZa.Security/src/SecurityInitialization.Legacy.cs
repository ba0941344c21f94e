/*
 * Holds the settings the security code starts with: an SQL connection string and command prefix
 * for each instance, plus cache get, set and remove callbacks and three cache durations that are
 * shared statically. The constructor is the only place the static values are set. Each new
 * instance therefore replaces them for every caller. Until one is built, the static properties
 * return null and zero.
 */
using System;

namespace GarlaZa.Security
{
	[ Serializable ]
	public class SecurityInitialization
	{
		private string m_sqlConnectionString;
		private string m_sqlCommandPrepend;
		/// <summary>
		/// Static, unlike the two fields above, so these belong to the last instance constructed
		/// rather than to this one.
		/// </summary>
		private static GetCachedObjectDelegate m_getCache;
		private static SetCachedObjectDelegate m_setCache;
		private static RemoveCachedObjectDelegate m_removeCache;

		private static int m_cacheTimeLow;
		private static int m_cacheTimeNormal;
		private static int m_cacheTimeHigh;

		/// <summary>
		/// The setCache delegate comes before getCache here, which is the reverse of the property
		/// order below.
		/// </summary>
		public SecurityInitialization(string sqlConnectionString, string sqlCommandPrepend, SetCachedObjectDelegate setCache, GetCachedObjectDelegate getCache, RemoveCachedObjectDelegate removeCache, int cacheTimeLow, int cacheTimeNormal, int cacheTimeHigh)
		{
			m_sqlConnectionString = sqlConnectionString;
			m_sqlCommandPrepend = sqlCommandPrepend;
			m_setCache = setCache;
			m_getCache = getCache;
			m_removeCache = removeCache;
			m_cacheTimeLow = cacheTimeLow;
			m_cacheTimeNormal = cacheTimeNormal;
			m_cacheTimeHigh = cacheTimeHigh;
		}

		public string SqlConnectionString
		{
			get
			{
				return m_sqlConnectionString;
			}
		}

		public string SqlCommandPrepend
		{
			get
			{
				return m_sqlCommandPrepend;
			}
		}

		public static GetCachedObjectDelegate GetCachedObject
		{
			get
			{
				return m_getCache;
			}
		}

		public static SetCachedObjectDelegate SetCachedObject
		{
			get
			{
				return m_setCache;
			}
		}

		public static RemoveCachedObjectDelegate RemoveCachedObject
		{
			get
			{
				return m_removeCache;
			}
		}

		public static int CacheTimeLow
		{
			get
			{
				return m_cacheTimeLow;
			}
		}

		public static int CacheTimeNormal
		{
			get
			{
				return m_cacheTimeNormal;
			}
		}

		public static int CacheTimeHigh
		{
			get
			{
				return m_cacheTimeHigh;
			}
		}

		public delegate object GetCachedObjectDelegate(string key);
		public delegate void RemoveCachedObjectDelegate(string key);
		/// <summary>
		/// The setter receives a lifetime in seconds along with the key and the object to store.
		/// </summary>
		public delegate void SetCachedObjectDelegate(string key, int seconds, object o);

	}

}
