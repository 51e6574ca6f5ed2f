/*
 * Agent holds the settings for one managed machine, and a small HTTP client polls haptic devices.
 * Most Agent members are plain persisted values with defaults. Roles, the two per-TrackingType
 * tracker maps and the playground ids are stored as JSON text columns. NotMapped properties expose
 * them, parsing on first read and reserializing on every set. BhapticsClient starts a background
 * loop on construction that refreshes Devices and Ping every five seconds and raises
 * DevicesUpdated. Dispose stops that loop. BhapticsDevice is the JSON shape of each device
 * returned.
 */
using AMSproto.RemoteMachine;
using HTTPProtocol.Models.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;
using ControlService.Models.Settings.Agents;
using System.ComponentModel.DataAnnotations;

namespace ControlService.Models
{
    public class Agent
    {
        public string MacAddr { get; set; }
        public string Name { get; set; } = "Agent";
        public string SecondName { get; set; } = "";
        public string Addr { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 8080;
        public Guid Guid { get; set; }
        public string TalmetiaGlobalSettingsPath { get; set; } = @"C:\TalmetiaGlobalSettings.json";
        public string SessionConfigsPath { get; set; } = @"C:\Talmetia\SessionConfigs";
        public int MplayerPort { get; set; } = 5000;
        public int MplayerScreen { get; set; } = 0;
        public bool EnableLocalVideoSurface { get; set; } = false;
        public BuildSyncSettings BuildSyncSettings { get; set; } = new BuildSyncSettings();
        public IEnumerable<Application> Games { get; set; }
        public LocalSurfaceSettings LocalSurfaceSettings { get; set; } = new LocalSurfaceSettings();
        public int Id { get; set; }
        public int DelayBeforeCloseMplayer { get; set; } = 13;
        public string ObsPath { get; set; } = @"C:\Program Files\obs-studio\bin\64bit";
        public string ObsArgs { get; set; } = @"--startrecording --minimize-to-tray --profile VRStreamingToSurfaces --disable-updater";
        public string WithNameSceneName { get; set; } = "WithName";
        public string WithoutNameSceneName { get; set; } = "WithoutName";
        public bool FirewallDisable { get; set; } = false;
        public bool EnableVideoStream { get; set; } = false;
        public bool EnableWakeOnLan { get; set; } = false;
        public bool ShowNameOnStream { get; set; } = false;
        public bool UseHtc { get; set; } = false;
        public bool UseShellExecute { get; set; } = false;
        public int SurfaceId { get; set; } = 0;
        [NotMapped, JsonIgnore]
        private List<string> _roles = null;
        /// <summary>
        /// Persisted JSON form of Roles, kept out of API JSON where Roles itself appears. It
        /// defaults to "[]", so the first read yields an empty list rather than null.
        /// </summary>
        [JsonIgnore, Column("Roles")]
        public string RolesString { get; set; } = JsonConvert.SerializeObject(new List<string>());
        [NotMapped]
        public List<string> Roles
        {
            // Parses RolesString once and then returns the cached list. Later direct assignments
            // to RolesString are not seen by this getter. Edits to the returned list reach
            // RolesString only when the list is assigned back through the setter.
            get
            {
                if (_roles == null)
                    _roles = JsonConvert.DeserializeObject<List<string>>(RolesString);
                return _roles;
            }
            set
            {
                // Cache and text are updated together. Assigning null stores the JSON text "null",
                // and later reads return null.
                _roles = value;
                RolesString = JsonConvert.SerializeObject(value);
            }
        }
        public string BuildsPath { get; set; } = @"C:\Builds";
        public List<string> BuildsPaths { get; set; } = new();
        /// <summary>
        /// Fills BuildsPaths only when it is null or empty. It uses BuildsPath if that has
        /// non-whitespace text, otherwise C:\Builds. For example, an empty list with BuildsPath
        /// "D:\Games" becomes ["D:\Games"], and a list that already has entries is left as is.
        /// </summary>
        public void InitBuildsPaths()
        {
            if (BuildsPaths == null || BuildsPaths.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(BuildsPath))
                {
                    BuildsPaths = new List<string> { BuildsPath };
                }
                else
                {
                    BuildsPaths = new List<string> { @"C:\Builds" };
                }
            }
        }
        [JsonIgnore]
        public string Url => $"http://{Addr}:{Port}/";
        public Trackers Trackers { get; set; } = new Trackers();
        /// <summary>
        /// The default holds one empty Trackers entry for every TrackingType value, so a new Agent
        /// has an entry for each enum value.
        /// </summary>
        [JsonIgnore, Column("TrackersByTrackingType")]
        public string TrackersByTrackingTypes { get; set; } = JsonConvert.SerializeObject(GetDefaultTrackersByTrackingType());
        [NotMapped, JsonIgnore]
        private Dictionary<TrackingType, Trackers> _trackersByTrackingType = null;
        [NotMapped]
        public Dictionary<TrackingType, Trackers> TrackersByTrackingType
        {
            // Same parse-once caching as Roles. Changes made inside the returned dictionary are
            // written back to the text only through the setter.
            get
            {
                if (_trackersByTrackingType == null)
                    _trackersByTrackingType = JsonConvert.DeserializeObject<Dictionary<TrackingType, Trackers>>(TrackersByTrackingTypes);
                return _trackersByTrackingType;
            }
            set
            {
                _trackersByTrackingType = value;
                TrackersByTrackingTypes = JsonConvert.SerializeObject(value);
            }
        }
        /// <summary>
        /// Second tracker map with the same default and caching rules, stored in its own column.
        /// </summary>
        [JsonIgnore, Column("SecondOculusTrackersByTrackingType")]
        public string SecondOculusTrackersByTrackingTypes { get; set; } = JsonConvert.SerializeObject(GetDefaultTrackersByTrackingType());
        [NotMapped, JsonIgnore]
        private Dictionary<TrackingType, Trackers> _secondOculusTrackersByTrackingType = null;
        [NotMapped]
        public Dictionary<TrackingType, Trackers> SecondOculusTrackersByTrackingType
        {
            get
            {
                if (_secondOculusTrackersByTrackingType == null)
                    _secondOculusTrackersByTrackingType = JsonConvert.DeserializeObject<Dictionary<TrackingType, Trackers>>(SecondOculusTrackersByTrackingTypes);
                return _secondOculusTrackersByTrackingType;
            }
            set
            {
                _secondOculusTrackersByTrackingType = value;
                SecondOculusTrackersByTrackingTypes = JsonConvert.SerializeObject(value);
            }
        }
        /// <summary>
        /// Unlike the other JSON columns this one defaults to null, so PlaygroundGids starts out
        /// null rather than empty.
        /// </summary>
        [JsonIgnore, Column("PlaygroundGids")]
        public string PlaygroundGidsString { get; set; } = null;
        [NotMapped, JsonIgnore]
        private HashSet<int> _playgroundGids { get; set; } = null;
        [NotMapped]
        public HashSet<int> PlaygroundGids
        {
            // Returns the cache when it is already set, or when there is no text to parse (null in
            // that case). Otherwise it parses the text once.
            get
            {
                if (PlaygroundGidsString == null || _playgroundGids != null)
                {
                    return _playgroundGids;
                }
                _playgroundGids = JsonConvert.DeserializeObject<HashSet<int>>(PlaygroundGidsString);
                return _playgroundGids;
            }
            set
            {
                _playgroundGids = value;
                PlaygroundGidsString = JsonConvert.SerializeObject(value);
            }
        }
        public int PlaygroundGid { get; set; } = 0;
        public int CurrentPlaygroundGid { get; set; }
        public int PVPTeamId { get; set; } = 0;
        public VNCSettings VNCSettings { get; set; } = new VNCSettings();
        /// <summary>
        /// Serialized under the lower-case name bhaptics. It is null by default, while Oculus and
        /// VNCSettings start with new instances.
        /// </summary>
        [JsonProperty("bhaptics")]
        public AgentBhapticsSettings Bhaptics { get; set; } = null;
        public AgentOculusSettings Oculus { get; set; } = new AgentOculusSettings();
        public RemoteMachine RemoteMachine { get; set; }
        public bool IsAmsAgent { get; set; } = false;
        public int AmsId { get; set; } = -1;

