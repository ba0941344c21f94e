/*
 * Carries a user to user-update handlers; it is set in the constructor and only read afterwards.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class UpdateUserEventArgs : IUpdateUserEventArgs
	{
		private IUser m_user;

		public UpdateUserEventArgs(IUser user)
		{
			m_user = user;
		}

		public IUser User
		{
			get
			{
				return m_user;
			}
		}
	}
}
