/*
 * Keeps passwords as their UTF-16 bytes (Encoding.Unicode), so encrypting and decrypting are plain
 * encode and decode steps with no key. Validation decodes the stored bytes and compares the result
 * with the candidate.
 */
using System;
using System.Text;

using GarlaZa.Core;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Security
{
	[Serializable()]
	public class CleartextPasswordProvider : PasswordProvider
	{
		private Encoding m_encoding = Encoding.Unicode;

		public CleartextPasswordProvider(int id) : base(id)
		{ }

		public override PasswordProviderFormat PasswordFormat
		{
			get
			{
				return PasswordProviderFormat.Cleartext;
			}
		}

		public override byte[] EncryptPassword(string plaintext)
		{
			if (plaintext == null)
			{
				throw new ArgumentNullException("plaintext");
			}
			return m_encoding.GetBytes(plaintext);
		}

		public override string DecryptPassword(byte[] ciphertext)
		{
			if (ciphertext == null)
			{
				throw new ArgumentNullException("ciphertext");
			}
			return m_encoding.GetString(ciphertext);
		}

		public override bool ValidatePassword(byte[] ciphertext, string plaintext)
		{
			if (plaintext == null)
			{
				throw new ArgumentNullException("plaintext");
			}
			// The comparison is ordinal and case-sensitive. A null ciphertext throws
			// ArgumentNullException from DecryptPassword.
			return plaintext.Equals(DecryptPassword(ciphertext));
		}
	}
}
