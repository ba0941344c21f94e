/*
 * Turns passwords into a random salt followed by an HMAC of their UTF-8 bytes, keyed by that salt,
 * and checks candidates by recomputing that HMAC. Derived classes choose the HMAC algorithm by
 * name.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using GarlaZa.Core.Modules.Security;
using Enum=System.Enum;
using GarlaZa.Core;

namespace GarlaZa.Security
{
	[Serializable()]
	public abstract class HMACPasswordProvider : PasswordProvider
	{
		private string m_algorithm;
		/// <summary>
		/// Salt length in bytes for new hashes only. ValidatePassword derives the salt length from
		/// each stored value, so changing this does not break existing hashes.
		/// </summary>
		private int m_saltLength = 8;
		private Encoding m_encoding = Encoding.UTF8;

		protected HMACPasswordProvider(int id, string algorithm) : base(id)
		{
			m_algorithm = algorithm;
		}

		public int SaltLength
		{
			get
			{
				return m_saltLength;
			}
			set
			{
				m_saltLength = value;
			}
		}

		public override PasswordProviderFormat PasswordFormat
		{
			get
			{
				return PasswordProviderFormat.Hashed;
			}
		}

		public override byte[] EncryptPassword(string plaintext)
		{
			HMAC hmac = HMAC.Create(m_algorithm);
			byte[] salt = new byte[m_saltLength];
			RandomNumberGenerator rand = RandomNumberGenerator.Create();

			rand.GetBytes(salt);
			hmac.Key = salt;

			byte[] plaintextBytes = m_encoding.GetBytes(plaintext);

			hmac.TransformFinalBlock(plaintextBytes, 0, plaintextBytes.Length);

			byte[] saltedHashValue = hmac.Hash;
			// Layout is salt first, then hash, e.g. 8 + 32 = 40 bytes for a 256-bit HMAC.
			byte[] returnValue = new byte[salt.Length + saltedHashValue.Length];
			Buffer.BlockCopy(salt, 0, returnValue, 0, salt.Length);
			Buffer.BlockCopy(saltedHashValue, 0, returnValue, salt.Length, saltedHashValue.Length);

			return returnValue;
		}

		public override string DecryptPassword(byte[] ciphertext)
		{
			// Hashed values cannot be turned back into the password.
			throw new InvalidOperationException("Cannot decrypt password");
		}

		public override bool ValidatePassword(byte[] ciphertext, string plaintext)
		{
			HMAC hmac = HMAC.Create(m_algorithm);

			// Whatever precedes the hash is the salt: a 40-byte value with a 256-bit (32-byte)
			// HMAC gives an 8-byte salt.
			byte[] salt = new byte[ciphertext.Length - hmac.HashSize / 8];
			Buffer.BlockCopy(ciphertext, 0, salt, 0, salt.Length);

			byte[] saltedHashValue = new byte[ciphertext.Length - salt.Length];
			Buffer.BlockCopy(ciphertext, salt.Length, saltedHashValue, 0, saltedHashValue.Length);

			// Keying with the stored salt reproduces the same HMAC that EncryptPassword computed
			// for the same password.
			hmac.Key = salt;

			byte[] plaintextBytes = m_encoding.GetBytes(plaintext);
			hmac.TransformFinalBlock(plaintextBytes, 0, plaintextBytes.Length);

			byte[] computedHash = hmac.Hash;
			if (computedHash.Length != saltedHashValue.Length)
			{
				throw new InvalidOperationException("Mismatched hash sizes");
			}
			// Returns false at the first byte that differs.
			for (int i = 0; i < computedHash.Length; i++)
			{
				if (computedHash[i] != saltedHashValue[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
