/*
 * Keeps every translation in memory as key → (culture name → text), filled by LoadGlobalization
 * from the database and read under a lock on m_keys. Edits go to the database first. After a
 * successful write, the method removes a signalling cache entry whose key ends with the
 * translation key. Context_RemovedCache, subscribed in LoadGlobalization, catches that removal and
 * reloads just that key. Change-driven reloads therefore only happen after LoadGlobalization has
 * run.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Threading;
using GarlaZa.Core.Cache;

namespace GarlaZa.Core.Globalization
{
	public static class GlobalizationHandler
	{
		/// <summary>
		/// These two constants and "GarlaZa" form the key prefix of the change-signal cache
		/// entries; Context_RemovedCache matches removed entries against the same prefix.
		/// </summary>
		private const string CACHE_KEY = "Globalization";
		private const string REPLICATE_CHANGE_CACHE_KEY = "ReplicateChange";
		/// <summary>
		/// Maps a translation key to a Hashtable of CultureInfo.Name → translation text; every read
		/// and write of it locks it.
		/// </summary>
		private static Hashtable m_keys = new Hashtable();

		/// <summary>
		/// Rebuilds one key from the database: a fresh inner table replaces the old one when rows
		/// exist, and the key is dropped when none do, so cultures deleted in the database vanish
		/// from memory too.
		/// </summary>
		private static void ReloadTranslation(string key)
		{
			lock (m_keys)
			{
				System.Data.Common.DbDataReader reader = null;
				try
				{
					reader = Data.DatabaseHandler.GetReader("spGarlaZaGlobalizationGetTranslation", key, System.DBNull.Value);
					if (reader.HasRows)
					{
						m_keys[key] = new Hashtable();
					}
					else
					{
						m_keys.Remove(key);
					}
					while (reader.Read())
					{
						// The culture column is trimmed and passed through CultureInfo, so the
						// stored name takes its standard form; an unknown culture name throws, and
						// the catch below wraps the exception with the key.
						string keyCulture = reader.GetString(1).Trim();
						string translation = reader.GetString(2);

						Hashtable ht = (Hashtable)m_keys[key];
						CultureInfo ci = new CultureInfo(keyCulture);
						ht[ci.Name] = translation;
					}
				}
				catch (Exception ex)
				{
					throw new ApplicationException(String.Format("Unable to reload translation '{0}'", key), ex);
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
		}

		/// <summary>
		/// The load merges into existing inner tables rather than clearing m_keys first.
		/// </summary>
		internal static void LoadGlobalization()
		{
			Cache.CacheHandler.RemovedCache += new Cache.CacheHandler.RemoveCacheEventHandler(Context_RemovedCache);
			lock (m_keys)
			{
				System.Data.Common.DbDataReader reader = null;
				try
				{
					reader = Data.DatabaseHandler.GetReader("spGarlaZaGlobalizationGetAllTranslations");
					while (reader.Read())
					{
						string key = reader.GetString(0);
						string keyCulture = reader.GetString(1).Trim();
						string translation = reader.GetString(2);

						// The first row for a key creates its inner table; a later row with the
						// same culture name overwrites the earlier text.
						if (!m_keys.Contains(key))
						{
							m_keys.Add(key, new Hashtable());
						}

						Hashtable ht = (Hashtable)m_keys[key];
						CultureInfo ci = new CultureInfo(keyCulture);
						ht[ci.Name] = translation;
					}
				}
				catch (Exception ex)
				{
					throw new ApplicationException("Unable to load Globalization", ex);
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
		}

		public static string[] FindTranslation(string searchText)
		{
			// The search text gets a % on each side, the SQL LIKE wildcard; this reads the
			// database directly and never touches m_keys.
			System.Data.Common.DbDataReader reader = GarlaZa.Core.Data.DatabaseHandler.GetReader("spGarlaZaGlobalizationFindTranslation", "%" + searchText + "%");
			ArrayList al = new ArrayList();
			try
			{
				while (reader.Read())
				{
					al.Add(reader.GetString(0));
				}
			}
			finally
			{
				reader.Close();
			}
			// Column 0 of each row is returned in row order; no rows gives an empty array.
			string[] keys = new string[al.Count];
			al.CopyTo(keys);
			return keys;
		}

		/// <summary>
		/// Returns an array of available cultures for a specific key.
		/// </summary>
		/// <param name="key">The translation key</param>
		/// <returns>Available CultureInfo objects.</returns>
		public static CultureInfo[] GetKeyCultures(string key)
		{
			// Cultures are rebuilt from the stored names; an unknown key gives an empty array,
			// never null.
			lock (m_keys)
			{
				Hashtable ht = (Hashtable)m_keys[key];
				if (ht != null)
				{
					CultureInfo[] cultures = new CultureInfo[ht.Count];
					int i = 0;
					foreach (string name in ht.Keys)
					{
						cultures[i] = new CultureInfo(name);
						i++;
					}
					return cultures;
				}
				else
				{
					return new CultureInfo[]{};
				}
			}
		}

		public static string GetTranslation(string key)
		{
			return GetTranslation(key, Thread.CurrentThread.CurrentUICulture);
		}


		/// <summary>
		/// Tries the exact culture name, then its two-letter language: for "de-AT" it looks up
		/// "de-AT", then "de". A missing key or culture yields "", never null.
		/// </summary>
		public static string GetTranslation(string key, CultureInfo culture)
		{
			lock (m_keys)
			{
				if (m_keys.Contains(key))
				{
					Hashtable ht = (Hashtable)m_keys[key];
					if (ht != null)
					{
						string translation = (string)ht[culture.Name];
						if (translation == null)
						{
							translation = (string)ht[culture.TwoLetterISOLanguageName];
						}
						if (translation == null)
						{
							translation = "";
						}
						return translation;
					}
				}
				return "";
			}
		}

		public static void RemoveKey(string key)
		{
			// The transaction state is read before the write, so this method only commits or rolls
			// back when no outer transaction was open; inside one, the caller decides.
			bool intrans = GarlaZa.Core.Data.DatabaseHandler.InTransaction;
			try
			{
				GarlaZa.Core.Data.DatabaseHandler.ExecuteNonQuery(
					true, "spGarlaZaGlobalizationRemoveTranslation", key, DBNull.Value);

				if (!intrans)
				{
					GarlaZa.Core.Data.DatabaseHandler.Commit();
				}

			}
			catch
			{
				if (!intrans)
				{
					GarlaZa.Core.Data.DatabaseHandler.Rollback();
				}

				// Rethrow!
				throw;
			}

			// The signal sits after the try, so the in-memory copy is only refreshed when the
			// database write succeeded.
			ReplicateChange(key);
		}

		public static void RemoveTranslation(string key, CultureInfo culture)
		{
			bool intrans = GarlaZa.Core.Data.DatabaseHandler.InTransaction;
			try
			{
				GarlaZa.Core.Data.DatabaseHandler.ExecuteNonQuery(
					true, "spGarlaZaGlobalizationRemoveTranslation", key, culture.Name);

				if (!intrans)
				{
					GarlaZa.Core.Data.DatabaseHandler.Commit();
				}

			}
			catch
			{
				if (!intrans)
				{
					GarlaZa.Core.Data.DatabaseHandler.Rollback();
				}

				// Rethrow!
				throw;
			}

			ReplicateChange(key);
		}

		public static void SetTranslation(string key, string text, CultureInfo culture)
		{
			bool intrans = GarlaZa.Core.Data.DatabaseHandler.InTransaction;
			try
			{
				GarlaZa.Core.Data.DatabaseHandler.ExecuteNonQuery(
					true, "spGarlaZaGlobalizationSetTranslation", key, culture.Name, text);

				if (!intrans)
				{
					GarlaZa.Core.Data.DatabaseHandler.Commit();
				}

			}
			catch
			{
				if (!intrans)
				{
					GarlaZa.Core.Data.DatabaseHandler.Rollback();
				}

				// Rethrow!
				throw;
			}

			ReplicateChange(key);
		}

		private static void ReplicateChange(string key)
		{
			// Removing this entry with the translation key as its last part is what raises
			// RemovedCache and so reloads the key.
			CacheHandler.RemoveCachedObject("GarlaZa", CACHE_KEY, REPLICATE_CHANGE_CACHE_KEY, key);
		}

		private static void Context_RemovedCache(string key, object val, System.Web.Caching.CacheItemRemovedReason reason)
		{
			// Only explicit removals count; expired or evicted entries are ignored.
			if (reason != System.Web.Caching.CacheItemRemovedReason.Removed)
			{
				return;
			}

			if (key.StartsWith(CacheHandler.GenerateCacheKey("GarlaZa", CACHE_KEY, REPLICATE_CHANGE_CACHE_KEY)))
			{
				string[] keyParams = CacheHandler.ParseCacheKey(key);
				if (keyParams.Length > 0)
				{
					// The last part of the parsed key is the translation key, e.g. parts GarlaZa,
					// Globalization, ReplicateChange, "Welcome" reload "Welcome".
					string translationKey = keyParams[keyParams.Length - 1];
					ReloadTranslation(translationKey);
				}
			}
		}
	}
}
