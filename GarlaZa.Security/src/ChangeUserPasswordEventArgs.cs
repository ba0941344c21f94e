/*
 * Carries a user with its old and new password to password-change handlers; all three are set once
 * at construction and then only read.
 */
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	public class ChangeUserPasswordEventArgs : IChangeUserPasswordEventArgs
	{
		private IUser m_user;
		private string m_oldPassword;
		private string m_newPassword;

		/// <summary>
		/// Stores the arguments as given; null is not rejected.
		/// </summary>
		public ChangeUserPasswordEventArgs(IUser user, string oldPassword, string newPassword)
		{
			m_user = user;
			m_oldPassword = oldPassword;
			m_newPassword = newPassword;
		}

		public IUser User
		{
			get
			{
				return m_user;
			}
		}

		public string OldPassword
		{
			get
			{
				return m_oldPassword;
			}
		}

		public string NewPassword
		{
			get
			{
				return m_newPassword;
			}
		}
	}
}
