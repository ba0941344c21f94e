namespace GarlaZa.Core.Modules.Security
{
	[System.Serializable()]
	public class UserCollection : System.Collections.CollectionBase, System.Collections.IEnumerable
	{
		#region Konstruktoren

		public UserCollection()
			: base()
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

		/// <summary>Fügt den Benutzer der Liste hinzu und löst Change aus</summary>
		public void Add(IUser user)
		{
			List.Add(user);
			// Change fires after the add, so handlers see the new user.
			OnChange();
		}

		/// <summary>Entfernt den Benutzer aus der Liste und löst Change aus</summary>
		public void Remove(IUser user)
		{
			// Change fires once, from OnRemoveComplete after the removal; an absent user makes
			// List.Remove throw before any Change.
			List.Remove(user);
		}

		/// <summary>
		/// Clear and RemoveAt also pass through these hooks and raise Change; the indexer setter
		/// does not.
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
			// Adapter wraps List without copying, so this sorts in place and raises no Change.
			System.Collections.ArrayList list = System.Collections.ArrayList.Adapter(List);
			list.Sort(0, list.Count, comparer);
		}

		#region Eigenschaften

		public IUser this[int index] {
			get { return (IUser)List[index]; }
			set { List[index] = value; }
		}

		#endregion

		#region Enumeratoren

		public UserEnumerator GetEnumerator()
		{
			return new UserEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
