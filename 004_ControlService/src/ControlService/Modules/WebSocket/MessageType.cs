/*
 * Holds the string tags that name each kind of message; all members are static, so an instance
 * carries nothing.
 */
namespace ControlService.Modules.WebSocket;

public class MessageType
{
    public MessageType() { }

    /// <summary>
    /// These are mutable static fields, not constants, so any code can reassign one and change the
    /// tag for every later reader. All 31 values are distinct, even ignoring case.
    /// </summary>
    public static string Fullstate = "fullstate";
    public static string AnchorPresets = "anchorPresets";
    public static string DefaultTrackersPresets = "defaultTrackersPresets";
    public static string AgentsList = "agents";
    public static string CurrentSessions = "currentSessions";
    public static string Downloads = "downloads";
    public static string AgentsDownloads = "agentsDownloads";
    public static string AvailableDownloads = "availableDownloads";
    public static string DownloadedBuilds = "downloadedBuilds";
    public static string Settings = "settings";
    public static string QRss = "qrss";
    public static string PlaygroundsAgents = "plgAgents";
    public static string Builds = "builds";
    /// <summary>
    /// "location" and "locations" differ only by a trailing s, so only whole-string matching tells
    /// them apart.
    /// </summary>
    public static string Location = "location";
    public static string Locations = "locations";
    public static string VideoSurface = "videosurface";
    public static string User = "user";
    public static string AMSTasks = "amsTasks";
    public static string BookedRMs = "bookedRMs";
    public static string Applications = "applications";
    public static string AllApplications = "allApplications";
    public static string AllSchedule = "allSchedule";
    /// <summary>
    /// The tags mix camelCase and all-lowercase, so any ordinal comparison must use each one
    /// exactly as written here.
    /// </summary>
    public static string ADBDeviceUpdated = "adbDevice";
    public static string ADBDeviceConnected = "adbDeviceConnected";
    public static string ADBDeviceDisconnected = "adbdevicedisonnected";
    public static string ADBDeviceConfigNotCompare = "adbdeviceconfignotcompare";
    public static string NativeInstallations = "nativeIsntallations";
    public static string HMDsChanged = "hmdschanged";
    public static string HealthCheckReportsChanged = "healthCheckReportsChanged";
    public static string AgentsScannerInfoChanged = "agentsScannerInfoChanged";
    public static string StringMessage = "message";
}
