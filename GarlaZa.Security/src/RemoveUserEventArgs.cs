/*
 * Carries a user to user-removal handlers together with a flag saying whether removal is
 * permanent; both are set in the constructor and only read.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class RemoveUserEventArgs : IRemoveUserEventArgs
	{
		private IUser m_user;
		private bool m_permanentRemove;

		public RemoveUserEventArgs(IUser user, bool permanentRemove)
		{
			m_user = user;
			m_permanentRemove = permanentRemove;
		}


		public IUser User
		{
			get
			{
				return m_user;
			}
		}

		public bool PermanentRemove
		{
			get
			{
				return m_permanentRemove;
			}
		}
	}
}
