using System;
using System.Collections.Generic;
using System.Collections;

namespace GarlaZa.Core.Cache
{
    /// <summary>
    /// Enumerates by index over the live collection, so items added or removed meanwhile shift what
    /// is returned.
    /// </summary>
    [Serializable()]
    public class CacheableEnumerator<TItem, TCollection> : IEnumerator<TItem> 
        where TItem : ICloneable
        where TCollection : CacheableCollectionBase<TItem, TCollection>, new()
    {
        private CacheableCollectionBase<TItem, TCollection> m_collection;
        private int m_index = -1;

        /// <summary>
        /// Create an enumerator for the collection
        /// </summary>
        /// <param name="collection"></param>
        protected internal CacheableEnumerator(CacheableCollectionBase<TItem, TCollection> collection)
        {
            this.m_collection = collection;
        }
        #region IEnumerator<TItem> Members

        #region IEnumerator Members

        /// <summary>
        /// Resets the enumerator
        /// </summary>
        public void Reset()
        {
            this.m_index = -1;
        }
        #endregion

        /// <summary>
        /// Move to the next item
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            // The index starts at -1, so the first call moves to item 0; an empty collection
            // returns false at once.
            m_index++;
            return m_index < this.m_collection.Count;
        }

        /// <summary>
        /// Gets the current item in the iteration
        /// </summary>
        public TItem Current
        {
            // Valid only after MoveNext has returned true; otherwise the indexer throws.
            get { return this.m_collection[this.m_index]; }
        }

        /// <summary>
        /// Gets the object for the current item in the iteration
        /// </summary>
        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        /// <summary>
        /// All done
        /// </summary>
        public void Dispose()
        {

        }
        #endregion
    }
}
