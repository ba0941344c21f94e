using System;
using System.Data.Common;

namespace GarlaZa.Core.Data
{
    /// <summary>
    /// Standard inferface for an entity provider
    /// </summary>
    public interface IEntityProvider
    {
        /// <summary>
        /// Builds an entity of the given type from the current row of the reader.
        /// </summary>
        object GetEntityInstance(Type type, DbDataReader reader);
        /// <summary>
        /// Builds an entity of the given type from its id.
        /// </summary>
        object GetEntityInstance(Type type, int id);
    }
}
