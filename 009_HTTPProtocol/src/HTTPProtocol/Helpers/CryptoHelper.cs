using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HTTPProtocol.Helpers
{
    /// <summary>
    /// Keeps a secret (password, token, login date) unreadable in the settings: AES with a random IV, as Base64.
    /// Decrypt gives back its input unchanged when that is not a value Encrypt made.
    /// </summary>
    public static class CryptoHelper
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Location Control System settings"));

        /// <param name="caller">who asks, for the trace</param>
        public static string Encrypt(string text, string caller)
        {
            if (text == null)
                return null;
            using var aes = Aes.Create();
            aes.Key = Key;
            var data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(data).ToArray());
        }

        /// <param name="caller">who asks, for the trace</param>
        public static string Decrypt(string text, string caller)
        {
            try
            {
                var data = Convert.FromBase64String(text);
                using var aes = Aes.Create();
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], data[..16]));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"{caller}: not an encrypted value ({ex.Message})");
                return text;
            }
        }
    }
}
