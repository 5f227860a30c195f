using System.Security.Cryptography;

namespace Belronor.WiFiOwl.CommonTools
{
    public partial class DSACipher
    {
        /// <summary>
        /// SHA1 digest of the data, the hash that the DSA signature formatters are set to.
        /// </summary>
        private static byte[] _hash(byte[] data)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return sha.ComputeHash(data);
            }
        }
    }
}
