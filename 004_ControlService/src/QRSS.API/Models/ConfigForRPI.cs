namespace QRSS.API.Models
{
    /// <summary>
    /// What a QR scanner is told about the control service: the address and port it reaches it on.
    /// </summary>
    public class ConfigForRPI
    {
        public string Url { get; set; }
        public string Port { get; set; }
    }
}
