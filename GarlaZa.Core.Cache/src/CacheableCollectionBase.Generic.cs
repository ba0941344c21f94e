using System;
using System.Collections;
using System.Collections.Generic;

namespace GarlaZa.Core.Cache
{
    /// <summary>
    /// Typed cacheable collection; TCollection is the concrete type itself so Clone can create a
    /// writable instance of it.
    /// </summary>
    [Serializable()]
    public abstract class CacheableCollectionBase<TItem, TCollection> : CacheableCollectionBase, IEnumerable<TItem>, ICloneable
        where TItem : ICloneable
        where TCollection : CacheableCollectionBase<TItem, TCollection>, new()
    {
        /// <summary>
        /// A private lock object is used so outside code cannot lock on the same instance.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Initializes an instance of <see cref="CacheableCollectionBase{TItem, TCollection}"/>
        /// </summary>
        public CacheableCollectionBase()
        {
        }

        /// <summary>
        /// Initializes an instance of <see cref="CacheableCollectionBase{TItem, TCollection}"/> with
        /// items in the copyCollection
        /// </summary>
        /// <param name="copyCollection"></param>
        public CacheableCollectionBase(ICollection copyCollection)
        {
            // Every element must be a TItem, otherwise the cast in the loop throws.
            foreach (TItem item in copyCollection)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Add item to the collection
        /// </summary>
        /// <param name="item"></param>
        public void Add(TItem item)
        {
            lock (this.m_lock)
            {
                base.List.Add(item);
            }
        }

        /// <summary>
        /// Removes item from collection
        /// </summary>
        /// <param name="item"></param>
        public void Remove(TItem item)
        {
            lock (this.m_lock)
            {
                base.List.Remove(item);
            }
        }

        /// <summary>
        /// Sorts the items in the collection
        /// </summary>
        /// <param name="comparer"></param>
        public void Sort(IComparer comparer)
        {
            // Sorting goes through the list wrapper, so a read-only collection throws from OnSet.
            lock (this.m_lock)
            {
                ArrayList list = ArrayList.Adapter(base.List);
                list.Sort(0, list.Count, comparer);
            }
        }

        /// <summary>
        /// Default indexer for getting and setting items
        /// in collection by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public TItem this[int index]
        {
            get
            {
                TItem item;

                lock (this.m_lock)
                {
                    item = (TItem)this.List[index];
                }
                return item;
            }
            set
            {
                lock (this.m_lock)
                {
                    this.List[index] = value;
                }
            }
        }
        #region IEnumerable<TItem> Members

        /// <summary>
        /// Gets an enumerator for the collection
        /// </summary>
        /// <returns></returns>
        public IEnumerator<TItem> GetEnumerator()
        {
            IEnumerator<TItem> enumerator;

            lock (this.m_lock)
            {
                // The lock covers only creating the enumerator, not the enumeration itself, so
                // later changes can show up while iterating.
                enumerator = new CacheableEnumerator<TItem, TCollection>(this);
            }

            return enumerator;
        }

        #endregion

        /// <summary>
        /// Do a deep clone of the collection
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            TCollection copyCollection = new TCollection();

            foreach (TItem item in this)
            {
                copyCollection.Add((TItem)item.Clone());
            }

            return copyCollection;
        }
    }
}
