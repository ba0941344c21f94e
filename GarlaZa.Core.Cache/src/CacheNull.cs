/*
 * Holds one shared instance, built by the static constructor; the private constructor prevents any
 * other instance.
 */
namespace GarlaZa.Core.Cache
{
    public class CacheNull
    {
        private static CacheNull m_instance;
        private CacheNull()
        {

        }

        static CacheNull()
        {
            m_instance = new CacheNull();
        }

        public static CacheNull Instance
        {
            get
            {
                return m_instance;
            }
        }
    }
}
