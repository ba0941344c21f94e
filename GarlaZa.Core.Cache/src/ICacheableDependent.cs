/*
 * Supplies further items that CacheHandler caches with this object; removing one also removes this
 * entry.
 */
using System.Collections.Generic;
using System.Collections;

namespace GarlaZa.Core.Cache
{
    public interface ICacheableDependent
    {
        IEnumerable DependencyItems
        {
            get;
        }
    }
}
