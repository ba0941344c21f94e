using System;

namespace GarlaZa.Core.Modules.Search
{
    /// <summary>
    /// Comparison operators of a filter item; combined they give "&lt;=", "&gt;=" or "&lt;&gt;".
    /// </summary>
    [Flags]
    public enum ComparisonType
    {
        Equals = 1,
        GreaterThan = 2,
        LessThan = 4
    }

    /// <summary>
    /// Where a wildcard filter puts its "%" signs.
    /// </summary>
    public enum WildCardType
    {
        None,
        Both,
        Leading,
        Trailing
    }

    public interface IWildCardFiltered
    {
        WildCardType WildCardFilter { get; }
    }

    public interface IComparisonFiltered
    {
        ComparisonType Comparison { get; }
    }
}
