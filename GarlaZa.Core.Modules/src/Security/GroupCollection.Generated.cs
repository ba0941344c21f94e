namespace GarlaZa.Core.Modules.Security
{
	[System.Serializable()]
	public class GroupCollection : System.Collections.CollectionBase, System.Collections.IEnumerable
	{
		#region Konstruktoren

		public GroupCollection() : base()
		{
		}

		#endregion

		public event System.EventHandler Change;

		/// <summary>Löst Change-Ereigniss aus</summary>
		private void OnChange()
		{
			if (this.Change != null) {
				this.Change(this, new System.EventArgs());
			}
		}

		/// <summary>Fügt die Gruppe der Liste hinzu und löst Change aus</summary>
		public void Add(IGroup group)
		{
			List.Add(group);
			// Change fires after the add, so handlers see the new group.
			OnChange();

		}

		/// <summary>Entfernt die Gruppe aus der Liste und löst Change aus</summary>
		public void Remove(IGroup group)
		{
			// Change fires once, from OnRemoveComplete after the removal; an absent group makes
			// List.Remove throw before any Change.
			List.Remove(group);
		}

		/// <summary>
		/// Clear and RemoveAt also raise Change through these hooks.
		/// </summary>
		protected override void OnClearComplete()
		{
			OnChange();
			base.OnClearComplete();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OnChange();
			base.OnRemoveComplete(index, value);
		}

		/// <summary>Sortiert die Liste anhand des angegebenen Comparable-Objektes</summary>
		public void Sort(System.Collections.IComparer comparer)
		{
			System.Collections.ArrayList list = System.Collections.ArrayList.Adapter(List);
			// Sorts in place through the adapter; no Change is raised.
			list.Sort(0, list.Count, comparer);
		}

		#region Eigenschaften

		public IGroup this[int index] {
			get { return (IGroup)List[index]; }
			set { List[index] = value; }
		}

		#endregion

		#region Enumeratoren

		public GroupEnumerator GetEnumerator()
		{
			return new GroupEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
