/*
 * Names two serializable directions, parent and child, as enum values.
 */
using System;

namespace GarlaZa.Security
{
	[Serializable]
	public enum InfiniteDirection
	{
		Parent,
		Child
	}
}
