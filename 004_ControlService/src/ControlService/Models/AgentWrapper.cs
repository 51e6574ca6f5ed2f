/*
 * Wraps one configured agent machine and gives the control service a single object for it. The
 * constructor builds an AgentClient for the PC, one OculusClient per configured helmet and, when
 * enabled, a bHaptics client. Every headset call goes through CurrentOculus, which follows the
 * model's UseSecondOculus flag. ToAgentState merges the stored model, the agent's last reported
 * info, headset state and the current session into one web snapshot. SwitchDevices and
 * StartRequirmentSoft drive the PC and headsets through ordered start/stop steps, waiting between
 * them for the reported process state to change.
 */
using AgentClient;
using ControlService.DataBaseContext;
using ControlService.Models.Settings;
using ControlService.Modules;
using ControlService.Modules.Sessions;
using HTTPProtocol;
using HTTPProtocol.Models.SteamVR;
using Logger;
using Talmetia.Model.Service.V1;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ControlService.Web.Model;

namespace ControlService.Models
{
    public class AgentWrapper : IDisposable
    {
        
        /// <summary>
        /// Static logger shared by every instance; it is also used by the static tracker helpers.
        /// </summary>
        private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(AgentWrapper));
        /// <summary>
        /// Set for the whole of a SwitchDevices run so that a second call returns at once; it is
        /// also copied into the snapshot built by ToAgentState.
        /// </summary>
        internal bool SwitchingDevices { get; private set; } = false;

        public event EventHandler InstalledversionsChanged;
        public event EventHandler<Guid> OnAgentBecomesOnlineChangedUp;

        public Agent Model { get; private set; }
        public AgentClient.AgentClient Client { get; private set; }
        public OculusClient Oculus1 { get; private set; }
        public OculusClient Oculus2 { get; private set; }
        /// <summary>
        /// Headset selector used by every Oculus call below; flipping Model.Oculus.UseSecondOculus
        /// redirects all of them to the other helmet.
        /// </summary>
        public OculusClient CurrentOculus => UseSecondOculus ? Oculus2 : Oculus1;
                
        public bool UseSecondOculus => Model.Oculus.UseSecondOculus;

        public BhapticsClient BhapticsClient { get; private set; }
        /// <summary>
        /// The headset-derived properties read from whichever helmet is current; OculusOnline falls
        /// back to false when no client is present.
        /// </summary>
        public bool OculusOnline => CurrentOculus?.OculusOnline ?? false;
        public long? OculusPing => CurrentOculus?.OculusPing;
        public float? OculusBattery => CurrentOculus?.OculusBattery;
        public string LauncherPackageVersion => CurrentOculus?.LauncherPackageVersion;
        public PackageInfo VirtualDesktop => CurrentOculus?.VirtualDesktop;
        public PackageInfo ALVR => CurrentOculus?.ALVR;

               
        private readonly ConfigService _configService;
        private readonly SessionService _sessionService;
        /// <summary>
        /// Time in milliseconds that WaitCondition keeps polling before giving up, taken from
        /// settings in seconds times 1000, e.g. 8 s gives 8000 ms.
        /// </summary>
        private int _waitProcessTimeout;
        public AgentWrapper(Agent agent, ConfigService configService, SessionService sessionService)
        {
            _configService = configService; _sessionService = sessionService;
            // The context is disposed when the constructor returns, so settings are read only
            // here; the first settings row supplies both the client request timeout and the wait
            // timeout.
            using var dataContext = Startup.dataContext;

            Model = agent;
            Client = new AgentClient.AgentClient(new Uri(agent.Url),
                _configService.GetCurrentAgentSettings(agent),
                dataContext.SettingsItems.FirstOrDefault().AgentClientRequestTimeoutInSeconds);
            _waitProcessTimeout = dataContext.SettingsItems.FirstOrDefault().TimeBetweenSteamVDALVRLaunch * 1000;
            // Client events are re-raised by the handlers in the events region with this wrapper
            // as sender; Dispose unhooks them.
            Client.InstalledversionsChanged += Client_InstalledversionsChanged;
            Client.AgentOnlineChangedUp += Client_AgentOnlineChangedUp;

            // The haptics client is created only when the feature is enabled and an endpoint is
            // given; otherwise BhapticsClient stays null and callers use null-conditional access.
            if (agent.Bhaptics?.Enabled == true && !string.IsNullOrEmpty(agent.Bhaptics.Endpoint))
                BhapticsClient = new BhapticsClient(agent.Bhaptics);

            // Both helmet clients are always created and started, even when only one helmet is
            // used, so switching helmets needs no new connection.
            Oculus1 = new OculusClient(Model.Oculus.Helmet1.OculusQuestIp, Model.Oculus.Helmet1.OculusQuestPort);
            Oculus2 = new OculusClient(Model.Oculus.Helmet2.OculusQuestIp, Model.Oculus.Helmet2.OculusQuestPort);

            Oculus1.StartGrpcClient();
            Oculus2.StartGrpcClient();
        }

