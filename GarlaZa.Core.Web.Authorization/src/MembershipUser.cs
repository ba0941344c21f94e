/*
 * Presents a local IUser as an ASP.NET membership user. The local ID is the provider key, there is
 * no password question or comment, and the user is always approved. The user is locked out when
 * removed, with RemoveDate as the last lockout date, and the login, activity and password-change
 * dates are DateTime.MinValue. Setting Email saves to the store and reloads the user.
 */
namespace GarlaZa.Core.Web.Authorization
{
	using GarlaZa.Core.Modules.Security;
	using System;
	using System.Web.Security;

	using IUser = GarlaZa.Core.Modules.Security.IUser;

	public class MembershipUser : System.Web.Security.MembershipUser
	{
		private IUser m_user;

		internal MembershipUser(string providerName, IUser user)
			: base(
					providerName,
					user.UserName,
					user.ID,
					user.EMail,
					"",
					"",
					true,
					user.Removed,
					user.CreateDate,
					DateTime.MinValue,
					DateTime.MinValue,
					DateTime.MinValue,
					user.RemoveDate
				)
		{
			m_user = user;
		}

		/// <summary>
		/// Gets or sets the e-mail address for the user.
		/// </summary>
		/// <returns>The e-mail address for the user.</returns>
		public override string Email
		{
			get
			{
				return m_user.EMail;
			}
			set
			{
				IUser newUser = m_user;
				// we need to clone, because otherwise we'd use the original object
				if (newUser is ICloneable)
				{
					newUser = (IUser) ((ICloneable) m_user).Clone();
				}
				newUser.EMail = value;

				Settings.DefaultSecurity.UpdateUser(newUser);
				// Reloads by ID so that m_user reflects what the store actually saved.
				m_user  = Settings.DefaultSecurity.GetUser(newUser.ID);
			}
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
