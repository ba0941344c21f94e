/*
 * Implements ASP.NET membership directly on the local security store reached through
 * Settings.DefaultSecurity. Lookups wrap each local IUser in this library's MembershipUser, whose
 * provider key is the user's integer ID, so GetUser by key expects an int. The three listing
 * methods share one paging scheme and report the full match count in totalRecords. Password
 * questions, resets and retrieval are unsupported, as is the online count. The policy properties
 * report fixed values, apart from PasswordFormat, which comes from the store.
 */
namespace GarlaZa.Core.Web.Authorization
{
	using GarlaZa.Core.Modules.Security;
	using System;
	using System.Globalization;
	using System.Web.Hosting;
	using System.Web.Security;

	using IUser = GarlaZa.Core.Modules.Security.IUser;

	public class MembershipProvider : System.Web.Security.MembershipProvider
	{
		private string m_applicationName = "";

		public override string ApplicationName
		{
			get
			{
				return m_applicationName;
			}
			set
			{
				m_applicationName = value;
			}
		}

		public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			// A null or blank name falls back to GarlaZaMembershipProvider, and a missing
			// description is replaced before base.Initialize reads it.
			if (name == null || name.Trim().Length == 0)
			{
				name = "GarlaZaMembershipProvider";
			}
			if (string.IsNullOrEmpty(config["description"]))
			{
				config.Remove("description");
				config.Add("description", "GarlaZa Membership provider");
			}

			//Call Base Initialization
			base.Initialize(name, config);

			//Capture Config Settings 
			m_applicationName = config["applicationName"];
			// Without an applicationName setting, the application's virtual path is used.
			if (m_applicationName == null || m_applicationName.Trim().Length == 0)
			{
				m_applicationName = HostingEnvironment.ApplicationVirtualPath;
			}
		}

		public override bool ChangePassword(string username, string oldPassword, string newPassword)
		{
			IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
			if (user == null)
			{
				return false;
			}

			// The user's own PasswordProvider checks the old password against the stored encrypted
			// form; a null old password fails outright.
			if (oldPassword == null || !user.PasswordProvider.ValidatePassword(user.PasswordEncrypted, oldPassword))
			{
				return false;
			}

			user.PassWord = newPassword;
			Settings.DefaultSecurity.UpdateUser(user);

			return true;
		}


		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
		{
			throw new NotSupportedException("The method or operation is not supported.");
		}

		public override System.Web.Security.MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
		{
			IUser user = Settings.DefaultSecurity.NewUser;

            // A caller-supplied key throws instead of returning a status; the new user's key is
            // the ID of the user that AddUser returns.
            if (providerUserKey != null)
			{
				throw new ArgumentOutOfRangeException("providerUserKey", "Cannot specify a value for providerUserKey, it must be null");
			}

			// A taken name returns null with DuplicateUserName. Email uniqueness is not checked,
			// in line with RequiresUniqueEmail being false.
			if (Settings.DefaultSecurity.GetUserByUserName(username) != null)
			{
				status = MembershipCreateStatus.DuplicateUserName;
				return null;
			}

			user.UserName = username;
			user.PassWord = password;
			user.GivenName = "";
			user.SurName = "";
			user.EMail = email;
			user.Alias = username;
			user.BirthDate = new DateTime(1900, 1, 1);
			user.Culture = CultureInfo.CurrentUICulture;

			status = MembershipCreateStatus.Success;
			// The MembershipUser is built from the user AddUser returns, not from the one filled
			// in above.
			user = Settings.DefaultSecurity.AddUser(user);
			
			return new MembershipUser(Name,	user);
		}

		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
			if (user == null)
			{
				return false;
			}

			// A user already marked removed can be deleted again only with deleteAllRelatedData;
			// otherwise false is returned and nothing changes.
			if (user.Removed && !deleteAllRelatedData)
			{
				return false;
			}

			Settings.DefaultSecurity.RemoveUser(user, deleteAllRelatedData);

