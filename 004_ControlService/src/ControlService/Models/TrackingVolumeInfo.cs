namespace ControlService.Models
{
    /// <summary>
    /// The tracking volume of a playground; kept out of the database (DataContext ignores it).
    /// </summary>
    public class TrackingVolumeInfo
    {
    }
}
