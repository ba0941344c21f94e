/*
 * Holds a set of search filter items keyed by filter name. The set is filled either through the
 * indexer or by passing item types for the constructor to instantiate. FilterItems copies the
 * items into a new collection, which SearchHandler walks to add command parameters, and
 * UniqueString flattens each item's name and database value into one string. Both read the values
 * of a Hashtable, so their order is not fixed.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Text;

namespace GarlaZa.Core.Modules.Search
{
    /// <summary>
    /// Represents a container for a set of SearchFilterItems.
    /// </summary>
    public abstract class SearchFilter
    {
        /// <summary>
        /// Keyed by FilterName: assigning under an existing name replaces the earlier item, so two
        /// types with the same FilterName leave only the last one.
        /// </summary>
        private Hashtable m_filterItems = new Hashtable();         

        #region Constructor(s)
        protected SearchFilter()
        {}

        protected SearchFilter(Type[] filters)
        {
            SearchFilterItem item;
            foreach (Type filterType in filters)
            {
                // Each type must be assignable to SearchFilterItem and have a public parameterless
                // constructor for Activator.CreateInstance. A type that is not assignable throws
                // ArgumentException, and items created from earlier types stay in place.
                if( typeof(SearchFilterItem).IsAssignableFrom(filterType) )
                {
                    item = (SearchFilterItem)Activator.CreateInstance(filterType);
                    this[item.FilterName] = item;
                }
                else
                {
                    throw new ArgumentException( filterType.Name + " is not a descendant of SearchFilterItem", "filters" );
                }
            }
        }
        #endregion

        #region Indexer(s) & properties
        /// <summary>
        /// Exposes an enumerator.
        /// </summary>
        public SearchFilterItemCollection FilterItems
        {
            get
            {
                // Builds a fresh collection on each call, so adding to or removing from it leaves
                // the filter unchanged.
                SearchFilterItemCollection items = new SearchFilterItemCollection();
                
                foreach (SearchFilterItem item in m_filterItems.Values)
                {
                    items.Add(item);
                }

                return items;      
            }
        }

        public SearchFilterItem this[string name]
        {
            // Returns null for an unknown name, since a Hashtable yields null for a missing key.
            get { return (SearchFilterItem)m_filterItems[ name ]; }
            set { m_filterItems[ name ] = value; }
        }

        public string UniqueString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                
                foreach (SearchFilterItem item in m_filterItems.Values)
                {
                    sb.Append( item.FilterName );
                    sb.Append( "=" );
                    // Null and DBNull both print as "null", so an unset item reads e.g.
                    // "Name=null,"; every pair ends with a comma. The pairs follow Hashtable
                    // enumeration order.
                    sb.Append( item.DbValue == null || item.DbValue == DBNull.Value ? "null" : item.DbValue.ToString() );
                    sb.Append( "," );
                }

                return sb.ToString();
            }
        }
        #endregion
    }
}
