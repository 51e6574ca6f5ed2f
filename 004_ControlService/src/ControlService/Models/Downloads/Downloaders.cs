namespace ControlService.Models.Downloads
{
    /// <summary>
    /// Downloaders types
    /// </summary>
    public class Downloaders
    {
        /// <summary>
        /// A const value is copied into calling assemblies at compile time, so changing it needs
        /// them rebuilt.
        /// </summary>
        public const string Sftp = "Sftp";
    }
}
