/*
 * Walks a ModuleCollection by index, starting at -1. Current is only valid after MoveNext returns
 * true. On an empty collection, the first MoveNext moves to 0 and returns false.
 */
using System;
using System.Collections;

namespace GarlaZa.Core.Modules
{
	public class ModuleEnumerator : IEnumerator
	{
		private ModuleCollection m_collection;
		private int m_index = -1;

		public ModuleEnumerator(ModuleCollection collection)
		{
			m_collection = collection;
		}

		public void Reset()
		{
			m_index = -1;
		}

		public bool MoveNext()
		{
			m_index++;
			return (m_index < m_collection.Count);
		}

		public IModule Current
		{
			get
			{
				return m_collection[m_index];
			}
		}

		#region IEnumerator Members

		object IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}

		#endregion
	}
}
