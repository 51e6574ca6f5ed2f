/*
 * Every member is a public auto-property with no logic, defaults or checks, so any of them may be
 * null, zero or false until the code that builds the object sets it. There is no behaviour here to
 * keep in step when fields are added or removed.
 */
using System;
using System.Collections.Generic;
using AMSproto.RemoteMachine;
using ControlService.Models;
using ControlService.Models.Settings.Agents;
using Agent.Models;
using HTTPProtocol.Models.Settings;
using HTTPProtocol.Models.SteamVR;

namespace ControlService.Web.Model
{
    /// <summary>
    /// An agent as the web UI shows it: its settings, its state from the agent program and the headset, and the
    /// processes of the session it plays in (<see cref="AgentWrapper.ToAgentState"/>).
    /// </summary>
    public class Agent
    {
        public string Name { get; set; }
        public string SecondName { get; set; }
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public List<string> Roles { get; set; }
        public List<int> Games { get; set; }
        public string Addr { get; set; }
        public int Port { get; set; }
        public string TalmetiaGlobalSettingsPath { get; set; }
        public bool Online { get; set; }
        /// <summary>
        /// Nullable, so a missing ping stays distinct from a ping of zero.
        /// </summary>
        public int? Ping { get; set; }
        public AgentInfo AgentInfo { get; set; }
        /// <summary>
        /// A list of pairs rather than a dictionary, so the same key may appear more than once and
        /// the given order is kept; each key carries its own list of strings.
        /// </summary>
        public List<KeyValuePair<string, List<string>>> InstalledVersions { get; set; }
        public int MplayerPort { get; set; }
        public int MplayerScreen { get; set; }
        public bool EnableLocalVideoSurface { get; set; }
        public BuildSyncSettings BuildSyncSettings { get; set; }
        public int DelayBeforeCloseMplayer { get; set; }
        public bool EnableVideoStream { get; set; }
        public int SurfaceId { get; set; }
        public List<VrEquipItem> VrEquipItems { get; set; }
        /// <summary>
        /// Both values are nullable; null means no value was set, not zero or the minimum date.
        /// </summary>
        public ulong? CurrentUniverseId { get; set; }
        public DateTime? MultiverseLastUpdate { get; set; }
        public ProcessDescriptor SteamVrProcess { get; set; }
        public ProcessDescriptor VirtualDesktopProcess { get; set; }
        /// <summary>
        /// A single playground gid beside the PlaygroundGids set below. Nothing here ties the two
        /// together, so code that changes one must keep the other in step itself.
        /// </summary>
        public int PlaygroundGid { get; set; }
        public int PVPTeamId { get; set; }
        /// <summary>
        /// A HashSet, so each gid appears only once and the set has no defined order.
        /// </summary>
        public HashSet<int> PlaygroundGids { get; set; }
        public Trackers Trackers { get; set; }
        /// <summary>
        /// Holds one Trackers value per TrackingType, and a tracking type with no key has no entry.
        /// The second-Oculus map below is kept separately and uses the same key type.
        /// </summary>
        public Dictionary<TrackingType, Trackers> TrackersByTrackingType { get; set; }
        public Dictionary<TrackingType, Trackers> SecondOculusTrackersByTrackingType { get; set; }
        public List<string> BuildsPaths { get; set; }
        public AgentBhapticsSettings Bhaptics { get; set; }
        public List<BhapticsDevice> BhapticsDevices { get; set; }
        public ProcessDescriptor BhapticsPlayerProcess { get; set; }
        public List<ProcessDescriptor> SessionProcesses { get; set; }
        public AgentOculusSettings Oculus { get; set; }
        public bool UseHtc { get; set; }
        public Talmetia.Model.Service.V1.SoftwareInfo OculusSoftwareInfo { get; set; }
        /// <summary>
        /// Nullable, like Ping, so an absent reading differs from 0.
        /// </summary>
        public float? OculusBattery { get; set; }
        public long? OculusPing { get; set; }
        public HardwareInfo HardwareInfo { get; set; }
        public bool IsAmsAgent { get; set; }
        public RemoteMachine RemoteMachine { get; set; }
        public bool SwitchingDevices { get; set; }
        public MediaInfo CurrentMediaInfo { get; set; }
        public string LauncherPackageVersion { get; set; }
        public string MacAddr { get; set; }
        public bool EnableWakeOnLan { get; set; }
        public bool ShowNameOnStream { get; set; }
        public VNCSettings VNCSettings { get; set; }
        public OpenVrInfo OpenVrInfo { get; set; }
        public LocalSurfaceSettings LocalSurfaceSettings { get; set; }
        public string ObsPath { get; set; }
        public string ObsArgs { get; set; }
        public string WithoutNameSceneName { get; set; }
        public string WithNameSceneName { get; set; }
        public bool FirewallDisable { get; set; }
        public bool UseShellExecute { get; set; }
    }
}
