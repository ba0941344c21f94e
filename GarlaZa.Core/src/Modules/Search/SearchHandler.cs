/*
 * Turns a SearchFilter into SQL Server parameters on a command supplied by the caller and executes
 * it. The command text, the connection and the returned reader stay with the caller. Every filter
 * item adds a parameter named by its ParameterName. Wildcard items get % added around their value,
 * and comparison items also get a second parameter with a Comp suffix that holds an operator
 * string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

namespace GarlaZa.Core.Modules.Search
{
    /// <summary>
    /// Represents a handler for searching.
    /// </summary>
    public abstract class SearchHandler
    {
        #region Constructor
        protected SearchHandler()
        {
        }
        #endregion

        #region Methods
        protected IDataReader GetSearchResult(SearchFilter filter, IDbCommand command)
        {
            foreach (SearchFilterItem item in filter.FilterItems)
            {
                // Wildcard handling applies only when the item has a value; an unset wildcard item
                // falls to the last branch and is sent as DBNull.
                if( item is IWildCardFiltered && item.DoFilter )
                {
                    WildCardType wildCardFilter = ((IWildCardFiltered)item).WildCardFilter;
                    // Leading puts % before the value, Trailing after it, and Both on each side,
                    // so "abc" with Both becomes "%abc%"; any other WildCardType adds nothing.
                    string prefix = wildCardFilter == WildCardType.Both || wildCardFilter == WildCardType.Leading  ? "%" : "";
                    string suffix = wildCardFilter == WildCardType.Both || wildCardFilter == WildCardType.Trailing ? "%" : "";
                    
                    string filterValue = prefix + item.DbValue + suffix;
                        
                    command.Parameters.Add( new SqlParameter(item.ParameterName, filterValue) );
                }
                else if( item is IComparisonFiltered && item.DoFilter )
                {
                    // A set comparison item sends its operator alongside its value: an item named
                    // Price with LessThan|Equals gives Price with the value and PriceComp = "<=".
                    string compValue = this.GetComparisonString( ((IComparisonFiltered)item).Comparison );
                    command.Parameters.Add( new SqlParameter(item.ParameterName, item.DbValue) );
                    command.Parameters.Add( new SqlParameter(item.ParameterName + "Comp", compValue) );
                }
                else
                {
                    // Unset items are still sent, with DbValue as DBNull, and an unset comparison
                    // item also gets a DBNull Comp parameter. So the command receives the same
                    // parameter names whether or not items are set.
                    command.Parameters.Add( new SqlParameter(item.ParameterName, item.DbValue) );
                    
                    if( item is IComparisonFiltered )
                    {
                        command.Parameters.Add( new SqlParameter(item.ParameterName + "Comp", DBNull.Value) );
                    }
                }
            }

            // ExecuteReader needs the command's connection open and its text set; the reader comes
            // back open for the caller to close.
            return command.ExecuteReader();
        }

        private string GetComparisonString(ComparisonType compType)
        {
            // Only the combination of all three flags is rejected; a value with no flags set
            // returns an empty string.
            if ((compType & (ComparisonType.Equals | ComparisonType.GreaterThan | ComparisonType.LessThan)) == (ComparisonType.Equals | ComparisonType.GreaterThan | ComparisonType.LessThan))
            {
                throw new ArgumentOutOfRangeException("compType", compType, "Filter item comparison type cannot be LessThan, Equals and GreaterThan at the same time.");
            }

            string ret = "";

            // The checks run in the order <, >, =, so LessThan|Equals gives "<=",
            // GreaterThan|Equals gives ">=", and LessThan|GreaterThan gives "<>".
            if ((compType & ComparisonType.LessThan) == ComparisonType.LessThan)
            {
                ret += "<";
            }

            if ((compType & ComparisonType.GreaterThan) == ComparisonType.GreaterThan)
            {
                ret += ">";
            }

            if ((compType & ComparisonType.Equals) == ComparisonType.Equals)
            {
                ret += "=";
            }

            return ret;
        } 
        #endregion
    }
}