        /// <summary>
        /// Builds one fresh, empty Trackers per TrackingType value. Both tracker column defaults
        /// call it, so each new Agent serializes it twice.
        /// </summary>
        internal static Dictionary<TrackingType, Trackers> GetDefaultTrackersByTrackingType()
        {
            return Enum.GetValues(typeof(TrackingType)).Cast<TrackingType>().ToDictionary(t => t, t => new Trackers());
        }
    }
    /// <summary>
    /// Fixed role name literals. AgentRoles lists all five in declaration order.
    /// </summary>
    public class AgentRole
    {
        public static string Client => "Client";
        public static string Server => "Server";
        public static string Admin => "Admin";
        public static string ClientServer => "ClientServer";
        public static string Observer => "Observer";
        [JsonIgnore, NotMapped]
        public static List<string> AgentRoles = new List<string>
        {
            AgentRole.Client,
            AgentRole.Server,
            AgentRole.Admin,
            AgentRole.ClientServer,
            AgentRole.Observer
        };
    }

    /// <summary>
    /// Enabled gates each refresh in BhapticsClient, and Endpoint with Port form the API base
    /// address.
    /// </summary>
    public class AgentBhapticsSettings
    {
        [JsonIgnore]
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public string Endpoint { get; set; }
        public int Port { get; set; } = 15881;
        private List<BhapticsDevice> Devices { get; set; } = new();
    }
    public class BhapticsClient : IDisposable
    {
        private readonly Serilog.ILogger log = Serilog.Log.ForContext<BhapticsClient>().ForContext("Location", Startup.CurrentLocationGid);
        private System.Net.Http.HttpClient _httpClient = new System.Net.Http.HttpClient();
        private Uri _baseUri;
        public event EventHandler? DevicesUpdated;
        public List<BhapticsDevice>? Devices { get; private set; }
        public int? Ping { get; private set; }
        private const int _getDevicesTimeout = 5000;
        /// <summary>
        /// Dispose cancels this token, which ends the polling loop, including a pending delay.
        /// </summary>
        private System.Threading.CancellationTokenSource _getDevicesTaskcancellationTokenSource = new System.Threading.CancellationTokenSource();
        private readonly Task _getDevicesTask;
        private readonly AgentBhapticsSettings _settings;

