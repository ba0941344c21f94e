/*
 * Exposes logon, logoff and user administration as ASP.NET web methods. A client calls LogOnUser
 * to get a session key as a string and passes it to every later call, where it is parsed into a
 * Guid. The administrative methods resolve the key through SessionHandler.VerifySession, check one
 * flag of the caller's security access rights, and then delegate to Settings.DefaultSecurity.
 * Users always leave the service through ConvertUser, so replies never carry a password.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web.Services.Security {
	[WebService(Namespace="http://vendor.example/GarlaZa/Security")]
	public class SecurityService : System.Web.Services.WebService {

		public SecurityService() {
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
				
		private void InitializeComponent() {
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose(disposing);		
		}

		/// <summary>
		/// Gets curretly logged on user information.
		/// </summary>
		/// <param name="sessionKey">The unique session key specifying the session.</param>
		/// <returns>The user belonging to the session.</returns>
		[WebMethod]
		public User GetCurrentUser(string sessionKey) {
			// This uses GetSessionUser rather than VerifySession, so an unknown key returns null
			// instead of throwing, and SessionVerified is not raised; a malformed key string makes
			// the Guid constructor throw.
			return ConvertUser(SessionHandler.GetSessionUser(new Guid(sessionKey)));
		}

		/// <summary>
		/// Logs on a user and returns a session key.
		/// </summary>
		/// <param name="userName">The username of the user.</param>
		/// <param name="password">The password of the user.</param>
		/// <returns>The session key for the new session.</returns>
		[WebMethod]
		public string LogOnUser(string userName, string password) {
			IUser user = null;
			// Failed authentication gives the caller null rather than an exception, and every
			// successful logon creates a new session row.
			if (Settings.DefaultSecurity.AuthenticateUser(userName, password, out user)) {
				return SessionHandler.CreateSession(user).ToString();
			} else {
				return null;
			}
		}

		/// <summary>
		/// Logsoff a user with an existing session
		/// </summary>
		/// <param name="sessionKey">The unique session key specifying the session.</param>
		[WebMethod]
		public void LogOffUser(string sessionKey) {
			SessionHandler.RemoveSession(new Guid(sessionKey));
		}

		/// <summary>
		/// Adds a user to the system.
		/// </summary>
		/// <param name="sessionKey">The unique session key specifying the session.</param>
		/// <param name="user">The user you want to publish.</param>
		/// <returns>The user object representing the new user including all default settings added.</returns>
		[WebMethod]
		public User AddUser(string sessionKey, User user) {
			// VerifySession throws InvalidSessionKeyException for an unknown key, so the rights
			// check below only ever sees a resolved user; Create guards adding, Change guards
			// membership and Read guards lookups.
			IUser worker = SessionHandler.VerifySession(new Guid(sessionKey));
			if (!worker.TotalAdministrativeAccessRights.Security.Create) {
				throw new GarlaZa.Security.AccessDeniedException();
			}
			IUser newUser = Settings.DefaultSecurity.NewUser;
			newUser.UserName = user.UserName;
			// The alias is always set to the user name, and the ID of the incoming object is never
			// read.
			newUser.Alias = user.UserName;
			newUser.PassWord = user.Password;
			newUser.EMail = user.EMail;
			newUser.GivenName = user.GivenName;
			newUser.SurName = user.SurName;
			// The culture string must be a name the CultureInfo constructor accepts, such as "en"
			// or "en-US"; otherwise it throws before anything is stored.
			newUser.Culture = new System.Globalization.CultureInfo(user.Culture);
			newUser.BirthDate = user.BirthDate;
			return ConvertUser(Settings.DefaultSecurity.AddUser(newUser));
		}

		/// <summary>
		/// Adds a specified user to a specified group.
		/// </summary>
		/// <param name="sessionKey">The unique session key specifying the session.</param>
		/// <param name="groupId">Unique ID of the group you want to add the user to.</param>
		/// <param name="userId">Unique ID of the user you want to add to the group.</param>
		[WebMethod]
		public void AddGroupMember(string sessionKey, int groupId, int userId) {
			IUser worker = SessionHandler.VerifySession(new Guid(sessionKey));
			if (!worker.TotalAdministrativeAccessRights.Security.Change) {
				throw new GarlaZa.Security.AccessDeniedException();
			}
			IUser user = Settings.DefaultSecurity.GetUser(userId);
			IGroup group = Settings.DefaultSecurity.GetGroup(groupId);
			// Both lookups finish before any change is made, so a missing user or group leaves
			// membership untouched.
			if (user == null || group == null) {
				throw new GarlaZa.Security.NonExistantSecurityObjectException();
			}
			user.Groups.Add(group);
			// The group is only added to the in-memory list above; UpdateUser is what hands the
			// change back to the security module.
			Settings.DefaultSecurity.UpdateUser(user);
		}

		/// <summary>
		/// Gets the information about the specified user.
		/// </summary>
		/// <param name="sessionKey">The unique session key specifying the session.</param>
		/// <param name="id">Unique ID of the user.</param>
		/// <returns>The requested user.</returns>
		[WebMethod]
		public User GetUser(string sessionKey, int id) {
			IUser worker = SessionHandler.VerifySession(new Guid(sessionKey));
			if (!worker.TotalAdministrativeAccessRights.Security.Read) {
				throw new GarlaZa.Security.AccessDeniedException();
			}
			return ConvertUser(Settings.DefaultSecurity.GetUser(id));
		}

		/// <summary>
		/// Converts from an IUser to GarlaZa.Core.Web.Services.Security.User.
		/// </summary>
		public static User ConvertUser(IUser user) {
			// Null passes through, so a lookup that finds nothing reaches the client as null.
			if (user == null) {
				return null;
			}
			// The password is always sent as null, and the culture is cut down to its two-letter
			// language, so an "en-US" user comes back as "en".
			return new User(user.ID,
				user.UserName,
				null,
				user.EMail,
				user.GivenName,
				user.SurName,
				user.Culture.TwoLetterISOLanguageName,
				user.BirthDate);
		}
	}
}
