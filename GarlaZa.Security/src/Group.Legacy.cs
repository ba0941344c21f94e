/*
 * Models a group whose site and module access rights can be edited in memory: pending assignments
 * sit in two Hashtables, pending removals in two ArrayLists, and reads prefer a pending assignment
 * over the value from the SecurityHandler. Internal properties expose these pending edits.
 * Administrative rights are loaded from the handler once per instance and merged with inherited
 * rights on demand. GroupCollection holds groups and raises a Change event on adds, removals and
 * clears, GroupEnumerator walks it by index, and InfiniteIterationsException carries the group and
 * direction of an assignment that would make inheritance loop.
 */
using System;
using System.Collections;

namespace GarlaZa.Security {
	#region Group class
	[Serializable]
	public abstract class Group {
		private int m_id;
		private string m_name;
		private SecurityHandler m_securityHandler;
		private AdministrativeAccessRights m_adminAccessRights;

		/// <summary>
		/// Pending edits are keyed by site id or module name; a key is never in both the set table
		/// and the remove list, because setting removes it from the list and removing deletes it
		/// from the table.
		/// </summary>
		private Hashtable m_setSiteAccessRights = new Hashtable();
		private Hashtable m_setModuleAccessRights = new Hashtable();
		private ArrayList m_removeSiteAccessRights = new ArrayList();
		private ArrayList m_removeModuleAccessRights = new ArrayList();

		public Group(SecurityHandler securityHandler) {
			m_securityHandler = securityHandler;
		}
		#region Properties and methods
		public virtual int ID {
			set {
				m_id = value;
			}
			get {
				return m_id;
			}
		}

		public virtual string Name {
			set {
				m_name = value;
			}
			get {
				return m_name;
			}
		}

		/// <summary>
		/// A pending assignment wins; otherwise the handler's value is returned. After
		/// RemoveSiteAccessRights the handler's value is returned again, because the removal is
		/// only recorded in the list.
		/// </summary>
		public virtual SiteAccessRights GetSiteAccessRights(int siteId) {
			if (m_setSiteAccessRights.Contains(siteId)) {
				return (SiteAccessRights) m_setSiteAccessRights[siteId];
			}
			else {
				return m_securityHandler.GetGroupSiteAccessRights(m_id, siteId);
			}
		}

		/// <summary>
		/// Same lookup order as GetSiteAccessRights, keyed by module name.
		/// </summary>
		public virtual ModuleAccessRights GetModuleAccessRights(string module) {
			if (m_setModuleAccessRights.Contains(module)) {
				return (ModuleAccessRights) m_setModuleAccessRights[module];
			}
			else {
				return m_securityHandler.GetGroupModuleAccessRights(m_id, module);
			}
		}

		public virtual SiteAccessRights GetTotalSiteAccessRights(int siteId) {
			return m_securityHandler.GetTotalGroupSiteAccessRights(this, siteId);
		}

		public virtual ModuleAccessRights GetTotalModuleAccessRights(string module) {
			return m_securityHandler.GetTotalGroupModuleAccessRights(this, module);
		}

		public virtual void SetModuleAccessRights(ModuleAccessRights accessRights, string module) {
			m_setModuleAccessRights[module] = accessRights;
			m_removeModuleAccessRights.Remove(module);
		}

		public virtual void SetSiteAccessRights(SiteAccessRights accessRights, int siteId) {
			m_setSiteAccessRights[siteId] = accessRights;
			m_removeSiteAccessRights.Remove(siteId);
		}

		/// <summary>
		/// Drops any pending assignment and records the site id once, however often it is called.
		/// </summary>
		public virtual void RemoveSiteAccessRights(int siteId) {
			m_setSiteAccessRights.Remove(siteId);
			if (!m_removeSiteAccessRights.Contains(siteId)) {
				m_removeSiteAccessRights.Add(siteId);
			}
		}

		public virtual void RemoveModuleAccessRights(string module) {
			m_setModuleAccessRights.Remove(module);
			if (!m_removeModuleAccessRights.Contains(module)) {
				m_removeModuleAccessRights.Add(module);
			}
		}

		internal ArrayList RemovedSiteAccessRights {
			get {
				return m_removeSiteAccessRights;
			}
		}

		internal ArrayList RemovedModuleAccessRights {
			get {
				return m_removeModuleAccessRights;
			}
		}

		/// <summary>
		/// These return the live collections, so a caller that changes them changes this group's
		/// pending edits.
		/// </summary>
		internal Hashtable SiteAccessRights {
			get {
				return m_setSiteAccessRights;
			}
		}

		internal Hashtable ModuleAccessRights {
			get {
				return m_setModuleAccessRights;
			}
		}