			return true;
		}

		public override bool EnablePasswordReset
		{
			get { return false; }
		}

		public override bool EnablePasswordRetrieval
		{
			get { return false; }
		}

		public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			if (pageIndex < 0)
			{
				throw new ArgumentException("pageIndex");
			}
			if (pageSize < 1)
			{
				throw new ArgumentException("pageSize");
			}
			UserCollection users = Settings.DefaultSecurity.GetUsersByEMail(emailToMatch);
			totalRecords = users.Count;
			MembershipUserCollection membershipUserCollection = new MembershipUserCollection();
			// The page window runs from pageIndex * pageSize up to, but not including, pageIndex *
			// pageSize + pageSize, clipped to the count. For example, pageIndex 2, pageSize 10 and
			// 25 matches yield indices 20 to 24, with totalRecords 25.
			for (int i = pageIndex * pageSize; i < pageIndex * pageSize + pageSize && i < users.Count; i++)
			{
				membershipUserCollection.Add(new MembershipUser(Name, users[i]));
			}
			return membershipUserCollection;
		}

		public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			if (pageIndex < 0)
			{
				throw new ArgumentException("pageIndex");
			}
			if (pageSize < 1)
			{
				throw new ArgumentException("pageSize");
			}
			UserCollection users = Settings.DefaultSecurity.FindUsers(usernameToMatch);
			totalRecords = users.Count;
			MembershipUserCollection membershipUserCollection = new MembershipUserCollection();
			for (int i = pageIndex * pageSize; i < pageIndex * pageSize + pageSize && i < users.Count; i++)
			{
				membershipUserCollection.Add(new MembershipUser(Name, users[i]));
			}
			return membershipUserCollection;
		}

		public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
		{
			if (pageIndex < 0)
			{
				throw new ArgumentException("pageIndex");
			}
			if (pageSize < 1)
			{
				throw new ArgumentException("pageSize");
			}
			UserCollection users = Settings.DefaultSecurity.GetUsers();
			totalRecords = users.Count;
			MembershipUserCollection membershipUserCollection = new MembershipUserCollection();
			for (int i = pageIndex * pageSize; i < pageIndex * pageSize + pageSize && i < users.Count; i++)
			{
				// Skipped entries still count in totalRecords, so a page can hold fewer than
				// pageSize users.
				try
				{
					membershipUserCollection.Add(new MembershipUser(this.Name, users[i]));
				}
				catch (ArgumentException)
				{
					//eat PrimaryKey/Username pointers that don't exist
				}
			};
			return membershipUserCollection;
		}

		public override int GetNumberOfUsersOnline()
		{
			throw new NotSupportedException("The method or operation is not supported.");
		}

		public override string GetPassword(string username, string answer)
		{
			// An unknown user returns null before the retrieval check. Because
			// EnablePasswordRetrieval is false in this class, a known user always ends in
			// NotSupportedException.
			IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
			if (user == null)
			{
				return null;
			}

			if (!this.EnablePasswordRetrieval)
			{
				throw new NotSupportedException();
			}
			if (RequiresQuestionAndAnswer)
			{
				throw new MembershipPasswordException("No password question or answer is stored");
			}
			return user.PassWord;
		}

		public override System.Web.Security.MembershipUser GetUser(string username, bool userIsOnline)
		{
			IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
			if (user == null)
			{
				return null;
			}

			return new MembershipUser(this.Name, user);
		}

		public override System.Web.Security.MembershipUser GetUser(object providerUserKey, bool userIsOnline)
		{
			// Keys must be the boxed int ID that MembershipUser passes as providerUserKey; any
			// other type, a long included, throws.
			if (!(providerUserKey is int))
			{
			throw new ArgumentException("providerUserKey must be an int");
			}
			IUser user = Settings.DefaultSecurity.GetUser((int)providerUserKey);
			if (user == null)
			{
				return null;
			}
			return new MembershipUser(this.Name, user);
		}

		public override string GetUserNameByEmail(string email)
		{
			// Several users can share an email because uniqueness is not required; the first one
			// returned wins, and no match gives null.
			UserCollection users = Settings.DefaultSecurity.GetUsersByEMail(email);
			if( users.Count < 1)
			{
				return null;
			}

			return users[0].UserName;
		}

		/// <summary>
		/// These policy properties report fixed values: no lockout threshold or window, and no
		/// length, character or pattern rules.
		/// </summary>
		public override int MaxInvalidPasswordAttempts
		{
			get { return int.MaxValue; }
		}

		public override int MinRequiredNonAlphanumericCharacters
		{
			get { return 0; }
		}

		public override int MinRequiredPasswordLength
		{
			get { return 0; }
		}

		public override int PasswordAttemptWindow
		{
			get { return int.MaxValue; }
		}

		public override MembershipPasswordFormat PasswordFormat
		{
			// The format the store gives new passwords; PasswordProviderFormat lists Cleartext, Hashed and Encrypted in this enum's order.
			get { return (MembershipPasswordFormat)Settings.DefaultSecurity.NewUser.PasswordProvider.PasswordFormat; }
		}

		public override string PasswordStrengthRegularExpression
		{
			get { return ""; }
		}

		public override bool RequiresQuestionAndAnswer
		{
			get { return false; }
		}

		public override bool RequiresUniqueEmail
		{
			get { return false; }
		}

		public override string ResetPassword(string username, string answer)
		{
			throw new NotSupportedException("Cannot reset the password.");
		}

		public override bool UnlockUser(string userName)
		{
			IUser user = Settings.DefaultSecurity.GetUserByUserName(userName);
			if (user == null)
			{
				return false;
			}
			
			// Only a user marked removed counts as locked; unlocking clears that flag and saves,
			// and any other user gives false.
			if (!user.Removed)
			{
				return false;
			}

			user.Removed = false;
			Settings.DefaultSecurity.UpdateUser(user);
        	
			return true;
		}

		public override void UpdateUser(System.Web.Security.MembershipUser user)
		{
			// Only this library's MembershipUser is accepted, and nothing is written here; its
			// Email setter already saves changes to the store itself.
			if (user is MembershipUser)
			{
				return;
			}
			throw new ArgumentException("The supplied user must inherit from GarlaZa's MembershipUser");
		}

		public override bool ValidateUser(string username, string password)
		{
			IUser user;
			// The authenticated user returned through out is discarded; only the success flag is
			// reported.
			if (Settings.DefaultSecurity.AuthenticateUser(username, password, out user))
			{
				return true;
			}

			return false;
		}

		private bool CheckIsBusyUsername(string username)
		{
			IUser user = Settings.DefaultSecurity.GetUserByUserName(username);
			return user != null;
		}
	}
}
