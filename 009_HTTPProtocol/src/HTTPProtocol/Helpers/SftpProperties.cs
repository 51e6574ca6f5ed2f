/*
 * Holds host, port, user name, RSA key path and password for an SFTP connection.
 */
namespace HTTPProtocol.Helpers
{
    public class SftpProperties
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string RsaKeyPath { get; set; }

        public string Password { get; set; }
    }
}
