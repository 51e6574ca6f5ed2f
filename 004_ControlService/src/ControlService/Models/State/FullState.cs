/*
 * Gathers ControlService state into one object made of public fields and properties. Most
 * collections start empty rather than null, and ConnectedADBDevice and AgentsScannerInfo start as
 * new instances. Location, TrackingTypes, Languages and Settings are nullable and start null, so
 * readers must check them. Several lookups are dictionaries keyed by int, such as sessions,
 * session configs, agents, applications, schedule and builds, while downloads and ADB or native
 * entries are keyed by string.
 */
#nullable enable
using Talmetia.Model;
using ControlService.Models.Anchor;
using ControlService.Models.AMS;
using ControlService.Models.ADB;
using ControlService.Models.AgentsScanner;
using ControlService.Models.Builds;
using ControlService.Models.Downloads;
using ControlService.Models.QRSS;
using ControlService.Models.Settings;
using ControlService.Modules.QRScanner;
using ControlService.Web.Model;
using HTTPProtorol.Models.HealthCheck;
using ScheduleItem = Talmetia.Model.ScheduleItem;
using BuildServerInfo = ControlService.Models.Downloads.BuildServerInfo;

namespace ControlService.Models.State
{
    /// <summary>
    /// Provides full static state of ControlService
    /// </summary>
    public class FullState
    {
        public List<Location> Locations = new();
        public Location? Location { get; set; }
        /// <summary>
        /// Unlike the collections around it, TrackingTypes has no empty default and stays null
        /// until assigned, as Languages does.
        /// </summary>
        public IEnumerable<string>? TrackingTypes { get; set; }
        public IEnumerable<Language>? Languages { get; set; }
        public ControlService.Models.Settings.Settings? Settings { get; set; }
        public Dictionary<int, Session> CurrentSessions = new();
        public List<Agent> AllAgents = new();
        public List<Application> AllApplications = new();
        public Dictionary<int, List<string>> SessionConfigs = new();
        public Dictionary<int, List<Agent>> Agents = new();
        public Dictionary<int, List<Application>> Applications = new();
        public Dictionary<int, List<ScheduleItem>> Schedule = new();
        public List<AnchorPresetBinding> AnchorPresetBindings = new();
        public List<ControlService.Models.DefaultTrackersPresets> DefaultTrackersPresets = new();
        public Dictionary<int, IEnumerable<ArtifactManifest>> Builds = new();
        public List<QRSStoPlaygroundBind> QRSStoPlaygroundBindList { get; set; } = new();
        public List<HMDtoAgentBind> HMDBindList { get; set; } = new();
        public List<QRSSClient> QRSSList { get; set; } = new();
        public VideoSurfaceSettings VideoSurfaceSettings { get; set; } = new();
        public List<Download> Downloads { get; set; } = new();
        public Dictionary<string, List<AvailableDownload>> AvailableDownloads { get; set; } = new();
        public List<BuildServerInfo> BuildServerInfos { get; set; } = new();
        public List<string> DownloadedBuilds { get; set; } = new();
        public List<AgentWrapper> AgentsDownload { get; set; } = new();
        public List<AMSTask> AMSTasks { get; set; } = new();
        public List<AMSproto.RemoteMachine.RemoteMachine> BookedMachines { get; set; } = new();
        //ADB
        public DeviceInfo ConnectedADBDevice { get; set; } = new();
        public Dictionary<string, string> ADBOperaions { get; set; } = new();
        //Native
        public Dictionary<string, string> NativeInstallations { get; set; } = new();
        /// <summary>
        /// One report is kept per Guid; storing a report under an existing key through the indexer
        /// replaces the earlier one.
        /// </summary>
        public Dictionary<Guid, SystemComponentsViewModel> HealthCheckReports { get; set; } = new();
        public AgentsScannerInfo AgentsScannerInfo { get; set; } = new();
        /// <summary>
        /// Has no initializer, so a new FullState holds DateTime.MinValue until this is set.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }
}
