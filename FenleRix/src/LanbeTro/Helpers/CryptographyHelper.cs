using System;
using System.Security.Cryptography;
using System.Text;

namespace LanbeTro.Helpers
{
    public static class CryptographyHelper
    {
        /// <summary>
        /// SHA-256 of the UTF-8 bytes of the input, as 64 lowercase hex digits.
        /// </summary>
        public static string GetSHA256Hash(string input)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                StringBuilder sb = new StringBuilder(hash.Length * 2);

                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Encrypts the text for this machine with the Windows data protection API (machine scope, so
        /// the device manager service can decrypt it) and returns it as Base64.
        /// </summary>
        public static string EncryptData(string data)
        {
            byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(data ?? string.Empty), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encrypted);
        }
    }
}
