/*
 * Carries a user to user-restore handlers; it is set in the constructor and only read afterwards.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class RestoreUserEventArgs : IRestoreUserEventArgs
	{
		private IUser m_user;

		public RestoreUserEventArgs(IUser user)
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
