/*
 * Forwards every membership call to another configured membership provider and mirrors the results
 * into the local security store. Initialize records that provider's name and the roles whose
 * members are copied. Password changes, deletions and unlocks are applied locally only after the
 * underlying provider reports success. ValidateUser and UpdateUser hand the membership record to
 * Integrator.SynchronizeUser: the first passes the plain password and allows creation, while the
 * second only refreshes users already stored locally.
 */
namespace GarlaZa.Core.Web.Authorization
{
	using GarlaZa.Core.Modules.Security;
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Web.Security;

	using IUser = GarlaZa.Core.Modules.Security.IUser;

	public class IntegrationMembershipProvider : System.Web.Security.MembershipProvider
	{
		/// <summary>
		/// Name of the underlying provider, read from the provider attribute; Initialize rejects a
		/// value equal to this provider's own name.
		/// </summary>
		private string m_configuredMembershipProvider;
		/// <summary>
		/// Set when any roleToSynchronize entry is "*"; every validated user is then synchronized
		/// regardless of roles.
		/// </summary>
		private bool m_synchronizeAll;
		/// <summary>
		/// Role names are stored lower-cased, so ShouldSynchronize can match roles without regard
		/// to case.
		/// </summary>
		private IList<string> m_rolesToSynchronize = new List<string>();

		public override string ApplicationName
		{
			get
			{
				return ConfiguredMembershipProvider.ApplicationName;
			}
			set
			{
				ConfiguredMembershipProvider.ApplicationName = value;
			}
		}

		public System.Web.Security.MembershipProvider ConfiguredMembershipProvider
		{
			get
			{
				// Looked up by name in the application's provider collection on every access, so
				// no instance is cached here.
				return Membership.Providers[m_configuredMembershipProvider];
			}
		}

		public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}

			if (string.IsNullOrEmpty(name))
			{
				name = "GarlaZaIntegrationMembershipProvider";
			}

			base.Initialize(name, config);

