/*
 * Carries a group to group-creation handlers; it is set once in the constructor and then only
 * read.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class CreateGroupEventArgs : ICreateGroupEventArgs
	{
		private IGroup m_group;

		public CreateGroupEventArgs(IGroup group)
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
