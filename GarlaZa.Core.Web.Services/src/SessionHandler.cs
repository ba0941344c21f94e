/*
 * Maps session keys to users and users back to keys, caches both directions, and raises an event
 * whenever a key is verified. Lookups go through CacheHandler.GetCachedObject, which receives the
 * IntegrationFactory delegate to call, its arguments, and a key path made of the service's unique
 * name, the direction and an id. Session rows are created and deleted by IntegrationFactory, and
 * RemoveSession also evicts both cache entries belonging to the session.
 */
using System;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web.Services {
	/// <summary>
	/// Handles the authentifcation of users for secure web services.
	/// </summary>
	/// <include file='Include/GarlaZa/Web/Services/SessionHandler.xml' path='Suite/GarlaZa/Web/Services/SessionHandler[@name="SessionHandler"]/*' />
	public static class SessionHandler {

		/// <summary>
		/// These two constants keep the key-to-user and user-to-key entries apart in the cache,
		/// even when the id parts of their paths look alike.
		/// </summary>
		internal const string CACHE_KEY_SESSION_USER = "sessionUser";
		internal const string CACHE_KEY_USER_SESSION = "userSession";

		internal delegate IUser GetSessionUserDelegate(Guid sessionKey);
		/// <summary>
		/// Held in static fields so that the cache has a delegate to invoke on a miss; because they
		/// are internal and not readonly, code in this assembly can replace them.
		/// </summary>
		internal static GetSessionUserDelegate m_getSessionUserDelegate = new GetSessionUserDelegate(Data.IntegrationFactory.GetSessionUser);

		internal delegate Guid GetUserSessionDelegate(IUser user);
		internal static GetUserSessionDelegate m_getUserSessionDelegate = new GetUserSessionDelegate(Data.IntegrationFactory.GetUserSession);

		/// <summary>
		/// Verifies a session and returns the user for that session.
		/// </summary>
		/// <include file='Include/GarlaZa/Web/Services/SessionHandler.xml' path='Suite/GarlaZa/Web/Services/SessionHandler[@name="VerifySession"]/*' />
		public static IUser VerifySession(Guid sessionKey) {
			// A null user means the key is unknown, so the event fires only for keys that resolve.
			IUser user = GetSessionUser(sessionKey);
			if (user == null) {
				throw new InvalidSessionKeyException("An invalid session key was specified.");
			}
			OnSessionVerified(new SessionVerifiedEventArgs(sessionKey, user));
			return user;
		}
		
		/// <summary>
		/// Gets the user belonging to a session.
		/// </summary>
		public static IUser GetSessionUser(Guid sessionKey) {
			return (IUser)Cache.CacheHandler.GetCachedObject(m_getSessionUserDelegate, new object[]{sessionKey}, new string[]{IntegrationService.Instance.UniqueName, CACHE_KEY_SESSION_USER, sessionKey.ToString()});
		}
		
		/// <summary>
		/// Gets the session key for a certain user.
		/// </summary>
		public static Guid GetUserSession(IUser user) {
			return (Guid)Cache.CacheHandler.GetCachedObject(m_getUserSessionDelegate, new object[]{user}, new string[]{IntegrationService.Instance.UniqueName, CACHE_KEY_USER_SESSION, user.ID.ToString()});
		}
		
		/// <summary>
		/// Removes a session.
		/// </summary>
		public static void RemoveSession(IUser user) {
			Guid sessionKey = GetUserSession(user);
			// Guid.Empty is what IntegrationFactory returns when the user has no session row, so
			// in that case nothing is deleted.
			if (sessionKey != Guid.Empty) {
				RemoveSession(sessionKey);
			}
		}

		/// <summary>
		/// Creates a new session.
		/// </summary>
		/// <param name="user">The user to create the session for.</param>
		public static Guid CreateSession(IUser user) {
			// This goes straight to the database and writes nothing to the cache; the new key is
			// cached the first time it is looked up.
			return Web.Services.Data.IntegrationFactory.CreateSession(user);
		}

		/// <summary>
		/// Removes a specified session.
		/// </summary>
		/// <include file='Include/GarlaZa/Web/Services/SessionHandler.xml' path='Suite/GarlaZa/Web/Services/SessionHandler[@name="RemoveSession"]/*' />
		public static void RemoveSession(Guid sessionKey) {
			// The user is read before the row is deleted so that its id is known when evicting the
			// user-to-key entry below.
			IUser user = GetSessionUser(sessionKey);
			Data.IntegrationFactory.RemoveSession(sessionKey);
			Cache.CacheHandler.RemoveCachedObject(new string[]{IntegrationService.Instance.UniqueName, CACHE_KEY_SESSION_USER, sessionKey.ToString()});
			if (user != null) {
				Cache.CacheHandler.RemoveCachedObject(new string[]{IntegrationService.Instance.UniqueName, CACHE_KEY_USER_SESSION, user.ID.ToString()});
			}
		}	
		
		/// <summary>
		/// Handles the session SessionVerified.
		/// </summary>
		/// <include file='Include/GarlaZa/Web/Services/SessionHandler.xml' path='Suite/GarlaZa/Web/Services/SessionHandler[@name="SessionVerified"]/Event' />
		public static event SessionVerifiedEventHandler SessionVerified;

		private static void OnSessionVerified(SessionVerifiedEventArgs args) { 
			// Handlers run synchronously inside VerifySession before the user is returned, so an
			// exception thrown by a handler fails the verification.
			if (SessionVerified != null) { 
				SessionVerified(args); 
			}
		} 
	}
}
