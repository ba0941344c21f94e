/*
 * Carries a group to group-update handlers; it is set once in the constructor and then only read.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class UpdateGroupEventArgs : IUpdateGroupEventArgs
	{
		private IGroup m_group;

		public UpdateGroupEventArgs(IGroup group)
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