		/// <summary>
		/// Loaded from the handler on first read and then kept, so later reads do not see stored
		/// changes until a new value is assigned; if the handler returns null, the next read asks
		/// again.
		/// </summary>
		public virtual AdministrativeAccessRights AdministrativeAccessRights {
			get {
				if (m_adminAccessRights != null) {
					return m_adminAccessRights;
				}
				else {
					m_adminAccessRights = m_securityHandler.GetGroupAdministrativeAccessRights(ID);
					return m_adminAccessRights;
				}
			}
			set {
				m_adminAccessRights = value;
			}
		}

		/// <summary>
		/// Builds a new object on every read, OR-ing this group's own rights, loaded first if
		/// needed, with those the handler reports as inherited.
		/// </summary>
		public virtual AdministrativeAccessRights TotalAdministrativeAccessRights {
			get {
				return AdministrativeAccessRights.Merge(m_securityHandler.GetInheritedGroupAdministrativeAccessRights(this));
			}
		}
		#endregion
		public abstract UserCollection Users { get; }
		public abstract GroupCollection Groups { get; }
		public abstract GroupCollection ParentGroups { get; }
		public abstract bool GroupsChanged { get; }
		public abstract bool ParentGroupsChanged { get; }
		public abstract bool UsersChanged { get; }
	}
	#endregion

	#region GroupCollection class
	[Serializable]
	public class GroupCollection : System.Collections.CollectionBase, System.Collections.IEnumerable {

		/// <summary>
		/// Raised by Add and Remove and by the CollectionBase hooks for removal and Clear;
		/// assigning through the indexer or calling Sort does not raise it.
		/// </summary>
		public event EventHandler Change;
		private void OnChange() {
			if (Change != null) {
				Change(this, new EventArgs());
			}
		}
		#region Properties and methods
		public void Add(Group group) {
			List.Add(group);
			OnChange();
		}

		public void Remove(Group group) {
			List.Remove(group);
			OnChange();
		}

		protected override void OnClearComplete() {
			OnChange();
			base.OnClearComplete ();
		}

		protected override void OnRemoveComplete(int index, object value) {
			OnChange();
			base.OnRemoveComplete (index, value);
		}

		/// <summary>
		/// ArrayList.Adapter sorts the wrapped list in place through its indexer, so the collection
		/// itself is reordered.
		/// </summary>
		public void Sort(IComparer comparer) {
			ArrayList sortedArray = ArrayList.Adapter(List);
			sortedArray.Sort(0, sortedArray.Count, comparer);
		}

		public Group this[int index] {
			get { return (Group) List[index]; }
			set { List[index] = value; }
		}
		#endregion
		#region IEnumerable implementation
		/// <summary>
		/// Hides CollectionBase.GetEnumerator so foreach over a GroupCollection yields Group
		/// values; the explicit interface version returns the same enumerator.
		/// </summary>
		public new GroupEnumerator GetEnumerator() {
			return new GroupEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion
	}
	#endregion

	#region GroupEnumerator class
	[Serializable]
	public class GroupEnumerator : System.Collections.IEnumerator {
		#region Implementation
		private GroupCollection m_collection;
		/// <summary>
		/// Starts before the first item; Current is valid only after MoveNext returns true, and it
		/// reads the live collection by index.
		/// </summary>
		private int m_index = -1;

		public GroupEnumerator(GroupCollection collection) {
			m_collection = collection;
		}

		public void Reset() {
			m_index = -1;
		}

		public bool MoveNext() {
			m_index++;
			return (m_index < m_collection.Count);
		}

		public Group Current {
			get { 
				return m_collection[m_index];
			}
		}

		object System.Collections.IEnumerator.Current {
			get {
				return this.Current;
			}
		}
		#endregion
	}
	#endregion

	#region InfiniteIterationsException
	/// <summary>
	/// Exception thrown, when a attempt to assign a group in a illegaly way,
	/// is made.
	/// </summary>
	[Serializable]
	public class InfiniteIterationsException : Exception {
		private Group m_causingGroup;
		private InfiniteDirection m_direction;

		public InfiniteIterationsException(string message, Group causingGroup, InfiniteDirection direction) : base(message) {
			m_causingGroup = causingGroup;
			m_direction = direction;
		}

		/// <summary>
		/// Leaves CausingGroup null and Direction at its enum default.
		/// </summary>
		public InfiniteIterationsException() : base("This tree will result in infinite iterations") {}
		/// <summary>
		/// Property identifying the group triggering the execption.
		/// </summary>
		public Group CausingGroup {
			get {
				return m_causingGroup;
			}
		}
		/// <summary>
		/// Property identifying the direction of the illegal inheritance.
		/// </summary>
		public InfiniteDirection Direction {
			get {
				return m_direction;
			}
		}
	}
	#endregion
}
