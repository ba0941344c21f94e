using System;

namespace GarlaZa.Security {
	[Serializable]
	public class AccessDeniedException : Exception {
		/// <summary>
		/// Default message for a denied operation.
		/// </summary>
		public AccessDeniedException() : base("The Requested Operation is Denied") {}
		public AccessDeniedException(string message) : base(message) {}
	}
}
