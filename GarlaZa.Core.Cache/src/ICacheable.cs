namespace GarlaZa.Core.Cache
{
    /// <summary>
    /// Cacheable interface
    /// </summary>
    public interface ICacheable
    {
        /// <summary>
        /// Cachekey
        /// </summary>
        string[] CacheKey
        {
            get;
        }
    }
}
