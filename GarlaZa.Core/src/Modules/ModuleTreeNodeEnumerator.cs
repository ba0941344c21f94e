/*
 * Walks a ModuleTreeNodeCollection by index from -1. Each Current read goes through the
 * collection's locking indexer. No lock is held between calls, so adds or removals during a walk
 * shift what later steps see.
 */
using System;
using System.Collections;

namespace GarlaZa.Core.Modules
{
	public class ModuleTreeNodeEnumerator : IEnumerator
	{
		private ModuleTreeNodeCollection m_collection;
		private int m_index = -1;

		public ModuleTreeNodeEnumerator(ModuleTreeNodeCollection collection)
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

		public ModuleTreeNode Current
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
