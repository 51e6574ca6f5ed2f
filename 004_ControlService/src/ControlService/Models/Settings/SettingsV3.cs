/*
 * Holds the ControlService configuration as nested settings objects whose defaults come from
 * property initializers. Settings is the stored root: its [Owned] members are kept with it, it
 * stores the User as JSON text in UserString, and several of its default folders are derived from
 * the Talmetia folder that ConfigService returns. WebSettings is the shape edited from the web.
 * Settings.UpdateByWeb copies a WebSettings onto an existing Settings, keeping the current value
 * where a reference-typed web member is null. VideoSurfaceSettings and GameStatisticsCallback
 * carry their own keys, and VideoSurfaceSettings hands out the next surface id.
 */
using Talmetia.Model;
using ControlService.Models.Settings.Agents;
using ControlService.Modules;
using HTTPProtocol.Models.SteamVR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ControlService.Modules.QRScanner;
using ControlService.Models.QRSS;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace ControlService.Models.Settings
{
    /// <summary>
    /// Settings for builds
    /// </summary>
    [Owned]
    public class BuildsSettings
    {
        /// <summary>
        /// Computed from ConfigService on every access, so it follows the current Talmetia folder.
        /// Being static, it is neither stored nor serialized. BuildsFolder copies its value only
        /// once, when a BuildsSettings is created, so later folder changes do not reach an existing
        /// object.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public static string GetBuildsPath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "Builds");
        public string BuildsFolder { get; set; } = GetBuildsPath;
    }

    /// <summary>
    /// Settings for AMS
    /// </summary>
    [Owned]
    public class AmsSettings
    {
        /// <summary>
        /// UseAms starts false and ServiceUrl, Login, Password, Token and Region start null. A new
        /// AmsSettings therefore carries only the port, protocol, host, location, count and timing
        /// defaults below.
        /// </summary>
        public bool UseAms { get; set; }
        public string ServiceUrl { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public string Region { get; set; }
        public int ServicePort { get; set; } = 8586;
        public string ServiceProtocol { get; set; } = "http";
        public int RabbitServicePort { get; set; } = 5672;
        public string VirtualServiceHost { get; set; } = "/";
        public string Location { get; set; } = "talmetia_dev";
        public int MaxCount { get; set; } = 4;
        public int RmUnbookTimeoutMin { get; set; } = 2;
        public bool ProlongateAfterSession { get; set; } = true;
        public int ProlongateAfterSessionMin { get; set; } = 2;
    }

    /// <summary>
    /// Settings for sessions
    /// </summary>
    [Owned]
    public class SessionSettings
    {
        public bool AutoCloseSession { get; set; } = true;
        public int DefaultDuration { get; set; } = 35;
        public int EndNotificationCount { get; set; } = 3;
        public int TimeBeforeSessionEnd { get; set; } = 5;
        public int ProlongationTime { get; set; } = 5;
        /// <summary>
        /// A fixed absolute Windows path, unlike the folders in Settings that are derived from
        /// ConfigService.
        /// </summary>
        public string SessionConfigsPath { get; set; } = "C:\\Talmetia\\SessionConfigs";
    }

    /// <summary>
    /// Settings for RalreLio
    /// </summary>
    [Owned]
    public class RalreLioSettings
    {
        public string Password { get; set; }
        public string Login { get; set; } = "arena-user";
        public string Url { get; set; } = "http://203.0.113.10:3181";
        public string Tvscreenpath { get; set; } = "C:\\Program Files\\TVScreen";
    }

    /// <summary>
    /// Settings for downloads
    /// </summary>
    public class DownloadsSettings
    {
        public bool EnableDownloads { get; set; } = true;
        public int SecondsBtwCheckLoadings { get; set; } = 10;
        public int SecondsBtwCheckAgentsStatus { get; set; } = 5;
        public int SecondsBtwBuildsStatus { get; set; } = 20;
    }

    /// <summary>
    /// Owned by MaMaSettings.ServerLcsSettings, which creates an instance by default.
    /// </summary>
    [Owned]
    public class MaMaServerLcsSettings
    {
        public string ServerIp { get; set; }
    }

    /// <summary>
    /// Settings for MaMa
    /// </summary>
    [Owned]
    public class MaMaSettings
    {
        public string HubServerIp { get; set; }
        public bool RabbitMQEnabled { get; set; }
        public string Domain { get; set; } = "http://matchmaking.example/mama";
        public string Secret { get; set; } = "<mama-secret>";
        /// <summary>
        /// Both nested settings start as new instances, so a new MaMaSettings has non-null
        /// ServerLcsSettings and RabbitMQSettings until something assigns null.
        /// </summary>
        public MaMaServerLcsSettings ServerLcsSettings { get; set; } = new MaMaServerLcsSettings();
        public RabbitMQSettings RabbitMQSettings { get; set; } = new RabbitMQSettings();
        public string MMServiceUrl { get; set; } = "https://mm.example";
        public bool EnableLocalMM { get; set; } = false;
        public string MMLocalUrl { get; set; } = string.Empty;
    }

    /// <summary>
    /// Settings for RabbitMQ
    /// </summary>
    [Owned]
    public class RabbitMQSettings
    {
        public string Host { get; set; } = "rabbitmq-dev.example";
        public int Port { get; set; } = 5671;
        public string Login { get; set; } = "mm-user";
        public string Password { get; set; } = "<rabbitmq-password>";
        public string VirtualHost { get; set; } = "talmetia.matchmaking";
        public bool Durable { get; set; } = true;
    }

    /// <summary>
    /// Settings for game statistics
    /// </summary>
    public class GameStatisticsSettings
    {
        public string Token { get; set; }
        public bool UseToken { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null. Each entry is a GameStatisticsCallback with
        /// its own Guid key.
        /// </summary>
        public List<GameStatisticsCallback> Callbacks { get; set; } = new List<GameStatisticsCallback>();
    }

    public class GameStatisticsCallback
    {
        public string Url { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Guid is the key of each stored callback; nothing in this class generates it.
        /// </summary>
        [Key]
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// Settings for ControlService
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// JsonIgnore applies in both directions with Newtonsoft, so the stored id is neither sent
        /// to nor taken from JSON.
        /// </summary>
        [JsonIgnore]
        public int SettingsID { get; set; }
        /// <summary>
        /// Settings for Agents.
        /// </summary>
        [JsonProperty("agents")]
        public AgentsSettings Agents { get; set; } = new AgentsSettings();

        /// <summary>
        /// ServicePort is a uint while ServiceWSPort is an int. UpdateByWeb changes neither of
        /// them.
        /// </summary>
        public uint ServicePort { get; set; } = 8737;
        public int ServiceWSPort { get; set; } = 6318;
        public string LoginDate { get; set; } = string.Empty;
        public int CurrentlocationGid { get; set; } = -1;
        /// <summary>
        /// Filled from GetTrackingInisPath once, when the Settings object is created, not on every
        /// read.
        /// </summary>
        public string TrackingIniDirectory { get; set; } = GetTrackingInisPath;
        /// <summary>
        /// User object houses in database
        /// </summary>
        [NotMapped]
        public User? User
        {
            // Deserializes UserString on every read, so each read returns a new User. Changing a
            // returned object does not change UserString unless the User is assigned back.
            get
            {
                // An empty UserString and a null UserString both mean no user.
                if (UserString == string.Empty || UserString is null)
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<User>(UserString);
            }
            // Serializing null produces the text "null", which the getter turns back into null. So
            // assigning null, as Settings.Default does, also reads back as null.
            set => UserString = JsonConvert.SerializeObject(value);
        }
        /// <summary>
        /// The static path getters below are recomputed on each access and, being static, are
        /// neither columns nor JSON members. The matching instance members copy their values once
        /// at construction.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public static string GetTrackingInisPath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "TrackingInis");
        [NotMapped]
        [JsonIgnore]
        public static string GetBuildsToDownloadPath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "DownloadBuilds");
        [JsonIgnore]
        [NotMapped]
        public static string GetADBPath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "ADB");
        [JsonIgnore]
        [NotMapped]
        public static string GetPlaygroundsImagePath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "Playgrounds");
        /// <summary>
        /// A public field rather than a property, set from GetPlaygroundsImagePath at construction.
        /// UpdateByWeb overwrites it from WebSettings.PlagroundsIcons when that value is non-null.
        /// </summary>
        public string PlagroundsIcons = GetPlaygroundsImagePath;
        public int DaysToCreateBackup { get; set; } = 2;
        public int DaysBeforeDeleteBackup { get; set; } = 30;
        public int AgentClientRequestRetryCount { get; set; } = 3;
        public int AgentClientSecondsBtwRequestRetry { get; set; } = 5;
        public int AgentClientRequestTimeoutInSeconds { get; set; } = 15;
        /// <summary>
        /// Backing text for User; it holds the JSON of the last User that was assigned.
        /// </summary>
        public string UserString { get; set; } = string.Empty;
        /// <summary>
        /// DefaultValueHandling.Include makes Newtonsoft write RalreLio into JSON even when it
        /// equals its default.
        /// </summary>
        [JsonProperty("ralreLio", DefaultValueHandling = DefaultValueHandling.Include)]
        public RalreLioSettings RalreLio { get; set; } = new RalreLioSettings();
        public AmsSettings AmsSettings { get; set; } = new AmsSettings();
        /// <summary>
        /// Takes the first entry of Language.Languages, or null when that list is empty. The ! only
        /// silences the nullable warning and does not prevent the null.
        /// </summary>
        public string DefaultLanguage { get; set; } = Language.Languages.FirstOrDefault()?.Name!;
        /// <summary>
        /// A new Settings starts with Hmd_2Controller, while Settings.Default and a new WebSettings
        /// start with Hmd_2Controller_1Tracker.
        /// </summary>
        public string DefaultTrackingType { get; set; } = TrackingType.Hmd_2Controller.ToString();
        public bool UseTwoHelmetSets { get; set; } = false;
        public SessionSettings SessionSettings { get; set; } = new SessionSettings();
        public GameStatisticsSettings GameStatisticsSettings { get; set; } = new GameStatisticsSettings();
        /// <summary>
        /// StringEnumConverter reads and writes LocationType as the name of the enum member instead
        /// of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        /// <summary>
        /// Default location type on vr app
        /// </summary>
        public LocationType LocationType { get; set; }
        public MaMaSettings MaMaSettings { get; set; } = new MaMaSettings();
        public string DefaultServerIp { get; set; } = "192.168.88.200";
        public string DefaultHubServerIp { get; set; } = "192.168.88.200";
        public bool EnableBuildSync { get; set; } = false;
        public bool EnableTorrentLoading { get; set; } = false;
        public int TimeRangeToCheckBookingInMinutes { get; set; } = 30;
        public string BuildsToDownloadPath { get; set; } = GetBuildsToDownloadPath;
        public string AndroidDebugToolPath { get; set; } = GetADBPath;
        public DownloadsSettings DownloadsSettings { get; set; } = new();
        /// <summary>
        ///Default head correction
        /// </summary>
        public HmdMatrix34 ZeroPose { get; set; }
        public int TimeBtwUpdateAgents { get; set; } = 5;
        public int CheckNewBuildsTimerMinutes { get; set; } = 1;
        public int CheckNewTorrentTimerMinutes { get; set; } = 3;
        public int CheckBuildOnTalmetiaComMinutes { get; set; } = 2;
        public int TimeBetweenLoadOnAgentsInSeconds { get; set; } = 5;
        public int TimeBetweenSteamVDALVRLaunch { get; set; } = 5;
        public int SteamGridTaskDelay { get; set; } = 1000;
        public int TimeBtwScheduleUpdate { get; set; } = 5;
        public int TimeBtwTechAccessUpdate { get; set; } = 1;
        public int TimeBtwAppListUpdate { get; set; } = 30;
        public int DaysToRemoveSavedSessions {  get; set; } = 1;
        public BuildsSettings buildsSettings { get; set; } = new();
        public int LocalMMSessionsCheckInterval {  get; set; } = 5;
        /// <summary>
        /// Default Settings
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public static Settings Default => new Settings
        {
            LoginDate = string.Empty,
            User = null,
            RalreLio = new RalreLioSettings(),
            AmsSettings = new AmsSettings(),
            GameStatisticsSettings = new GameStatisticsSettings(),
            DefaultLanguage = Language.Languages.FirstOrDefault()?.Name!,
            DefaultTrackingType = TrackingType.Hmd_2Controller_1Tracker.ToString(),
            UseTwoHelmetSets = false,
        };
        /// <summary>
        /// Update Settings by web model
        /// </summary>
        /// <param name="web"></param>
        public void UpdateByWeb(WebSettings web)
        {
            // web must be non-null, because this line already dereferences it. Reference-typed
            // members use ??, so a null from web keeps the current value. Value-typed members are
            // copied unconditionally, so whatever web carries replaces the current value,
            // including its defaults. These include the bools, the minute, second and delay
            // counters, LocationType and ZeroPose.
            this.Agents = web.Agents ?? this.Agents;
            LoginDate = web.LoginDate ?? LoginDate;
            TrackingIniDirectory = web.TrackingIniDirectory ?? TrackingIniDirectory;
            PlagroundsIcons = web.PlagroundsIcons ?? PlagroundsIcons;
            // Reading User deserializes UserString and assigning it reserializes, so the stored
            // text is rewritten even when web.User is null. For example, an empty UserString
            // becomes "null", which still reads back as null.
            User = web.User ?? User;
            this.RalreLio = web.RalreLio ?? this.RalreLio;
            this.AmsSettings = web.AmsSettings ?? this.AmsSettings;
            DefaultLanguage = web.DefaultLanguage ?? DefaultLanguage;
            DefaultTrackingType = web.DefaultTrackingType ?? DefaultTrackingType;
            UseTwoHelmetSets = web.UseTwoHelmetSets;
            this.SessionSettings = web.SessionSettings ?? this.SessionSettings;
            this.GameStatisticsSettings = web.GameStatisticsSettings ?? this.GameStatisticsSettings;
            this.MaMaSettings = web.MaMaSettings ?? this.MaMaSettings;
            this.LocationType = web.LocationType;
            DefaultServerIp = web.DefaultServerIp ?? DefaultServerIp;
            DefaultHubServerIp = web.DefaultHubServerIp ?? DefaultHubServerIp;
            EnableBuildSync = web.EnableBuildSync;
            EnableTorrentLoading = web.EnableTorrentLoading;
            TimeRangeToCheckBookingInMinutes = web.TimeRangeToCheckBookingInMinutes;
            BuildsToDownloadPath = web.BuildsToDownloadPath ?? BuildsToDownloadPath;
            // Assigned without ??, so a null DownloadsSettings from web is stored as null.
            // buildsSettings below is handled the same way.
            this.DownloadsSettings = web.DownloadsSettings;
            CheckNewBuildsTimerMinutes = web.CheckNewBuildsTimerMinutes;
            CheckNewTorrentTimerMinutes = web.CheckNewTorrentTimerMinutes;
            CheckBuildOnTalmetiaComMinutes = web.CheckBuildOnTalmetiaComMinutes;
            TimeBetweenLoadOnAgentsInSeconds = web.TimeBetweenLoadOnAgentsInSeconds;
            TimeBetweenSteamVDALVRLaunch = web.TimeBetweenSteamVDALVRLaunch;
            SteamGridTaskDelay = web.SteamGridTaskDelay;
            TimeBtwScheduleUpdate = web.TimeBtwScheduleUpdate;
            TimeBtwAppListUpdate = web.TimeBtwAppListUpdate;
            buildsSettings = web.buildsSettings;
            // ZeroPose is the last member copied. Members never assigned in this method keep their
            // values: ServicePort, ServiceWSPort, CurrentlocationGid, AndroidDebugToolPath, the
            // backup and agent-request values, TimeBtwUpdateAgents, TimeBtwTechAccessUpdate,
            // DaysToRemoveSavedSessions, LocalMMSessionsCheckInterval and TimeBetweenGpuCheck.
            ZeroPose = web.ZeroPose;
        }
        public int TimeBetweenGpuCheck { get; set; } = 60;

    }
	public class VideoSurfaceSettings
	{
		/// <summary>
		/// Id is the key of the stored record and is excluded from JSON.
		/// </summary>
		[Key]
		[JsonIgnore]
		public int Id { get; set; }
		public bool EnableVideoSurfaceStreaming { get; set; } = false;
		public List<VideoSurface.API.MplayerSettings> Surfaces { get; set; } = new();
		/// <summary>
		/// Returns 1 for an empty list, otherwise the Id of the last surface in list order plus
		/// one. With Ids 1 then 4 it returns 5, but with Ids 4 then 2 it returns 3, because it
		/// reads the last entry rather than the largest Id.
		/// </summary>
		public int SetId()
		{
			if (Surfaces.Count == 0) return 1;
			else
				return Surfaces.LastOrDefault().Id + 1;
		}
	}
	/// <summary>
	/// Settings edited from web
	/// </summary>
	public class WebSettings
    {
		/// <summary>
		/// Default location type on vr app
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public LocationType LocationType { get; set; }
		/// <summary>
		///Default head correction
		/// </summary>
		public HmdMatrix34 ZeroPose { get; set; }
		/// <summary>
		/// These are the same computations as the static paths on Settings. The instance defaults
		/// below read them once, when a WebSettings is created.
		/// </summary>
		[JsonIgnore]
		public static string GetTrackingInisPath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "TrackingInis");
		[JsonIgnore]
		public static string GetBuildsToDownloadPath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "DownloadBuilds");
		[JsonIgnore]
		public static string GetPlaygroundsImagePath => Path.Combine(ConfigService.GetPathToTalmetiaFolder, "Playgrounds");
        /// <summary>
        /// Settings for Agents.
        /// </summary>
        [JsonProperty("agents")]
        public AgentsSettings Agents { get; set; } = new AgentsSettings();

        public uint ServicePort { get; set; } = 8737;
        public string LoginDate { get; set; } = string.Empty;
        public string TrackingIniDirectory { get; set; } = GetTrackingInisPath;
        public string PlagroundsIcons { get; set; } = GetPlaygroundsImagePath;
        /// <summary>
        /// Unlike on Settings, User here is a plain property with no backing text. When a payload
        /// leaves it out or sends null, it stays null and UpdateByWeb keeps the stored user.
        /// </summary>
        public User? User { get; set; } = null;
        [JsonProperty("ralreLio", DefaultValueHandling = DefaultValueHandling.Include)]
        public RalreLioSettings RalreLio { get; set; } = new RalreLioSettings();
        public AmsSettings AmsSettings { get; set; } = new AmsSettings();
        public string DefaultLanguage { get; set; } = Language.Languages.FirstOrDefault()?.Name!;
        public string DefaultTrackingType { get; set; } = TrackingType.Hmd_2Controller_1Tracker.ToString();
        public bool UseTwoHelmetSets { get; set; } = false;
        public SessionSettings SessionSettings { get; set; } = new SessionSettings();
        public GameStatisticsSettings GameStatisticsSettings { get; set; } = new GameStatisticsSettings();
        public MaMaSettings MaMaSettings { get; set; } = new MaMaSettings();
        public string DefaultServerIp { get; set; } = "192.168.88.200";
        public string DefaultHubServerIp { get; set; } = "192.168.88.200";
        public bool EnableBuildSync { get; set; } = false;
        public bool EnableTorrentLoading { get; set; } = false;
        public int TimeRangeToCheckBookingInMinutes { get; set; } = 30;
        /// <summary>
        /// Starts as a new instance, so it is non-null unless the payload sends null explicitly,
        /// which UpdateByWeb would then copy through.
        /// </summary>
        public DownloadsSettings DownloadsSettings { get; set; } = new();
        public string BuildsToDownloadPath { get; set; } = GetBuildsToDownloadPath;
        public int CheckNewBuildsTimerMinutes { get; set; } = 1;
        public int CheckNewTorrentTimerMinutes { get; set; } = 3;
        public int CheckBuildOnTalmetiaComMinutes { get; set; } = 2;
        public int TimeBetweenLoadOnAgentsInSeconds { get; set; } = 5;
        public int TimeBetweenSteamVDALVRLaunch { get; set; } = 5;
        public int SteamGridTaskDelay { get; set; } = 1000;
        public int TimeBtwScheduleUpdate { get; set; } = 5;
        public int TimeBtwAppListUpdate { get; set; } = 30;
        public BuildsSettings buildsSettings { get; set; } = new();
		/// <summary>
		/// VideoSurfaceSettings, QRSSList, HMDBindList and QRSStoPlaygroundBindList travel with
		/// WebSettings, but Settings.UpdateByWeb does not read them, nor does it read ServicePort.
		/// </summary>
		public VideoSurfaceSettings VideoSurfaceSettings { get; set; } = new();
		public List<QRSSClient> QRSSList { get; set; } = new();
		public List<HMDtoAgentBind> HMDBindList { get; set; } = new();
		public List<QRSStoPlaygroundBind> QRSStoPlaygroundBindList { get; set; } = new();
    }
}
