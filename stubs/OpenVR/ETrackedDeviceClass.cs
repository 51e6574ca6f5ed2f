// Stand-in for the SteamVR C# binding, which no package serves: the kind of device SteamVR
// tracks, with the members the control service switches on (VrEquipItem). It keeps the
// binding's namespace, as its callers name it.
namespace Valve.VR
{
    public enum ETrackedDeviceClass
    {
        Invalid,
        HMD,
        Controller,
        GenericTracker,
        TrackingReference,
        DisplayRedirect,
        Max
    }
}
