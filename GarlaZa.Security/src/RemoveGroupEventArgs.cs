/*
 * Carries a group to group-removal handlers; it is set once in the constructor and then only read.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class RemoveGroupEventArgs : IRemoveGroupEventArgs
	{
		private IGroup m_group;

		public RemoveGroupEventArgs(IGroup group)
		{
			m_group = group;
		}

		public IGroup Group
		{
			get
			{
				return m_group;
			}
		}
	}
}
