using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	/// Symmetric cipher for the values of storage-protected members (passwords kept in the
	/// database and in the XML sent to agents): Base64(AES-CBC(UTF-8 text)) with a product-wide key.
	/// </summary>
	public class SimpleCipher
	{
		public static readonly SimpleCipher Instance = new SimpleCipher();

		private readonly byte[] m_key;
		private readonly byte[] m_iv;

		private SimpleCipher()
		{
			Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(Constants.NamespacePrefix, Encoding.UTF8.GetBytes(Constants.Product), 1000);
			m_key = kdf.GetBytes(32);
			m_iv = kdf.GetBytes(16);
		}

		public string encrypt(string text)
		{
			if (text == null) return null;
			byte[] data = Encoding.UTF8.GetBytes(text);
			using (Aes aes = Aes.Create())
			using (ICryptoTransform t = aes.CreateEncryptor(m_key, m_iv))
			{
				return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
			}
		}

		public string decrypt(string encrypted)
		{
			if (encrypted == null) return null;
			byte[] data = Convert.FromBase64String(encrypted);
			using (Aes aes = Aes.Create())
			using (ICryptoTransform t = aes.CreateDecryptor(m_key, m_iv))
			{
				return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
			}
		}
	}
}
