/*
 * Represents a user whose profile fields can be fetched lazily from a SecurityHandler and whose
 * site and module access-right edits are staged in memory. It also provides a collection and an
 * enumerator for such users. When a user is built with quickLoad true, the first read or write of
 * any profile property calls LoadUserInfo, which fetches a full copy through the handler and
 * copies its fields in. Access-right lookups check the staged edits first and fall back to the
 * handler. The staged sets and removals are exposed internally so code in the assembly can act on
 * them. UserCollection raises Change on adds, removals and clears, and UserEnumerator walks it by
 * index.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;

namespace GarlaZa.Security
{
	/// <summary>
	/// Summary description for User.
	/// </summary>
	[ Serializable ]
	public abstract class User
	{
		private AdministrativeAccessRights m_adminAccessRights;
		private SecurityHandler m_securityHandler;
		private DateTime m_birthDate;
		private string m_email;
		private string m_givenName;
		private string m_surName;
		private string m_userName;
		private int m_id;
		private CultureInfo m_culture;
		private string m_password;
		/// <summary>
		/// Staged site rights keyed by site id. A site id is never in both this table and
		/// m_removeSiteAccessRights, because Set and Remove each take it out of the other.
		/// </summary>
		private Hashtable m_setSiteAccessRights = new Hashtable();
		private Hashtable m_setModuleAccessRights = new Hashtable();
		private ArrayList m_removeSiteAccessRights = new ArrayList();
		private ArrayList m_removeModuleAccessRights = new ArrayList();
		private bool m_removed = false;
		private DateTime m_removeDate = DateTime.MinValue;
		private DateTime m_createDate;
		/// <summary>
		/// True means the profile fields are current. The quickLoad constructor sets it to false so
		/// that the first profile access triggers a fetch.
		/// </summary>
		private bool m_loadedInfo = true;

		public abstract GroupCollection Groups
		{
			get;
		}

		public abstract bool GroupsChanged
		{
			get;
		}

		public User( int id, SecurityHandler securityHandler, DateTime createDate )
		{
			m_id = id;
			m_securityHandler = securityHandler;
			m_createDate = createDate;
		}

		/// <summary>
		/// Changes the id that later handler lookups use. An AdministrativeAccessRights value that
		/// was already cached is kept.
		/// </summary>
		internal void SetID(int userId)
		{
			m_id = userId;
		}
		public User( int id, bool quickLoad, SecurityHandler securityHandler, DateTime createDate )
		{
			m_id = id;
			m_loadedInfo = !quickLoad;
			m_securityHandler = securityHandler;
			m_createDate = createDate;
		}

		/// <summary>
		/// Every profile accessor calls LoadUserInfo first, so a quick-loaded user is filled before
		/// the read. This also stops a value set here from being overwritten later by a delayed
		/// load.
		/// </summary>
		public virtual DateTime BirthDate
		{
			get
			{
				LoadUserInfo();
				return m_birthDate;
			}
			set
			{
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
		/// Reading ID never triggers a fetch, and LoadUserInfo depends on that because it uses ID
		/// for its lookup.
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
				LoadUserInfo();
				return m_password;
			}

			set
			{
				LoadUserInfo();
				m_password = value;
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

		/// <summary>
		/// The constructor supplies this value, but a lazy load replaces it with the fetched user's
		/// value.
		/// </summary>
		public virtual DateTime CreateDate
		{
			get
			{
				LoadUserInfo();
				return m_createDate;
			}
		}

		public bool LoadedInfo
		{
			get
			{
				return m_loadedInfo;
			}

			set
			{
				m_loadedInfo = value;
			}
		}

		/// <summary>
		/// Staged rights win over stored ones: after SetSiteAccessRights(r, 5),
		/// GetSiteAccessRights(5) returns r without asking the handler. A site whose rights were
		/// removed falls through to the handler.
		/// </summary>
		public virtual SiteAccessRights GetSiteAccessRights(int siteId)
		{
			if (m_setSiteAccessRights.Contains(siteId))
				return (SiteAccessRights) m_setSiteAccessRights[siteId];
			else
				return m_securityHandler.GetUserSiteAccessRights( m_id, siteId );			
		}

		public virtual ModuleAccessRights GetModuleAccessRights(string module)
		{
			if (m_setModuleAccessRights.Contains(module))
				return (ModuleAccessRights) m_setModuleAccessRights[module];
			else
				return m_securityHandler.GetUserModuleAccessRights( m_id, module );
		}

		public virtual SiteAccessRights GetTotalSiteAccessRights(int siteId)
		{
			return m_securityHandler.GetTotalUserSiteAccessRights( this, siteId );
		}

		public virtual ModuleAccessRights GetTotalModuleAccessRights(string module)
		{
			return m_securityHandler.GetTotalUserModuleAccessRights( this, module ); 
		}

		/// <summary>
		/// Stages the rights and cancels any pending removal for the same module, so the most
		/// recent call wins.
		/// </summary>
		public virtual void SetModuleAccessRights( ModuleAccessRights accessRights, string module )
		{
			m_setModuleAccessRights[module] = accessRights;
			m_removeModuleAccessRights.Remove(module);
		}

		public virtual void SetSiteAccessRights( SiteAccessRights accessRights, int siteId )
		{
			m_setSiteAccessRights[siteId] = accessRights;
			m_removeSiteAccessRights.Remove(siteId);
		}

		/// <summary>
		/// Drops any staged set for the site and queues the removal once, so repeated calls leave a
		/// single entry.
		/// </summary>
		public virtual void RemoveSiteAccessRights( int siteId )
		{
			m_setSiteAccessRights.Remove(siteId);
			if (!m_removeSiteAccessRights.Contains(siteId))
				m_removeSiteAccessRights.Add(siteId);
		}

		public virtual void RemoveModuleAccessRights( string module )
		{
			m_setModuleAccessRights.Remove(module);
			if (!m_removeModuleAccessRights.Contains(module))
				m_removeModuleAccessRights.Add(module);
		}

		/// <summary>
		/// These internal properties return the live collections, so changes made through them
		/// alter the staged edits directly.
		/// </summary>
		internal ArrayList RemovedSiteAccessRights
		{
			get
			{
				return m_removeSiteAccessRights;
			}
		}
		
		internal ArrayList RemovedModuleAccessRights
		{
			get
			{
				return m_removeModuleAccessRights;
			}
		}

		internal Hashtable SiteAccessRights
		{
			get
			{
				return m_setSiteAccessRights;
			}
		}

		internal Hashtable ModuleAccessRights
		{
			get
			{
				return m_setModuleAccessRights;
			}
		}

		/// <summary>
		/// LoadedInfo is set to true before the copy because each property setter below calls
		/// LoadUserInfo again. Without that, the copy would start another fetch. If the handler
		/// returns null, the flag still stays true and the fields keep their defaults, so no retry
		/// happens.
		/// </summary>
		protected virtual void LoadUserInfo()
		{
			if (!LoadedInfo)
			{
				User user =	m_securityHandler.GetUser(ID, true);
				LoadedInfo = true;
				if (user != null)
				{
					BirthDate = user.BirthDate;
					Culture = user.Culture;
					EMail = user.EMail;
					GivenName = user.GivenName;
					PassWord = user.PassWord;
					SurName = user.SurName;
					UserName = user.UserName;
					Removed = user.Removed;
					RemoveDate = user.RemoveDate;
					// This is written to the field directly because CreateDate has no setter.
					m_createDate = user.CreateDate;
				}
			}
		}

		/// <summary>
		/// The value is fetched from the handler on first read and then cached. A null result is
		/// not cached, so the next read asks the handler again.
		/// </summary>
		public virtual AdministrativeAccessRights AdministrativeAccessRights
		{
			get
			{
				if (m_adminAccessRights != null)
					return m_adminAccessRights;
				
				m_adminAccessRights = m_securityHandler.GetUserAdministrativeAccessRights( ID );
				return m_adminAccessRights;
			}
			set
			{
				m_adminAccessRights = value;
			}
		}

		public virtual AdministrativeAccessRights TotalAdministrativeAccessRights
		{
			get
			{
				// Combines the user's own rights with the ones the handler reports as inherited.
				// The result is computed again on every read.
				return AdministrativeAccessRights.Merge(m_securityHandler.GetInheritedUserAdministrativeAccessRights( this ));
			}
		}
	}

	/// <summary>
	/// Summery description for UserCollection
	/// </summary>
	[ Serializable ]
	public class UserCollection : System.Collections.CollectionBase, System.Collections.IEnumerable
	{
		/// <summary>
		/// Raised before Add and Remove change the list, and after Clear or a removal by index.
		/// Replacing an item through the indexer and calling Sort raise nothing.
		/// </summary>
		public event EventHandler Change;

		private void OnChange()
		{
			if (Change != null)
				Change( this, new System.EventArgs() );
		}

		public void Add( User user )
		{													
			this.OnChange();
			List.Add( user );
		}

		/// <summary>
		/// Change fires here and again from OnRemoveComplete, so one Remove raises it twice. If the
		/// user is not in the list, CollectionBase throws ArgumentException after the first Change
		/// has already fired.
		/// </summary>
		public void Remove( User user )
		{
			this.OnChange();
			List.Remove( user );
		}

		protected override void OnClearComplete()
		{
			OnChange();
			base.OnClearComplete ();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OnChange();
			base.OnRemoveComplete(index, value);
		}

		public void Sort(System.Collections.IComparer comparer)
		{
			// ArrayList.Adapter wraps List without copying it, so the sort reorders this
			// collection in place.
			System.Collections.ArrayList list = System.Collections.ArrayList.Adapter(List);
			list.Sort(0, list.Count, comparer);
		}

		public User this[int index]
		{
			get			{ return (User)List[index]; }
			set			{ List[index] = value; }
		}

		public UserEnumerator GetEnumerator()
		{
			return new UserEnumerator( this );
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Summery description for UserEnumerator.
	/// </summary>
	
	[ Serializable ]
	public class UserEnumerator : System.Collections.IEnumerator
	{
		private UserCollection m_collection;
		/// <summary>
		/// A value of -1 puts the cursor before the first item, so the first MoveNext lands on
		/// index 0.
		/// </summary>
		private int m_index = -1;

		public UserEnumerator( UserCollection collection )
		{
			m_collection = collection;
		}

		public void Reset()
		{
			m_index = -1;
		}
	
		/// <summary>
		/// Count is read on each call, so the enumerator follows the live collection and does not
		/// detect changes made during enumeration. For 3 users, the calls return true, true and
		/// true, then false at index 3.
		/// </summary>
		public bool MoveNext()
		{
			m_index++;
			return m_index < m_collection.Count;
		}

		/// <summary>
		/// Reading Current before the first MoveNext, or after MoveNext returns false, uses an
		/// index outside the list, and the list throws.
		/// </summary>
		public User Current
		{
			get
			{
				return m_collection[m_index];
			}
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}


	}
}
