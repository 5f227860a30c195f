/*
 * Wraps ProtectedData with the scope chosen at construction, so data protected here opens only
 * with the same store and entropy.
 */
using System;
using System.Security.Cryptography;

namespace Belronor.WiFiOwl.DataProtection
{
	/// <summary>
	/// Data protection API (DPAPI) for the machine or the current user's store.
	/// </summary>
	public class DataProtector
	{
		public enum Store
		{
			USE_MACHINE_STORE = 1,
			USE_USER_STORE
		}

		private readonly DataProtectionScope m_scope;

		public DataProtector(Store store)
		{
			// Any value other than USE_MACHINE_STORE, even an undefined one, maps to CurrentUser.
			m_scope = store == Store.USE_MACHINE_STORE ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
		}

		public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
		{
			return ProtectedData.Protect(plainText, optionalEntropy, m_scope);
		}

		public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
		{
			return ProtectedData.Unprotect(cipherText, optionalEntropy, m_scope);
		}
	}
}
