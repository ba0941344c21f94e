/*
 * Walks a UserCollection by index and returns typed IUser items. The index starts at -1, so the
 * first MoveNext lands on item 0.
 */
namespace GarlaZa.Core.Modules.Security
{
	[System.Serializable()]
	public class UserEnumerator : System.Collections.IEnumerator
	{
		#region Member-Variablen

		private UserCollection m_collection;
		private int m_index = -1;

		#endregion

		#region Konstruktoren

		public UserEnumerator(UserCollection collection)
		{
			m_collection = collection;
		}

		#endregion

		public void Reset()
		{
			m_index = -1;
		}

		public bool MoveNext()
		{
			m_index++;
			// Count is read again on each step, so items added during the walk are still visited.
			return m_index < m_collection.Count;
		}

		public IUser Current
		{
			get { return m_collection[m_index]; }
		}

		object System.Collections.IEnumerator.Current
		{
			get { return Current; }
		}
	}
}
