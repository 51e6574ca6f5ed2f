using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HTTPProtocol.Helpers
{
    /// <summary>
    /// Keeps a secret (password, token, login date) unreadable in the settings: AES with a random IV, as Base64, under
    /// this install's own key, made at first use in a file only this user can read.
    /// Decrypt gives back its input unchanged when that is not a value Encrypt made.
    /// </summary>
    public static class CryptoHelper
    {
        private static readonly byte[] Key = LoadKey();

        // The key all installs had before: only read, for a secret saved with it; the next save uses Key.
        private static readonly byte[] FormerKey = SHA256.HashData(Encoding.UTF8.GetBytes("Location Control System settings"));

        private static byte[] LoadKey()
        {
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "Talmetia", "Location Control System", "settings.key");
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
                if (!OperatingSystem.IsWindows())
                    options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                using var stream = new FileStream(file, options);
                stream.Write(RandomNumberGenerator.GetBytes(32));
            }
            return File.ReadAllBytes(file);
        }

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
                try
                {
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], data[..16]));
                }
                catch (CryptographicException)
                {
                    aes.Key = FormerKey;
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], data[..16]));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"{caller}: not an encrypted value ({ex.Message})");
                return text;
            }
        }
    }
}
