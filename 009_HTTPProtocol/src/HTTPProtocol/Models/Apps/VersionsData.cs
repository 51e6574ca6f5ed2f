namespace HTTPProtocol.Models.Apps
{
    /// <summary>
    /// The body of the agent's installed-versions request.
    /// </summary>
    public class VersionsData
    {
    }
}
