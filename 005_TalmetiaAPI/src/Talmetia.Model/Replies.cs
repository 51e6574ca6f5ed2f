namespace Talmetia.Model
{
    /// <summary>
    /// Whether technical sessions are allowed on a playground.
    /// </summary>
    public class TechSessionsReply
    {
        public bool Access { get; set; }
    }

    public class PlgTokenValidationResult
    {
        public bool Result { get; set; }
    }

    public class QRValidationResponse
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// A session of the launcher (nothing reads its fields).
    /// </summary>
    public class LauncherSession
    {
    }

    /// <summary>
    /// The commercial sessions of a playground (nothing reads its fields).
    /// </summary>
    public class CommercialSessionResponse
    {
    }
}
