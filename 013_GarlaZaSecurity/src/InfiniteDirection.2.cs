using System;

namespace GarlaZa.Security
{
	/// <summary>
	/// Direction used when walking a hierarchy, towards parents or towards children.
	/// </summary>
	[ Serializable ]
	public enum InfiniteDirection{ Parent, Child };

}
