/*
 * Walks a SiteCollection by index and returns ISite items. The index starts at -1, so the first
 * MoveNext reaches item 0.
 */
using System.Collections;

namespace GarlaZa.Core.Modules
{
	public class SiteEnumerator : IEnumerator
	{
		#region Member-Variablen

		private SiteCollection m_collection;
		private int m_index = -1;

		#endregion

		#region Konstruktoren

		public SiteEnumerator(SiteCollection collection)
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
			// Count is read on each call, so growth during the walk is seen.
			return m_index < m_collection.Count;
		}

		public ISite Current
		{
			get { return m_collection[m_index]; }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}
	}
}