        /// <summary>
        /// The agent counts as busy while any pending or started session lists it in AllAgents;
        /// finished or other states do not block it.
        /// </summary>
        public bool IsAvaliable
        {
            get
            {
                var sessions = _sessionService.List();

                foreach (var session in sessions.Where(s => s.State == SessionState.Pending || s.State == SessionState.Started))
                {
                    if (session.AllAgents.Contains(Model))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each headset command below follows one pattern: send the command, wait a fixed 2000 ms,
        /// then return the software info the current client holds at that point; any exception is
        /// logged and turns into a null result.
        /// </summary>
        public async Task<SoftwareInfo> StartVdOculus()
        {
            try
            {
                await CurrentOculus?.StartVdOculus();
                await Task.Delay(2000);
                return CurrentOculus?.OculusSoftwareInfo;

            }
            catch (Exception e)
            {
                log.Error(e, $"AgentWrapper exception {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns false both when the agent has no playground list and when the check throws.
        /// </summary>
        public bool IsBelongToPlayground(int playgroundGid)
        {
            try
            {
                if (Model.PlaygroundGids == null)
                    return false;
                return Model.PlaygroundGids.Contains(playgroundGid);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Stopping Virtual Desktop on the headset is done by bringing the home package to the
        /// front rather than by a separate stop call.
        /// </summary>
        public async Task<SoftwareInfo> StopVdOculus()
        {
            try
            {
                await CurrentOculus?.StartHomePackageOculus();
                await Task.Delay(2000);
                return CurrentOculus?.OculusSoftwareInfo;

            }
            catch (Exception e)
            {
                log.Error(e, $"AgentWrapper exception {e.Message}");
                return null;
            }
        }

        public async Task<SoftwareInfo> StartALVROculus()
        {
            try
            {
                await CurrentOculus?.StartALVROculus();
                await Task.Delay(2000);
                return CurrentOculus?.OculusSoftwareInfo;

            }
            catch (Exception e)
            {
                log.Error(e, $"AgentWrapper exception {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// start package
        /// </summary>
        /// <param name="packageName">packagename to start</param>
        public async Task<SoftwareInfo> StartPackageOculus(string packageName)
        {
            try
            {
                // The package must appear exactly once in the headset's last reported installed
                // packages; a second match makes SingleOrDefault throw, which the catch turns into
                // null.
                var oldPackage = CurrentOculus?.OculusSoftwareInfo?.InstalledPackages?.SingleOrDefault(r=>r.Name == packageName);
                 
                // Returns null without sending anything when software info is not yet known or the
                // package is not installed.
                if(oldPackage==null) return null;
                         
                await CurrentOculus?.StartPackageOculus(oldPackage.Name);
                await Task.Delay(2000);
                return CurrentOculus?.OculusSoftwareInfo;
            }
            catch (Exception e)
            {
                log.Error(e, $"AgentWrapper exception {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// check is package active
        /// </summary>
        /// <param name="packageName">package name</param>
        public async Task<bool> IsPackageActive(string packageName) 
        {
             try
             {
                 // Any failure of the check, including one from the headset call, reports the
                 // package as inactive.
                 return await CurrentOculus?.IsPackageActive(packageName);
             }
             catch (Exception e)
             {
                 log.Error(e, $"AgentWrapper exception {e.Message}");
                 return false;
             }
        }

        public async Task<SoftwareInfo> StartHomePackageOculus()
        {
            try
            {
                await CurrentOculus?.StartHomePackageOculus();
                await Task.Delay(2000);
                return CurrentOculus?.OculusSoftwareInfo;
            }
            catch (Exception e)
            {
                log.Error(e, $"AgentWrapper exception {e.Message}");
                return null;
            }
        }


        #region events

        private void Client_InstalledversionsChanged(object sender, EventArgs e)
        {
            InstalledversionsChanged?.Invoke(this, EventArgs.Empty);
        }
        private void Client_AgentOnlineChangedUp(object sender, EventArgs e)
        {
            // Listeners get the agent's Guid as the payload so they can find the wrapper without
            // using the sender.
            OnAgentBecomesOnlineChangedUp?.Invoke(this, Model.Guid);
        }

        #endregion events

        /// <summary>
        /// Event handlers are removed before the clients are disposed so no late event reaches this
        /// wrapper; all three headset and haptics clients are disposed as well.
        /// </summary>
        public void Dispose()
        {
            Client.InstalledversionsChanged -= Client_InstalledversionsChanged;
            Client.AgentOnlineChangedUp -= Client_AgentOnlineChangedUp;
            Client?.Dispose();
            BhapticsClient?.Dispose();
            Oculus1?.Dispose();
            Oculus2?.Dispose();
        }

        public Web.Model.Agent ToAgentState(Session session = null)
        {
            // The settings row is read only to pick the default tracking type for the equipment
            // list.
            using var dataContext = Startup.dataContext;

            var vrEquipItems = new List<VrEquipItem>();
            try
            {
                // If the stored name does not parse, trackingType keeps the enum's default value
                // and that entry is used instead.
                Enum.TryParse(dataContext.SettingsItems.FirstOrDefault().DefaultTrackingType, true, out TrackingType trackingType);
                vrEquipItems = GetVrEquipItems(Model, Client.CurrentAgentInfo?.OpenVrInfo, trackingType, session);
            }
            catch (Exception) { }

            var gameProcesses = new List<global::Agent.Models.ProcessDescriptor>();
            // Session processes are reported only while the session is started, and only for the
            // roles this agent fills in that session.
            if (session != null && session.State == SessionState.Started)
            {
                var processes = new List<global::Agent.Models.ProcessDescriptor>();
                if (session.Server?.Guid == Model.Guid) processes.Add(session.ServerProcessDescriptor);
                if (session.Admin?.Guid == Model.Guid) processes.Add(session.AdminProcessDescriptor);
                if (session.ClientServer?.Guid == Model.Guid) processes.Add(session.ClientServerProcessDescriptor);
                if (session.Observer?.Guid == Model.Guid) processes.Add(session.ObserverProcessDescriptor);
                if (session.ClientProcessDescriptors?.ContainsKey(Model) == true) processes.Add(session.ClientProcessDescriptors[Model]);

                if (processes.Any()) gameProcesses.AddRange(processes.Where(p => p != null).ToList());
            }
            // Processes the agent itself reports are appended unless one with the same GUID is
            // already listed, so session descriptors take precedence; e.g. session GUID A plus
            // reported A and B gives A from the session, then B.
            if (Client.CurrentAgentInfo?.GameProcesses != null)
            {
                foreach (var process in Client.CurrentAgentInfo.GameProcesses)
                {
                    if (gameProcesses.Where(p => p.GUID == process.GUID).FirstOrDefault() == null)
                    {
                        gameProcesses.Add(process);
                    }
                }
            }
            // Null settings objects on the model are replaced with fresh defaults here so the web
            // snapshot never carries null for trackers, haptics or Oculus settings.
            return new Web.Model.Agent
            {
                Name = Model.Name,
                SecondName = Model.SecondName,
                Id = Model.Id,
                Guid = Model.Guid,
                Roles = Model.Roles,
                Games = Model.Games?.Select(app => app.Id).ToList(),
                Addr = Model.Addr,
                Port = Model.Port,
                TalmetiaGlobalSettingsPath = Model.TalmetiaGlobalSettingsPath,
                Online = Client.Online,
                Ping = Client.Ping,
                AgentInfo = Client.CurrentAgentInfo,
                InstalledVersions = Client.CurrentAgentInfo?.InstalledVersions?.ToList(),
                MplayerPort = Model.MplayerPort,
                MplayerScreen = Model.MplayerScreen,
                EnableLocalVideoSurface = Model.EnableLocalVideoSurface,
                BuildSyncSettings = Model.BuildSyncSettings,
                DelayBeforeCloseMplayer = Model.DelayBeforeCloseMplayer,
                EnableVideoStream = Model.EnableVideoStream,
                SurfaceId = Model.SurfaceId,
                VrEquipItems = vrEquipItems,
                CurrentUniverseId = Client.CurrentAgentInfo?.OpenVrInfo?.CurrentUniverseId,
                MultiverseLastUpdate = Client.CurrentAgentInfo?.OpenVrInfo?.MultiverseLastUpdate,
                SteamVrProcess = Client.CurrentAgentInfo?.OpenVrInfo?.SteamVrProcess,
                VirtualDesktopProcess = Client.CurrentAgentInfo?.VirtualDesktopProcess,
                PlaygroundGid = Model.PlaygroundGid,
                PVPTeamId=Model.PVPTeamId,
                PlaygroundGids = Model.PlaygroundGids,
                Trackers = Model.Trackers ?? new Trackers(),
                TrackersByTrackingType = Model.TrackersByTrackingType ?? Agent.GetDefaultTrackersByTrackingType(),
                SecondOculusTrackersByTrackingType = Model.SecondOculusTrackersByTrackingType ?? Agent.GetDefaultTrackersByTrackingType(),
                BuildsPaths = Model.BuildsPaths,
                Bhaptics = Model.Bhaptics ?? new AgentBhapticsSettings(),
                BhapticsDevices = Model.Bhaptics?.Enabled == true ? BhapticsClient?.Devices : null,
                BhapticsPlayerProcess = Client.CurrentAgentInfo?.BhapticsPlayerProcess,
                SessionProcesses = gameProcesses,
                Oculus = Model.Oculus ?? new AgentOculusSettings(),
                UseHtc = Model.UseHtc,
                OculusSoftwareInfo = CurrentOculus?.OculusSoftwareInfo,
                OculusBattery = OculusBattery,
                OculusPing = OculusPing,
                HardwareInfo = Client.CurrentAgentInfo?.HardwareInfo,
                IsAmsAgent = Model.IsAmsAgent,
                RemoteMachine = Model.RemoteMachine,
                SwitchingDevices = SwitchingDevices,                
                CurrentMediaInfo = Client.CurrentAgentInfo?.MediaInfo,
                LauncherPackageVersion = LauncherPackageVersion,
                MacAddr = Model.MacAddr,
                EnableWakeOnLan = Model.EnableWakeOnLan,
                ShowNameOnStream = Model.ShowNameOnStream,
                VNCSettings = Model.VNCSettings,
                OpenVrInfo = Client.CurrentAgentInfo?.OpenVrInfo,
                LocalSurfaceSettings = Model.LocalSurfaceSettings,
                ObsPath = Model.ObsPath,
                ObsArgs = Model.ObsArgs,
                WithoutNameSceneName = Model.WithoutNameSceneName,
                WithNameSceneName = Model.WithNameSceneName,
                FirewallDisable = Model.FirewallDisable,
                UseShellExecute = Model.UseShellExecute
            };
        }


        /// <summary>
        /// Maps tracker serial numbers to live tracked devices. Trackers start from the default
        /// tracking type; when a session is given and the agent uses a Quest, the session's
        /// tracking type is tried on the map for the helmet in use, the second-helmet map only with
        /// two helmets and the second selected. A missing or empty entry keeps the default
        /// trackers.
        /// </summary>
        private static List<VrEquipItem> GetVrEquipItems(Agent agent, OpenVrInfo openVrInfo, TrackingType defaultTrackingType, Session session = null)
        {
            var result = new List<VrEquipItem>();
            var trackingType = defaultTrackingType;
            // This indexer throws when the default type has no entry; the caller catches that.
            var trackers = agent.TrackersByTrackingType[trackingType];
            if (session != null)
            {
                trackingType = session.TrackingType;
                try
                {
                    if (agent.Oculus?.UseOculusQuest == true)
                    {
                        if (agent.Oculus.UseTwoHelmets && agent.Oculus.UseSecondOculus)
                        {
                            if (agent.SecondOculusTrackersByTrackingType.ContainsKey(trackingType) &&
                            agent.SecondOculusTrackersByTrackingType[trackingType]?.IsEmpty == false)
                                trackers = agent.SecondOculusTrackersByTrackingType[trackingType];
                        }
                        else
                        {
                            if (agent.TrackersByTrackingType.ContainsKey(trackingType) &&
                            agent.TrackersByTrackingType[trackingType]?.IsEmpty == false)
                                trackers = agent.TrackersByTrackingType[trackingType];
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(e, "error getting trackers");
                }
            }

            // Slots are checked in a fixed order, head first; a slot adds an item only when its
            // serial matches a reported device.
            HandleVRItem(openVrInfo, result, trackers, trackers.HD, ItemSlot.Hd);
            HandleVRItem(openVrInfo, result, trackers, trackers.RT, ItemSlot.Rt);
            HandleVRItem(openVrInfo, result, trackers, trackers.RF, ItemSlot.Rf);
            HandleVRItem(openVrInfo, result, trackers, trackers.LF, ItemSlot.Lf);
            HandleVRItem(openVrInfo, result, trackers, trackers.RL, ItemSlot.Rl);
            HandleVRItem(openVrInfo, result, trackers, trackers.LL, ItemSlot.Ll);
            HandleVRItem(openVrInfo, result, trackers, trackers.RH, ItemSlot.Rh);
            HandleVRItem(openVrInfo, result, trackers, trackers.LH, ItemSlot.Lh);

            // When no matched item is an HMD but devices were reported, an HMD entry is added
            // anyway, possibly built from an empty TrackedDevice if none of type HMD exists.
            if (result.Where(item => item.Type == TrackedDeviceType.Hmd).FirstOrDefault() == null &&
                openVrInfo?.TrackedDevices != null)
            {
                result.Add(VrEquipItem.FromTrackedDevice(GetHMDItem(openVrInfo), ItemSlot.HMD));
            }

            return result;
        }
        
        /// <summary>
        /// Matching ignores case on both sides, and devices without a serial are skipped; when
        /// several match, the first wins.
        /// </summary>
        private static void HandleVRItem(OpenVrInfo openVrInfo, List<VrEquipItem> result, Trackers trackers, string name, ItemSlot slot)
        {
            if (!string.IsNullOrEmpty(name) && openVrInfo != null)
            {
                var device = openVrInfo.TrackedDevices.
                    FirstOrDefault(d => d.SerialNumber != null && d.SerialNumber.ToLower() == name.ToLower());

                if (device != null)
                    result.Add(VrEquipItem.FromTrackedDevice(device, slot));
            }
        }

        /// <summary>
        /// Finds the headset by the string form of the device type, returning an empty
        /// TrackedDevice instead of null.
        /// </summary>
        private static TrackedDevice GetHMDItem(OpenVrInfo openVrInfo)
        {
            var hmd = openVrInfo?.TrackedDevices?.Where(device => device.Type.ToString() == "HMD")
                .FirstOrDefault();
            if (hmd == null) return new TrackedDevice();
            return hmd;
        }


        /// <summary>
        /// Polls every 50 ms while the predicate is true and returns when it becomes false or the
        /// timeout is exceeded; a timeout is not reported, so the next step runs regardless.
        /// </summary>
        private async Task WaitCondition(Func<bool> predicate)
        {
            var sw = new Stopwatch();
            sw.Start();
            while (predicate.Invoke())
            {
                if (sw.ElapsedMilliseconds > _waitProcessTimeout) return;
                await Task.Delay(50);
            }
        }
        /// <summary>
        /// Moves streaming from one helmet to the other. SteamVR is stopped, both helmets return to
        /// home, desktop Virtual Desktop is restarted around the flag flip, the newly selected
        /// helmet starts Virtual Desktop, and after a fixed 5 s SteamVR is started again.
        /// </summary>
        public async Task SwitchDevices()
        {
            if (SwitchingDevices) return;
            try
            {
                SwitchingDevices = true;
                await Client.StopSteamVR();
                // Each wait after a stop polls until the reported process PID disappears; each
                // wait after a start polls until it appears.
                await WaitCondition(() => Client.CurrentAgentInfo.OpenVrInfo?.SteamVrProcess?.PID != null);

                // Both helmets go home so neither keeps a Virtual Desktop session open during the
                // switch; the wait lasts until the headset reports Virtual Desktop inactive.
                await Oculus1?.StartHomePackageOculus();
                if (Oculus1 != null) await WaitCondition(() => Oculus1.OculusSoftwareInfo?.IsVdActive == true);
                await Oculus2?.StartHomePackageOculus();
                if (Oculus2 != null) await WaitCondition(() => Oculus2.OculusSoftwareInfo?.IsVdActive == true);

                await Client.StopVirtualDestop();
                await WaitCondition(() => Client.CurrentAgentInfo?.VirtualDesktopProcess?.PID != null);

                // The flag flips while everything is stopped, so the StartVdOculus call below and
                // every later call through CurrentOculus target the other helmet.
                Model.Oculus.UseSecondOculus = !Model.Oculus.UseSecondOculus;

                await Client.StartVirtualDesktop();
                await WaitCondition(() => Client.CurrentAgentInfo?.VirtualDesktopProcess?.PID == null);

                if (UseSecondOculus)
                {
                    await Oculus2?.StartVdOculus();
                    if (Oculus2 != null) await WaitCondition(() => Oculus2.OculusSoftwareInfo?.IsVdActive == false);
                }
                else
                {
                    await Oculus1?.StartVdOculus();
                    if (Oculus1 != null) await WaitCondition(() => Oculus1.OculusSoftwareInfo?.IsVdActive == false);
                }
                await Task.Delay(5000);
                await Client.StartSteamVR();
                await WaitCondition(() => Client.CurrentAgentInfo.OpenVrInfo?.SteamVrProcess?.PID == null);
            }
            catch (Exception e)
            {
                // Errors stop the sequence part-way; the finally block still clears the flag so a
                // later switch can run.
                log.Error(e, "Error switching oculus");
            }
            finally
            {
                SwitchingDevices = false;
            }
        }

        /// <summary>
        /// Starts whatever is missing for streaming. With Virtual Desktop enabled it starts the
        /// desktop app, the headset app and SteamVR, each followed by the configured delay; with
        /// ALVR enabled it starts the desktop server and the headset app. Both paths run when both
        /// flags are set.
        /// </summary>
        public async Task StartRequirmentSoft()
        {
            using var dataContext = Startup.dataContext;
            // OpenVR info is taken before anything is started, so the SteamVR check uses the state
            // from the start of the call.
            var openVrInfo = Client.CurrentAgentInfo.OpenVrInfo;
            var timeout = dataContext.SettingsItems.FirstOrDefault().TimeBetweenSteamVDALVRLaunch * 1000;
            if (Model.Oculus.UseVirtualDesktop)
            {
                if (Client.CurrentAgentInfo?.VirtualDesktopProcess == null)
                {
                    await Client.StartVirtualDesktop();
                    await Task.Delay(timeout);
                }

                // The headset step is skipped while its software info is still unknown.
                if (CurrentOculus.OculusSoftwareInfo != null && !CurrentOculus.OculusSoftwareInfo.IsVdActive)
                {
                    await StartVdOculus();
                    await Task.Delay(timeout);
                }

                if (openVrInfo.SteamVrProcess == null)
                {
                    await Client.StartSteamVR();
                    await Task.Delay(timeout);
                }
            }

            if (Model.Oculus.UseALVR)
            {
                if (Client.CurrentAgentInfo.AlvrProcess == null)
                {
                    // The ALVR server start has no delay after it, unlike the headset step that
                    // follows.
                    await Client.StartALVR();
                }

                if (CurrentOculus.OculusSoftwareInfo != null && !CurrentOculus.OculusSoftwareInfo.IsAlvrActive)
                {
                    await StartALVROculus();
                    await Task.Delay(timeout);
                }
            }
        }

    }
}
