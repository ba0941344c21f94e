using System;

namespace GarlaZa.Security {
	[Serializable]
	public class NonExistantSecurityObjectException : Exception {
		/// <summary>
		/// Used when a security object to be updated does not exist.
		/// </summary>
		public NonExistantSecurityObjectException(string message) : base(message) {}

		public NonExistantSecurityObjectException() : base("Unable to update a non existant security object.") {}
	}
}
