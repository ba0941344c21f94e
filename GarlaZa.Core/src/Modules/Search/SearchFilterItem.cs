using System;
using System.Collections;

namespace GarlaZa.Core.Modules.Search
{
    /// <summary>
    /// Represents a SearchFilterItem used to filter a SearchResult
    /// </summary>
    public abstract class SearchFilterItem
    {
        private object m_value = null;

        #region Constructor(s)
        /// <summary>
        /// Construct the SearchFilterItem
        /// </summary>
        protected SearchFilterItem()
        {
            // Goes through the virtual setter, so a derived override runs before the derived
            // constructor body.
            this.Value = null;
        }

        /// <summary>
        /// Construct the SearchFilterItem and sets the Value.
        /// </summary>
        /// <param name="parameterValue"></param>
        protected SearchFilterItem(object parameterValue)
        {
            this.Value = parameterValue;
        } 
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name of the filter that is used as key/reference.
        /// </summary>
        public virtual string FilterName
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Gets or sets the value .
        /// </summary>
        public virtual object Value
        {
            get { return m_value; }
            set
            {
                // Null is always accepted and means "do not filter". Any other value must be
                // assignable to ParameterType, so a subtype passes but an int given for a long
                // ParameterType throws.
                if( value != null && !this.ParameterType.IsAssignableFrom(value.GetType()) )
                {
                    throw new ArgumentException("The specified value is not assignable to the type " + this.ParameterType.FullName );
                }

                m_value = value;
            }
        }

        /// <summary>
        /// Value to send to the database: DBNull when the filter is off, so the procedure gets an
        /// explicit null parameter instead of none.
        /// </summary>
        public virtual object DbValue
        {
            get
            {
                if (this.DoFilter)
                {
                    return this.Value;
                }
                else
                {
                    return DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Gets if the value is assigned and the item is used to filter.
        /// </summary>
        public virtual bool DoFilter
        {
            // Derived items that override this should keep DbValue consistent with it, since
            // DbValue checks DoFilter.
            get { return m_value != null; }
        }

        /// <summary>
        /// Gets the C# type of the parameter.
        /// </summary>
        public abstract Type ParameterType
        {
            get;
        }

        /// <summary>
        /// Gets the name of the parameter in the stored procedure.
        /// </summary>
        public abstract string ParameterName
        {
            get;
        }
        #endregion
    }

    /// <summary>
    /// Represents a collection of SearchFilterItems
    /// </summary>
    public class SearchFilterItemCollection : CollectionBase, System.Collections.IEnumerable
    {
        #region Methods
        /// <summary>
        /// Add's a new SearchFilterItem to the collection
        /// </summary>
        /// <param name="item">The item to add</param>
        internal void Add(SearchFilterItem item)
        {
            List.Add(item);
        }

        /// <summary>
        /// Removes an item from the collection
        /// </summary>
        /// <param name="item">The item to remove</param>
        internal void Remove(SearchFilterItem item)
        {
            List.Remove(item);
        }
        #endregion

        #region Indexers
        /// <summary>
        /// Gets a specific SearchFilterItem using index.
        /// </summary>
        public SearchFilterItem this[int index]
        {
            get { return (SearchFilterItem)List[index]; }
        }
        #endregion

        #region GetEnumerator methods
        /// <summary>
        /// Returns a more specific enumerator than the base class (it's type safe and faster)
        /// </summary>
        public new SearchFilterItemEnumerator GetEnumerator()
        {
            return new SearchFilterItemEnumerator(this);
        }

        /// <summary>
        /// Gets the enumerator with a more generic specification
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Sorting methods
        /// <summary>
        /// Sorts the items after an IComparer
        /// </summary>
        /// <param name="comparer">IComparer the control to use to sort</param>
        public void Sort(System.Collections.IComparer comparer)
        {
            // Adapter wraps the inner list without copying it, so the sort reorders the collection
            // itself.
            System.Collections.ArrayList ar = System.Collections.ArrayList.Adapter(List);
            ar.Sort(0, ar.Count, comparer);
        } 
        #endregion
    }


    /// <summary>
    /// Represents an enumerator for the collection underlying SearchFilterItemCollection class.
    /// </summary>
    [Serializable]
    public class SearchFilterItemEnumerator : System.Collections.IEnumerator
    {
        private SearchFilterItemCollection m_collection;   // The base SearchFilterItemCollection class for this enumerator.
        /// <summary>
        /// Starts before the first item, so Current is only valid after MoveNext returns true.
        /// </summary>
        private int m_index = -1;               				// The index into the base list

        /// <summary>
        /// Initializes an instance of the SearchFilterItemEnumerator class for the specified SearchFilterItemCollection class.
        /// </summary>
        /// <param name="collection">Specified SearchFilterItemCollection class</param>
        public SearchFilterItemEnumerator(SearchFilterItemCollection collection)
        { 
            m_collection = collection;
        }

        /// <summary>
        /// Resets the current item position of the enumerator to the lower bound of its collection class.
        /// </summary>
        public void Reset()
        {
            m_index = -1;
        }

        /// <summary>
        /// Moves the current item position of the enumerator to the next item in the collection class it enumerates.
        /// </summary>
        /// <returns>true if the enumerator can be moved to the next item in the collection, false otherwise</returns>
        public bool MoveNext()
        { 
            m_index++;
            // The count is read on every step and there is no version check, so changing the
            // collection during enumeration is not detected.
            return m_index<m_collection.Count; 
        }

        /// <summary>
        /// Gets the current SearchFilterItem class in the SearchFilterItemCollection class.
        /// </summary>                                         
        public SearchFilterItem Current {
            get { return m_collection[m_index]; }
        }

        /// <summary>
        /// Gets the current SearchFilterItem class in the SearchFilterItemCollection class.
        /// </summary>                                         
        object System.Collections.IEnumerator.Current {
            get { return Current; }
        }
    }
}
