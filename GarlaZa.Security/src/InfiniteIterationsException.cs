/*
 * An exception that carries the group and direction that would make a group tree iterate without
 * end.
 */
using System;

using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	[Serializable()]
	public class InfiniteIterationsException : Exception
	{
		IGroup m_causingGroup;
		InfiniteDirection m_direction;

		public InfiniteIterationsException(string message, IGroup causingGroup, InfiniteDirection direction) : base (message)
		{
			m_causingGroup = causingGroup;
			m_direction = direction;
		}

		/// <summary>
		/// CausingGroup stays null and Direction keeps its default value.
		/// </summary>
		public InfiniteIterationsException() : base("This tree will result in infinite iterations")
		{
		}

		public IGroup CausingGroup
		{
			get
			{
				return m_causingGroup;
			}
		}

		public InfiniteDirection Direction
		{
			get
			{
				return m_direction;
			}
		}
	}
}
