/*
 * Raised by SessionHandler.VerifySession when a session key resolves to no user.
 */
using System;

namespace GarlaZa.Core.Web.Services {
	/// <summary>
	/// Exception thrown when an invalid session key was specified.
	/// </summary>
	public class InvalidSessionKeyException : ApplicationException {
		public InvalidSessionKeyException() : base() {
		}

		public InvalidSessionKeyException(string message) : base(message) {
		}
	}
}
