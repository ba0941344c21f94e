using System;
using System.Collections;
using GarlaZa.Core.Cache;

namespace GarlaZa.Core.Data
{
	
	/// <summary>
	/// Encapsulates the result set for a paged query. This paged query can be either a
	/// page result set (possibiliy sorted) from a source result set which takes advantage
	/// of the StartRowIndex and RowsRow arguments for a query or can be a cut page of 
	/// a source result set which does not take advantage of the StartRowIndex and RowRow
	/// arguments for a query.
	/// </summary>
	public class PagedCollectionResultSet : ICacheableDependent
	{
		/// <summary>
		/// Initializes a new instance of the PagedCollectionResultSet class.
		/// </summary>
		/// <param name="collection">The page result set. This cannot be null.</param>
		/// <param name="totalItems">The total number of page items. This cannot be less than zero (0).</param>
		public PagedCollectionResultSet(ICollection collection, int totalItems)
		{
			// Collection is also handed out as the cache dependency items, so it must never be
			// null.
			if (collection == null)
			{
				throw new ArgumentNullException("collection", "The collection cannot be null for a paged result set.");
			}
            
			// Zero is allowed for an empty result. Nothing checks TotalItems against
			// Collection.Count, because a single page normally holds fewer items than the total.
			if (totalItems < 0)
			{
				throw new ArgumentOutOfRangeException(
					"totalItems", "The total number of items in a paged result set cannot be less than zero (0).");
			}
            
			// The caller's collection is kept by reference, so any later change to it shows
			// through Collection and DependencyItems.
			m_collection = collection;
			m_totalItems = totalItems;
		}

		#region Public Properties

		/// <summary>
		/// The paged result set.
		/// </summary>
		public ICollection Collection
		{
			get
			{
				return m_collection;
			}
		}
        
        /// <summary>
        /// Cache dependencies come from the items on this page only, not from every matching record
        /// counted in TotalItems.
        /// </summary>
        IEnumerable ICacheableDependent.DependencyItems
        {
            get { return this.Collection; }
        }
        
		/// <summary>
		/// The total number of items in the paged result set. This value must be stored when
		/// the query is executed because a single result set may not contain all the results in the 
		/// case when the StartRowIndex and RowsRow arguments of a query have been used.
		/// </summary>
		public int TotalItems
		{
			get
			{
				return m_totalItems;
			}
		}

		#endregion Public Properties

		#region Private Fields

		private ICollection m_collection;
		private int m_totalItems;

		#endregion Private Fields
	}
}
