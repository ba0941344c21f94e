using System.Collections;

namespace GarlaZa.Core.Modules
{
	/// <summary>
	/// Represents a collection of ModuleTreeNode objects.
	/// </summary>
	[System.Serializable()]
	public class ModuleTreeNodeCollection : CollectionBase, IEnumerable
	{
		/// <summary>
		/// Private lock object; the base class list is not itself synchronized by these locks.
		/// </summary>
		private object m_lock = new object();

		/// <summary>
		/// Constructs an empty instance of the ModuleTreeNodeCollection class
		/// </summary>
		public ModuleTreeNodeCollection()
		{
		}

		/// <summary>
		/// Adds an item to the collection
		/// </summary>
		/// <param name="node">The item to add</param>
		public void Add(ModuleTreeNode node)
		{
			lock (m_lock)
			{
				this.List.Add(node);
			}
		}

		/// <summary>
		/// Removes an item from the collection
		/// </summary>
		/// <param name="node">The item to remove</param>
		public void Remove(ModuleTreeNode node)
		{
			lock (m_lock)
			{
				this.List.Remove(node);
			}
		}

		/// <summary>
		/// Sorts in place through an adapter over the inner list, so no copy is made.
		/// </summary>
		public void Sort(IComparer comparer)
		{
			lock (m_lock)
			{
				// ArrayList.Adapter wraps the IList, so the sort reorders the collection's own
				// storage.
				ArrayList arrayList = ArrayList.Adapter(this.List);
				arrayList.Sort(0, arrayList.Count, comparer);
			}
		}

		public ModuleTreeNode this[int index]
		{
			get
			{
				lock (m_lock)
				{
					return (ModuleTreeNode)List[index];
				}
			}
			set
			{
				lock (m_lock)
				{
					this.List[index] = value;
				}
			}
		}

		/// <summary>
		/// The enumerator reads the live collection by index, so the lock covers creation only, not
		/// the iteration.
		/// </summary>
		public new ModuleTreeNodeEnumerator GetEnumerator()
		{
			lock (m_lock)
			{
				return new ModuleTreeNodeEnumerator(this);
			}
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			lock (m_lock)
			{
				return GetEnumerator();
			}
		}

		#endregion
	}
}