        public BhapticsClient(AgentBhapticsSettings settings)
        {
            _baseUri = new Uri($"http://{settings.Endpoint}:{settings.Port}/v1/api/");
            _settings = settings;
            _httpClient.BaseAddress = _baseUri;
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            _getDevicesTask = Task.Run(() => GetDevicesProc(_getDevicesTaskcancellationTokenSource.Token));
        }
        /// <summary>
        /// Refreshes, then waits five seconds, until the token is cancelled. A cancelled delay
        /// throws OperationCanceledException, which is logged, and the loop ends at the next check.
        /// Any other exception is logged and the loop repeats without the delay.
        /// </summary>
        private async void GetDevicesProc(System.Threading.CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await UpdateDevices();
                    await Task.Delay(_getDevicesTimeout, cancellationToken);
                }
                catch (System.OperationCanceledException)
                {
                    log.Information("Getting bhaptics devices cancelled");
                }
                catch (Exception)
                {
                    log.Information("Error getting bhaptics devices");
                }
            }
        }
        /// <summary>
        /// Does nothing when disabled, so Devices and Ping keep their last values. Otherwise Ping
        /// records request plus parse time in milliseconds. A failed request sets Devices to null,
        /// because Get returns default, and subscribers are still notified.
        /// </summary>
        public async Task UpdateDevices()
        {
            if (_settings.Enabled)
            {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                Devices = await this.GetDevices();
                sw.Stop();
                Ping = (int)sw.ElapsedMilliseconds;
                try
                {
                    // Handler exceptions are swallowed so a throwing subscriber cannot end the
                    // polling loop.
                    DevicesUpdated?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
            _getDevicesTaskcancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Sends a GET to a path relative to the base address, throws on a non-success status and
        /// parses the body as JSON. Network errors, bad status and bad JSON are all logged and
        /// turned into default (null for reference types).
        /// </summary>
        private async Task<TResult?> Get<TResult>(string uri)
        {
            try
            {
                var response = await _httpClient.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                var responseBody = await response.Content.ReadAsStringAsync();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<TResult>(responseBody);
            }
            catch (Exception)
            {
                log.Information("Error getting bhaptics data");
                return default;
            }
        }

        public Task<List<BhapticsDevice>?> GetDevices()
        {
            return Get<List<BhapticsDevice>>("devices");
        }
        /// <summary>
        /// For an id of 42 the request is ping?id=42. The response is parsed as a string and
        /// discarded, and errors never reach the caller. Pair and Unpair work the same way.
        /// </summary>
        public async Task PingDevice(ulong deviceId)
        {
            await Get<string>($"ping?id={deviceId}");
        }
        public async Task Pair(ulong deviceId)
        {
            await Get<string>($"pair?id={deviceId}");
        }
        public async Task Unpair(ulong deviceId)
        {
            await Get<string>($"unpair?id={deviceId}");
        }
    }
    public class BhapticsDevice
    {
        [JsonProperty("paired")]
        public bool Paired { get; set; }
        [JsonProperty("id")]
        public ulong Id { get; set; }
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
        [JsonProperty("connected")]
        public string? Connected { get; set; }
        [JsonProperty("name")]
        public string? Name { get; set; }
        [JsonProperty("battery")]
        public int Battery { get; set; }
        [JsonProperty("positionType")]
        public string? PositionType { get; set; }

        /// <summary>
        /// Exact, case-sensitive match, so a null or differently cased Connected reads as not
        /// connected. IsVest compares PositionType the same way.
        /// </summary>
        public bool IsConnected => Connected == "Connected";

        public bool IsVest => PositionType == "Vest";
    }
}
