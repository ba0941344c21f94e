/*
 * A typed list of IModule objects built on CollectionBase. Adds, removes, indexing, sorting and
 * enumerator creation each take the same private lock. Sorting wraps the inner list with
 * ArrayList.Adapter, so the collection's own order changes rather than a copy's. A returned
 * enumerator then walks the list by index without holding the lock.
 */
using System;
using System.Collections;

namespace GarlaZa.Core.Modules
{
	[Serializable]
	public class ModuleCollection : CollectionBase, IEnumerable
	{
		private object m_lock = new object();

		public ModuleCollection()
		{
		}

		public void Add(IModule module)
		{
			lock(this.m_lock)
			{
				this.List.Add(module) ;
			}
		}

		public void Remove(IModule module)
		{
			lock(this.m_lock)
			{
				this.List.Remove(module);
			}
		}

		public void Sort(IComparer comparer)
		{
			lock(this.m_lock)
			{
				ArrayList arrList = ArrayList.Adapter(this.List);
				arrList.Sort (0,arrList.Count,comparer);
			}
		}

		public IModule this[int index]
		{
			get
			{
				IModule element;
				lock(this.m_lock)
				{
					element = (IModule) this.List[index];
				}
				return element;
			}

			set
			{
				lock(this.m_lock)
				{
					this.List[index] = value;
				}
			}
		}

		new public ModuleEnumerator GetEnumerator()
		{

			ModuleEnumerator enumerator;
			lock(this.m_lock)
			{
				enumerator = new ModuleEnumerator(this) ;
			}
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{

			IEnumerator enumerator;
			lock(this.m_lock)
			{
				enumerator = this.GetEnumerator() ;
			}
			return enumerator ;
		}

	}
}