			m_configuredMembershipProvider = config["provider"];
			// Delegating to itself would make every forwarded call recurse into this provider.
			if (m_configuredMembershipProvider == this.Name)
			{
				throw new ConfigurationErrorsException("Circular definition of the underlying Membership Provider.");
			}
			// Reads the numbered keys roleToSynchronize1, roleToSynchronize2 and so on, stopping
			// at the first missing or empty one. For example, "Editors" and "*" under keys 1 and 2
			// give the list [editors] and m_synchronizeAll true, and the loop stops at key 3. A
			// gap in the numbering ends the scan.
			int count = 1;
			while (config.Count > 0)
			{
				string roleToSynchronize = config["roleToSynchronize" + count++];

				if (string.IsNullOrEmpty(roleToSynchronize))
				{
					break;
				}

				if (roleToSynchronize == "*")
				{
					m_synchronizeAll = true;
				}
				else
				{
					m_rolesToSynchronize.Add(roleToSynchronize.ToLower());
				}
				// count has already advanced, so count - 1 names the key just read; each consumed
				// key is removed from config.
				config.Remove("roleToSynchronize" + (count - 1));
			}
        }

		/// <summary>
		/// The local copy is touched only after the underlying provider accepted the change; a user
		/// absent from the local store is left alone.
		/// </summary>
		public override bool ChangePassword(string username, string oldPassword, string newPassword)
		{
			bool success = ConfiguredMembershipProvider.ChangePassword(username, oldPassword, newPassword);
			if (success)
			{
				IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
				if (user != null)
				{
					user.PassWord = newPassword;
					Settings.DefaultSecurity.UpdateUser(user);
				}
			}
			return success;
		}

		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
		{
			return ConfiguredMembershipProvider.ChangePasswordQuestionAndAnswer(username, password, newPasswordQuestion, newPasswordAnswer);
		}

		public override System.Web.Security.MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
		{
			return ConfiguredMembershipProvider.CreateUser(username, password, email, passwordQuestion, passwordAnswer, isApproved, providerUserKey, out status);
		}

		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			// deleteAllRelatedData is passed through, so the local removal uses the same depth as
			// the underlying deletion.
			bool success = ConfiguredMembershipProvider.DeleteUser(username, deleteAllRelatedData);
			if (success)
			{
				IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
				if (user != null)
				{
					Settings.DefaultSecurity.RemoveUser(user, deleteAllRelatedData);
				}
			}
			return success;
		}

		public override bool EnablePasswordReset
		{
			get { return ConfiguredMembershipProvider.EnablePasswordReset; }
		}

		public override bool EnablePasswordRetrieval
		{
			get { return ConfiguredMembershipProvider.EnablePasswordRetrieval; }
		}

		public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			return ConfiguredMembershipProvider.FindUsersByEmail(emailToMatch, pageIndex, pageSize, out totalRecords);
		}

		public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			return ConfiguredMembershipProvider.FindUsersByName(usernameToMatch, pageIndex, pageSize, out totalRecords);
		}

		public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
		{
			return ConfiguredMembershipProvider.GetAllUsers(pageIndex, pageSize, out totalRecords);
		}

		public override int GetNumberOfUsersOnline()
		{
			return ConfiguredMembershipProvider.GetNumberOfUsersOnline();
		}

		public override string GetPassword(string username, string answer)
		{
			return ConfiguredMembershipProvider.GetPassword(username, answer);
		}


		public override System.Web.Security.MembershipUser GetUser(string username, bool userIsOnline)
		{
			return ConfiguredMembershipProvider.GetUser(username, userIsOnline);
		}
		
		public override System.Web.Security.MembershipUser GetUser(object providerUserKey, bool userIsOnline)
		{
			return ConfiguredMembershipProvider.GetUser(providerUserKey, userIsOnline);
		}

		public override string GetUserNameByEmail(string email)
		{
			return ConfiguredMembershipProvider.GetUserNameByEmail(email);
		}

		public override int MaxInvalidPasswordAttempts
		{
			get { return ConfiguredMembershipProvider.MaxInvalidPasswordAttempts; }
		}

		public override int MinRequiredNonAlphanumericCharacters
		{
			get { return ConfiguredMembershipProvider.MinRequiredNonAlphanumericCharacters; }
		}

		public override int MinRequiredPasswordLength
		{
			get { return ConfiguredMembershipProvider.MinRequiredPasswordLength; }
		}

		public override int PasswordAttemptWindow
		{
			get { return ConfiguredMembershipProvider.PasswordAttemptWindow; }
		}

		public override MembershipPasswordFormat PasswordFormat
		{
			get { return ConfiguredMembershipProvider.PasswordFormat; }
		}

		public override string PasswordStrengthRegularExpression
		{
			get { return ConfiguredMembershipProvider.PasswordStrengthRegularExpression; }
		}

		public override bool RequiresQuestionAndAnswer
		{
			get { return ConfiguredMembershipProvider.RequiresQuestionAndAnswer; }
		}

		public override bool RequiresUniqueEmail
		{
			get { return ConfiguredMembershipProvider.RequiresUniqueEmail; }
		}

		public override string ResetPassword(string username, string answer)
		{
			return ConfiguredMembershipProvider.ResetPassword(username, answer);
		}

		/// <summary>
		/// Unlocking maps to clearing the local Removed flag, which MembershipUser reports as
		/// locked out.
		/// </summary>
		public override bool UnlockUser(string userName)
		{
			bool success = ConfiguredMembershipProvider.UnlockUser(userName);
			if (success)
			{
				IUser user = Settings.DefaultSecurity.GetUserByUserName(userName);
				if (user != null)
				{
					user.Removed = false;
					Settings.DefaultSecurity.UpdateUser(user);
				}
			}
			return success;
		}

		/// <summary>
		/// The update goes to the underlying provider first. The synchronization here never creates
		/// a local user; it only refreshes the email, the password when retrievable, and the groups
		/// of an existing one.
		/// </summary>
		public override void UpdateUser(System.Web.Security.MembershipUser user)
		{
			ConfiguredMembershipProvider.UpdateUser(user);
			if (user != null)
			{
				Integrator.SynchronizeUser(user, null, false);
			}
		}

		/// <summary>
		/// On success, the user's roles come from the configured role provider. If
		/// ShouldSynchronize accepts them, the plain password just checked is passed on, so the
		/// local user gets it, and a missing local user is created.
		/// </summary>
		public override bool ValidateUser(string username, string password)
		{
			bool valid = ConfiguredMembershipProvider.ValidateUser(username, password);
			if (valid)
			{
				string[] roles = Roles.GetRolesForUser(username);
				if (ShouldSynchronize(username, roles))
				{
					System.Web.Security.MembershipUser user = ConfiguredMembershipProvider.GetUser(username, false);
					if (user != null)
					{
						Integrator.SynchronizeUser(user, password, true);
					}
				}
			}
			return valid;
		}

		/// <summary>
		/// Returns true when "*" was configured or any of the user's roles, lower-cased, is in
		/// m_rolesToSynchronize. For example, roles [Admins, Staff] against configured [staff] give
		/// true. With no roles configured the result is false.
		/// </summary>
		protected virtual bool ShouldSynchronize(string username, string[] roles)
		{
			if (m_synchronizeAll)
			{
				return true;
			}
			foreach (string role in roles)
			{
				if (m_rolesToSynchronize.Contains(role.ToLower()))
				{
					return true;
				}
			}
			return false;
		}
	}
}
