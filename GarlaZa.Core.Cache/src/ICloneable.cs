using System;

namespace GarlaZa.Core.Cache
{
    /// <summary>
    /// An interface for cloneable business objects with a ReadOnly property.
    /// </summary>
    public interface ICloneable : System.ICloneable
    {
        /// <summary>
        /// Returns the ReadOnly property
        /// </summary>
        /// <returns></returns>
        bool ReadOnly { get; }
    }
}
