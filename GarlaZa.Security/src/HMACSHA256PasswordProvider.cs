using System;
using System.Security.Cryptography;

using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security {
	/// <summary>
	/// Summary description for HMACSHA256PasswordProvider.
	/// </summary>
    [Serializable]
	public class HMACSHA256PasswordProvider : HMACPasswordProvider {

		/// <summary>
		/// Instantiates a new HMACSHA256 password provider with the given id
		/// </summary>
		/// <param name="id">The id of the new provider</param>
		public HMACSHA256PasswordProvider(int id) : base (id, "HMACSHA256") {
		}
    }
}
