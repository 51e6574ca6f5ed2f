/*
 * Assembles the snapshot the web UI receives. GetFullState reads the tables through one
 * short-lived context and asks each injected service for its live view. GetBuilds groups a copy of
 * the registry's manifest list by each manifest's Description.Aid. The startup code also calls
 * GetBuilds for each builds message it pushes over the WebSocket, so both paths show the same
 * grouping. Each call builds a new snapshot and keeps nothing between calls.
 */
using ControlService.Models;
using ControlService.Models.State;
using ControlService.Models.Builds;
using ControlService.Modules.ADB;
using ControlService.Modules.AgentsScanner;
using ControlService.Modules.AMS;
using ControlService.Modules.Cache;
using ControlService.Modules.Download;
using ControlService.Modules.HealthCheck;
using ControlService.Modules.QRScanner;
using ControlService.Modules.Location;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using Microsoft.EntityFrameworkCore;

namespace ControlService.Modules.State
{
    /// <summary>
    /// Gathers the whole state of the service that the web UI receives when it connects.
    /// </summary>
    public class StateService
    {
        /// <summary>
        /// All of these are registered as singletons, so the snapshot reads the same instances that
        /// the rest of the service updates.
        /// </summary>
        private readonly SessionService _sessionService;
        private readonly ScheduleCacheService _scheduleCacheService;
        private readonly DownloadService _downloadService;
        private readonly ADBService _adbService;
        private readonly HealthCheckService _healthCheckService;
        private readonly QRScannerService _qrScannerService;
        private readonly AgentsScannerService _agentsScannerService;
        private readonly Service _amsService;

        public StateService(SessionService sessionService, ScheduleCacheService scheduleCacheService, DownloadService downloadService,
            ADBService adbService, HealthCheckService healthCheckService, QRScannerService qrScannerService, AgentsScannerService agentsScannerService,
            Service amsService)
        {
            _amsService = amsService;
            _sessionService = sessionService;
            _scheduleCacheService = scheduleCacheService;
            _downloadService = downloadService;
            _adbService = adbService;
            _healthCheckService = healthCheckService;
            _qrScannerService = qrScannerService;
            _agentsScannerService = agentsScannerService;
        }

        /// <summary>
        /// The builds the registry knows, by application.
        /// </summary>
        public static Dictionary<int, IEnumerable<ArtifactManifest>> GetBuilds() =>
            RegistryService.ManifestList.ToList().GroupBy(m => m.Description.Aid).ToDictionary(g => g.Key, g => g.AsEnumerable());

        public Task<FullState> GetFullState()
        {
            // A new context is created on each access. Every query below is materialized with
            // ToList or FirstOrDefault before the context is disposed at the end of the method.
            using var db = Startup.dataContext;
            // Location is null while CurrentLocationGid is -1 or matches no row, and Settings is
            // null on an empty table, but VideoSurfaceSettings falls back to a new empty object.
            // DownloadedBuilds blocks on its task with Result. Agents maps each playground of the
            // current location to the models of the agents that say they belong to it, with empty
            // lists when LocationService has no agents: playgrounds 5 and 7 with agents only on 5
            // give {5: [...], 7: []}. Playground Gids must differ, as ToDictionary rejects a
            // repeated key. TimeStamp is local time.
            var state = new FullState
            {
                Locations = db.Locations.ToList(),
                Location = db.Locations.FirstOrDefault(l => l.Gid == Startup.CurrentLocationGid),
                TrackingTypes = Enum.GetNames<TrackingType>(),
                Languages = Language.Languages,
                Settings = db.SettingsItems.FirstOrDefault(),
                AllAgents = db.Agents.ToList(),
                AllApplications = db.Applications.ToList(),
                AnchorPresetBindings = db.AnchorPresetBindings.Where(b => b.IsActive).ToList(),
                DefaultTrackersPresets = db.DefaultTrackersPresets.ToList(),
                QRSStoPlaygroundBindList = db.QRSStoPlaygroundBindList.ToList(),
                HMDBindList = db.HMDBindList.ToList(),
                VideoSurfaceSettings = db.VideoSurfaceSettingsList.Include(v => v.Surfaces).FirstOrDefault() ?? new(),
                BuildServerInfos = db.BuildServerInfos.ToList(),
                Downloads = _downloadService.GetDownloads(),
                AvailableDownloads = _downloadService.AvailableDownloads,
                DownloadedBuilds = _downloadService.GetDownloadedBuilds().Result,
                AgentsDownload = _downloadService.AgentsDownload,
                NativeInstallations = _downloadService.NativeInstallations,
                CurrentSessions = _sessionService.CurrentSessions(),
                Schedule = _scheduleCacheService.GetAllSchedule(),
                Builds = GetBuilds(),
                Agents = db.Playgrounds.Where(p => p.LocationItem.Gid == Startup.CurrentLocationGid).ToList()
                    .ToDictionary(p => p.Gid, p => (LocationService.Agents?.Values ?? Enumerable.Empty<AgentWrapper>())
                        .Where(a => a.IsBelongToPlayground(p.Gid)).Select(a => a.Model).ToList()),
                ConnectedADBDevice = _adbService.GetDeviceInfo(),
                ADBOperaions = _adbService.ADBOperations,
                HealthCheckReports = _healthCheckService.GetHealthCheckReports(),
                QRSSList = _qrScannerService.QRSSClients,
                AgentsScannerInfo = _agentsScannerService.GetAgentsScannerInfo(),
                AMSTasks = _amsService.GetAMSTasks(),
                BookedMachines = _amsService.GetBookedRMs(),
                TimeStamp = DateTime.Now
            };
            // All the work above has already run on the caller's thread, so the returned task is
            // already completed.
            return Task.FromResult(state);
        }
    }
}
