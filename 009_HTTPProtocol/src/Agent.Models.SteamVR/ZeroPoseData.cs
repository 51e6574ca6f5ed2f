namespace Agent.Models.SteamVR
{
    /// <summary>
    /// The body of the agent's set-zero-pose requests.
    /// </summary>
    public class ZeroPoseData
    {
    }
}
