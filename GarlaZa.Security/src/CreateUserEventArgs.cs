/*
 * Carries a user to user-creation handlers; it is set in the constructor and only read afterwards.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class CreateUserEventArgs : ICreateUserEventArgs
	{
		private IUser m_user;

		public CreateUserEventArgs(IUser user)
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
