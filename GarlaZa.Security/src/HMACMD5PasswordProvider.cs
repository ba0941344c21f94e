using System;
using System.Security.Cryptography;

using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security {
	/// <summary>
	/// Summary description for HMACMD5PasswordProvider.
	/// </summary>
    [Serializable]
	public class HMACMD5PasswordProvider : HMACPasswordProvider {

		/// <summary>
		/// Instantiates a new HMACMD5 password provider with the given id
		/// </summary>
		/// <param name="id">The id of the new provider</param>
		public HMACMD5PasswordProvider(int id) : base (id, "HMACMD5") {
		}
    }
}
