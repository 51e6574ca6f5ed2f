namespace ControlService.Models
{
    /// <summary>
    /// What a player wears: the headset with its controllers and trackers.
    /// </summary>
    public enum TrackingType
    {
        Hmd_Only,
        Hmd_2Controller,
        Hmd_2Controller_1Tracker,
        Hmd_2Controller_3Tracker,
        Hmd_NoController_5Tracker,
        Hmd_1Controller_5Tracker,
        Hmd_2Controller_5Tracker
    }
}
