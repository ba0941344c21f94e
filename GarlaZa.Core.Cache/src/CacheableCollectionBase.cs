/*
 * Adds a read-only switch to CollectionBase: the clear, insert, remove and set hooks check the
 * flag first and throw InvalidOperationException when it is on. Only this assembly can set the
 * flag. CacheHandler turns it on when a collection is stored, so a cached collection must be
 * cloned before it is changed.
 */
using System;
using System.Collections;

namespace GarlaZa.Core.Cache
{
    [Serializable()]
    public abstract class CacheableCollectionBase : CollectionBase
    {
        private bool m_readOnly = false;

        /// <summary>
        /// Creates a new instance of <see cref="CacheableCollectionBase"/>
        /// </summary>
        protected CacheableCollectionBase()
        {
        }

        public bool ReadOnly
        {
            get
            {
                return this.m_readOnly;
            }
        }

        internal void SetReadOnly(bool state)
        {
            this.m_readOnly = state;
        }

        protected override void OnClear()
        {
            this.ValidateReadOnly();
            // The check runs before the change happens, so a rejected call leaves the list
            // untouched.
            base.OnClear();
        }

        protected override void OnInsert(int index, object value)
        {
            this.ValidateReadOnly();
            base.OnInsert(index, value);
        }

        protected override void OnRemove(int index, object value)
        {
            this.ValidateReadOnly();
            base.OnRemove(index, value);
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            this.ValidateReadOnly();
            base.OnSet(index, oldValue, newValue);
        }

        private void ValidateReadOnly()
        {
            if (this.ReadOnly == true)
                throw new InvalidOperationException("Invalid use of read only object - Clone() it before making modifications.", null);
        }
    }
}
