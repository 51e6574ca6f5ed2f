namespace ControlService.Models.Settings
{
    /// <summary>
    /// What this location is: an ordinary location, or a server location that runs the matchmaking servers' games.
    /// </summary>
    public enum LocationType
    {
        LCS,
        ServerLCS
    }
}
