/*
 * Exposes the low, normal and high cache durations from Settings as static integers.
 */
namespace GarlaZa.Core.Cache
{
	public class CacheTime
	{
		public static int Low { get { return Settings.CacheTimeLow; } }
		public static int Normal { get { return Settings.CacheTimeNormal; } }
		public static int High { get { return Settings.CacheTimeHigh; } }
	}

}
