/*
 * Defines the SessionVerified event signature and the data passed with it: the verified key and
 * the user's id.
 */
using System;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web.Services {
	/// <summary>
	/// SessionHandler SessionVerified.
	/// </summary>
	/// <include file='Include/GarlaZa/Web/Services/SessionHandler.xml' path='Suite/GarlaZa/Web/Services/SessionHandler[@name="SessionVslidatedEventHandler"]/*' />
	public delegate void SessionVerifiedEventHandler(SessionVerifiedEventArgs args);

	/// <summary>
	/// Event args for SessionHandler events.
	/// </summary>
	/// <include file='Include/GarlaZa/Web/Services/SessionHandler.xml' path='Suite/GarlaZa/Web/Services/SessionHandler[@name="SessionVerifiedEventArgs"]/*' />
	public class SessionVerifiedEventArgs {
		
		private Guid m_sessionKey;
		private int m_userId;

		public SessionVerifiedEventArgs(Guid sessionKey, IUser user) {
			m_sessionKey = sessionKey;
			// Only the id is kept, so the user must not be null here; VerifySession passes only
			// users that resolved.
			m_userId = user.ID;
		}

		public Guid SessionKey {
			get {
				return m_sessionKey;
			}
		}

		public IUser User {
			get {
				// Every read calls GetUser again, so repeated reads repeat the lookup.
				return Settings.DefaultSecurity.GetUser(m_userId);
			}
		}
	}
}
