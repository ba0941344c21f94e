/*
 * User is an abstract, serializable, cacheable user record. It can start as a stub holding only an
 * ID and then fills its profile fields from the security handler the first time any of them is
 * read or written. Password changes keep the plain new and previous values next to the
 * provider-encoded bytes, and internal members expose them. Site and module access-right changes
 * are staged in pending set and removal collections, and reads check the staged settings before
 * asking the handler. Groups and administrative rights are fetched from the handler on first use
 * and then kept.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;

using GarlaZa.Core;
using GarlaZa.Core.Cache;
using GarlaZa.Core.Data;
using GarlaZa.Core.Modules;
using GarlaZa.Core.Modules.Security;

using CultureInfo=System.Globalization.CultureInfo;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GarlaZa.Security.Internal")]

namespace GarlaZa.Security
{
	[Serializable()]
	public abstract class User : IUser, ICacheable
	{
		IAdministrativeAccessRights m_adminAccessRights;
		ISecurityHandler m_securityHandler;
		private DateTime m_birthDate;
		private string m_email;
		private string m_givenName;
		private string m_surName;
		private string m_userName;
		private int m_id;
		/// <summary>
		/// Defaults to true, so the full constructor yields a loaded object; only the ID-only
		/// constructor clears it.
		/// </summary>
		private bool m_loadedInfo = true;
		private CultureInfo m_culture;
		/// <summary>
		/// Bytes produced by m_passwordProvider; whether they can be turned back into text depends
		/// on that provider's format.
		/// </summary>
		private byte[] m_password;
		/// <summary>
		/// Plain new and previous passwords recorded by the PassWord setter and ChangePassword;
		/// both stay null until one of them runs.
		/// </summary>
		private string m_passwordNew, m_passwordOld;
		private PasswordProvider m_passwordProvider;
		private bool m_removed;
		private DateTime m_removeDate = DateTime.MinValue;
		private DateTime m_createDate;
		private string m_alias;
		/// <summary>
		/// Staged rights: a key is never in both the set dictionary and the matching removal list,
		/// because each Set call drops the key from the removal list and each Remove call drops it
		/// from the dictionary.
		/// </summary>
		private Dictionary<int, ISiteAccessRights> m_setSiteAccessRights = new Dictionary<int, ISiteAccessRights>();
		private Dictionary<string, IModuleAccessRights> m_setModuleAccessRights = new Dictionary<string, IModuleAccessRights>();
		private List<int> m_removeSiteAccessRights = new List<int>();
		private List<string> m_removeModuleAccessRights = new List<string>();
		private GroupCollection m_groups;
		/// <summary>
		/// Raised by Groups_Change and never reset by this class.
		/// </summary>
		private bool m_groupsChanged;
		/// <summary>
		/// Rebuilt whenever the ID changes, so the key always matches m_id.
		/// </summary>
		private string[] m_cacheKey;

		/// <summary>
		/// Stub constructor: it chains with empty strings, MinValue dates, the current culture and
		/// Settings.DefaultPasswordProvider, then marks the info as not loaded so the first profile
		/// access fetches the real values.
		/// </summary>
		protected internal User(int id, ISecurityHandler securityHandler) :
			this(id, null, null, Settings.DefaultPasswordProvider, string.Empty, string.Empty, string.Empty, DateTime.MinValue, CultureInfo.CurrentCulture, false, DateTime.MinValue, null, DateTime.MinValue, securityHandler)
		{
			// Must follow the chained constructor, which leaves m_loadedInfo at its default of
			// true.
			m_loadedInfo = false;
		}

		protected internal User(int id, string userName, byte[] passWord, PasswordProvider passwordProvider, string givenName, string surName, string email, DateTime birthDate, CultureInfo culture, bool removed, DateTime removeDate, string alias, DateTime createDate, ISecurityHandler securityHandler)
		{
			m_id = id;
			m_userName = userName;
			m_password = passWord;
			m_passwordProvider = passwordProvider;
			m_givenName = givenName;
			m_surName = surName;
			m_email = email;
			m_birthDate = birthDate;
			m_culture = culture;
			m_removed = removed;
			m_removeDate = removeDate;
			m_alias = alias;
			m_createDate = createDate;
			m_securityHandler = securityHandler;

			// For id 42 this gives the key parts "GarlaZa.Security", "User" and "42".
			m_cacheKey = ConstructCacheKey(id);
		}

		protected internal virtual void SetID(int userId)
		{
			m_id = userId;
			m_cacheKey = ConstructCacheKey(userId);
		}

		protected internal virtual ISecurityHandler SecurityHandler
		{
			get
			{
				return m_securityHandler;
			}
		}

		public virtual DateTime BirthDate
		{
			get
			{
				LoadUserInfo();
				return m_birthDate;
			}
			set
			{
				// Loading before the assignment matters: a later load would otherwise overwrite
				// the value set here.
				LoadUserInfo();
				m_birthDate = value;
			}
		}

		public virtual CultureInfo Culture
		{
			get
			{
				LoadUserInfo();
				return m_culture;
			}
			set
			{
				LoadUserInfo();
				m_culture = value;
			}
		}

		public virtual string EMail
		{
			get
			{
				LoadUserInfo();
				return m_email;
			}
			set
			{
				LoadUserInfo();
				m_email = value;
			}
		}

		public virtual string GivenName
		{
			get
			{
				LoadUserInfo();
				return m_givenName;
			}
			set
			{
				LoadUserInfo();
				m_givenName = value;
			}
		}

		/// <summary>
		/// No load is needed because a stub already knows its ID.
		/// </summary>
		public virtual int ID
		{
			get
			{
				return m_id;
			}
		}

		public virtual string SurName
		{
			get
			{
				LoadUserInfo();
				return m_surName;
			}
			set
			{
				LoadUserInfo();
				m_surName = value;
			}
		}

		public virtual string UserName
		{
			get
			{
				LoadUserInfo();
				return m_userName;
			}
			set
			{
				LoadUserInfo();
				m_userName = value;
			}
		}

		public virtual string PassWord
		{
			get
			{
				// Returns null when there is no provider.
				LoadUserInfo();
				if (m_passwordProvider != null)
				{
					return m_passwordProvider.DecryptPassword(m_password);
				}
				else
				{
					return null;
				}
			}
			set
			{
				LoadUserInfo();
				if (m_passwordProvider != null)
				{
					// The previous plain value is recovered only for the Cleartext and Encrypted
					// formats. With other formats m_passwordOld keeps its earlier value, and with
					// no provider the setter does nothing.
					if ((m_passwordProvider.PasswordFormat == PasswordProviderFormat.Cleartext) || (m_passwordProvider.PasswordFormat == PasswordProviderFormat.Encrypted))
					{
						if (m_password != null)
						{
							m_passwordOld = m_passwordProvider.DecryptPassword(m_password);
						}
					}
					m_password = m_passwordProvider.EncryptPassword(value);
					m_passwordNew = value;
				}
			}
		}

		/// <summary>
		/// Checks oldPassword against the stored bytes. On a match it records both plain values and
		/// re-encodes; otherwise it returns false and changes nothing. It throws if there is no
		/// provider.
		/// </summary>
		public virtual bool ChangePassword(string oldPassword, string newPassword)
		{
			LoadUserInfo();
			if (m_passwordProvider == null)
			{
				throw new InvalidOperationException("User has no PasswordProvider set");
			}
			if (m_passwordProvider.ValidatePassword(m_password, oldPassword))
			{
				m_passwordOld = oldPassword;
				m_passwordNew = newPassword;
				m_password = m_passwordProvider.EncryptPassword(newPassword);
				return true;
			}
			return false;
		}

		public virtual byte[] PasswordEncrypted
		{
			get
			{
				LoadUserInfo();
				return m_password;
			}
			// Replaces the bytes only, leaving PasswordNew and PasswordOld as they were.
			set
			{
				LoadUserInfo();
				m_password = value;
			}
		}

		public virtual PasswordProvider PasswordProvider
		{
			get
			{
				LoadUserInfo();
				return m_passwordProvider;
			}
			set
			{
				LoadUserInfo();
				string password = null;

				// Re-encodes the stored password under the new provider. The plain text comes from
				// the old provider when its format is reversible, and a pending m_passwordNew
				// takes precedence. If neither is available the bytes are cleared. With no old
				// provider or no bytes, only the provider is swapped.
				if ((m_passwordProvider != null) && (m_password != null))
				{
					if ((m_passwordProvider.PasswordFormat == PasswordProviderFormat.Cleartext) || (m_passwordProvider.PasswordFormat == PasswordProviderFormat.Encrypted))
					{
						password = m_passwordProvider.DecryptPassword(m_password);
					}
					if (m_passwordNew != null)
					{
						password = m_passwordNew;
					}
					if (password != null)
					{
						m_password = value.EncryptPassword(password);
					}
					else
					{
						m_password = null;
					}
				}
				m_passwordProvider = value;
			}
		}

		internal virtual string PasswordNew
		{
			get
			{
				return m_passwordNew;
			}
		}

		internal virtual string PasswordOld
		{
			get
			{
				return m_passwordOld;
			}
		}

		public virtual bool Removed
		{
			get
			{
				LoadUserInfo();
				return m_removed;
			}
			set
			{
				LoadUserInfo();
				m_removed = value;
			}
		}

		public virtual DateTime RemoveDate
		{
			get
			{
				LoadUserInfo();
				return m_removeDate;
			}
			set
			{
				LoadUserInfo();
				m_removeDate = value;
			}
		}

		public virtual DateTime CreateDate
		{
			get
			{
				LoadUserInfo();
				return m_createDate;
			}
		}

		public virtual string Alias
		{
			get
			{
				LoadUserInfo();
				return m_alias;
			}
			set
			{
				LoadUserInfo();
				m_alias = value;
			}
		}

		public virtual bool LoadedInfo
		{
			get
			{
				return m_loadedInfo;
			}
			// Setting false forces a fresh fetch on the next profile access.
			set
			{
				m_loadedInfo = value;
			}
		}

		public virtual ISiteAccessRights GetSiteAccessRights(ISite site)
		{
			if (site == null)
			{
				throw new ArgumentNullException("site");
			}

			// A staged setting wins. A site staged for removal is not in the dictionary, so the
			// handler's value is returned for it.
			if (m_setSiteAccessRights.ContainsKey(site.ID))
			{
				return m_setSiteAccessRights[site.ID];
			}
			else
			{
				return SecurityHandler.GetUserSiteAccessRights(this, site);
			}
		}

		public virtual IModuleAccessRights GetModuleAccessRights(string module)
		{
			if (m_setModuleAccessRights.ContainsKey(module))
			{
				return m_setModuleAccessRights[module];
			}
			else
			{
				return SecurityHandler.GetUserModuleAccessRights(this, module);
			}
		}

		public virtual ISiteAccessRights GetTotalSiteAccessRights(ISite site)
		{
			if (site == null)
			{
				throw new ArgumentNullException("site");
			}

			// Always asks the handler, ignoring any staged site or module changes.
			return SecurityHandler.GetTotalUserSiteAccessRights(this, site);
		}

		public virtual IModuleAccessRights GetTotalModuleAccessRights(string module)
		{
			return SecurityHandler.GetTotalUserModuleAccessRights(this, module);
		}

		public virtual void SetModuleAccessRights(IModuleAccessRights accessRights, string module)
		{
			// Staging a setting cancels a pending removal of the same module.
			m_setModuleAccessRights[module] = accessRights;
			m_removeModuleAccessRights.Remove(module);
		}

		public virtual void SetSiteAccessRights(ISiteAccessRights accessRights, ISite site)
		{
			if (site == null)
			{
				throw new ArgumentNullException("site");
			}

			m_setSiteAccessRights[site.ID] = accessRights;
			m_removeSiteAccessRights.Remove(site.ID);
		}

		public virtual void RemoveSiteAccessRights(ISite site)
		{
			if (site == null)
			{
				throw new ArgumentNullException("site");
			}

			// Drops any staged setting, then records the removal once even if it is called
			// repeatedly.
			m_setSiteAccessRights.Remove(site.ID);
			// adds removal entry if it doesn't exist
			if (!m_removeSiteAccessRights.Contains(site.ID))
			{
				m_removeSiteAccessRights.Add(site.ID);
			}
		}

		public virtual void RemoveModuleAccessRights(string module)
		{
			m_setModuleAccessRights.Remove(module);
			if (!m_removeModuleAccessRights.Contains(module))
			{
				m_removeModuleAccessRights.Add(module);
			}
		}

		/// <summary>
		/// These return the live collections rather than copies, so changes made through them alter
		/// the staged state directly.
		/// </summary>
		internal virtual List<int> RemovedSiteAccessRights
		{
			get
			{
				return m_removeSiteAccessRights;
			}
		}

		internal virtual List<string> RemovedModuleAccessRights
		{
			get
			{
				return m_removeModuleAccessRights;
			}
		}

		internal virtual Dictionary<int, ISiteAccessRights> SiteAccessRights
		{
			get
			{
				return m_setSiteAccessRights;
			}
		}

		internal virtual Dictionary<string, IModuleAccessRights> ModuleAccessRights
		{
			get
			{
				return m_setModuleAccessRights;
			}
		}

		public virtual GroupCollection Groups
		{
			get
			{
				if (m_groups == null)
				{
					// Fetched once; subscribing to Change lets GroupsChanged report later edits to
					// the collection.
					m_groups = SecurityHandler.GetUserGroups(this);
					m_groups.Change += new EventHandler(Groups_Change);
				}
				return m_groups;
			}
		}

		public virtual bool GroupsChanged
		{
			get
			{
				return m_groupsChanged;
			}
		}

		public virtual void Groups_Change(object sender, EventArgs e)
		{
			m_groupsChanged = true;
		}

		protected virtual void LoadUserInfo()
		{
			if (!LoadedInfo)
			{
				IUser user = SecurityHandler.GetUser(ID, true);

				// Marked loaded even when the handler returns null, so a missing user is not
				// fetched again and the stub defaults remain.
				LoadedInfo = true;

				if (user != null)
				{
					m_birthDate = user.BirthDate;
					m_culture = user.Culture;
					m_email = user.EMail;
					m_givenName = user.GivenName;
					// Provider and bytes are copied straight into the fields, bypassing the
					// PasswordProvider setter's re-encoding.
					m_passwordProvider = user.PasswordProvider;
					m_password = user.PasswordEncrypted;
					m_surName = user.SurName;
					m_userName = user.UserName;
					m_removed = user.Removed;
					m_removeDate = user.RemoveDate;
					m_createDate = user.CreateDate;
					m_alias = user.Alias;
				}
			}
		}

		public virtual IAdministrativeAccessRights AdministrativeAccessRights
		{
			get
			{
				// Cached after the first fetch; a null result means the handler is asked again on
				// the next read. The setter replaces the cached value.
				if (m_adminAccessRights != null)
				{
					return m_adminAccessRights;
				}

				m_adminAccessRights = SecurityHandler.GetUserAdministrativeAccessRights(this);

				return m_adminAccessRights;
			}

			set
			{
				m_adminAccessRights = value;
			}
		}

		public virtual IAdministrativeAccessRights TotalAdministrativeAccessRights
		{
			get
			{
				// Merges the direct rights with the inherited ones on every read; the result is
				// not cached.
				return AdministrativeAccessRights.Merge(SecurityHandler.GetInheritedUserAdministrativeAccessRights(this));
			}
		}

		public virtual string[] CacheKey
		{
			get
			{
				return m_cacheKey;
			}
		}

		/// <summary>
		/// Static, so other code can build a user's key from an ID without an instance.
		/// </summary>
		internal static string[] ConstructCacheKey(int id)
		{
			return new string[] { "GarlaZa.Security", "User", id.ToString() };
		}
	}
}
