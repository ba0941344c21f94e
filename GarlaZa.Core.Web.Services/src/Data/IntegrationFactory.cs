/*
 * Wraps the stored procedures behind web service sessions: finding a session's user, finding a
 * user's session key, and adding or deleting a session row. Reads go straight through GetScalar.
 * The two writes commit or roll back only when no transaction was already open, so they can join a
 * caller's transaction. Every failure is rethrown as an ApplicationException that names the key or
 * user id and keeps the original as its inner exception.
 */
using System;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web.Services.Data {
	class IntegrationFactory {
		internal static IUser GetSessionUser(Guid sessionKey) {
			try {
				// The procedure returns a user id, which is converted to int and resolved through
				// the default security module.
				return Settings.DefaultSecurity.GetUser(Convert.ToInt32(GarlaZa.Core.Data.DatabaseHandler.GetScalar("spGarlaZaGetWebServiceSessionUser", new object[]{sessionKey})));
			} catch(Exception ex) {
				throw new ApplicationException(String.Format("Unable to get user by session key {0}.", sessionKey), ex);
			}
		}
		
		internal static Guid GetUserSession(IUser user) {
			try {
				object result = GarlaZa.Core.Data.DatabaseHandler.GetScalar("spGarlaZaGetWebServiceUserSession", new object[]{user.ID});
				// No row, or a NULL column, means the user has no session and yields Guid.Empty.
				if (result != null && result != DBNull.Value) {
					return (Guid)result;
				} else {
					return Guid.Empty;
				}
			} catch(Exception ex) {
				throw new ApplicationException(String.Format("Unable to get session key for user {0}.", user.ID), ex);
			}
		}

		internal static Guid CreateSession(IUser user) {
			// This is read before the write so that the commit or rollback below is left to
			// whoever opened any transaction that was already running.
			bool inTransaction = GarlaZa.Core.Data.DatabaseHandler.InTransaction;
			try {
				Guid sessionKey = new Guid(GarlaZa.Core.Data.DatabaseHandler.GetScalar(true, "spGarlaZaAddWebServiceSession", new object[]{user.ID}).ToString());
				if (!inTransaction) {
					GarlaZa.Core.Data.DatabaseHandler.Commit();
				}
				return sessionKey;
			} catch(Exception ex) {
				if (!inTransaction) {
					GarlaZa.Core.Data.DatabaseHandler.Rollback();
				}
				throw new ApplicationException(String.Format("Unable to create session key for user {0}.", user.ID), ex);
			}
		}

		internal static void RemoveSession(Guid sessionKey) {
			bool inTransaction = GarlaZa.Core.Data.DatabaseHandler.InTransaction;
			try {
				GarlaZa.Core.Data.DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaRemoveWebServiceSession", new object[]{sessionKey});
				if (!inTransaction) {
					GarlaZa.Core.Data.DatabaseHandler.Commit();
				}
			} catch(Exception ex) {
				if (!inTransaction) {
					GarlaZa.Core.Data.DatabaseHandler.Rollback();
				}
				throw new ApplicationException(String.Format("Unable to remove session key {0}.", sessionKey), ex);
			}
		}
	}
}
