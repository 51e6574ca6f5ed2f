/*
 * Configures and starts the service's web host. The static members give the modules their
 * database: a SQLite file in a config folder under the local application data folder, and a new
 * DataContext on each access. ConfigureServices registers the modules as singletons and sets up
 * the controllers' JSON. Configure prepares the database, builds the request pipeline and serves
 * the static folders. Its last step, StartServices, resolves the modules, adds the session
 * middlewares, joins their events to the registry, the caches and the WebSocket, and leaves the
 * registry and location start-up running in the background.
 */
using System;
using System.IO;
using ControlService.DataBaseContext;
using ControlService.Models.Builds;
using ControlService.Modules;
using ControlService.Modules.ADB;
using ControlService.Modules.AgentsScanner;
using ControlService.Modules.AMS;
using ControlService.Modules.Auth;
using ControlService.Modules.BackUpService;
using ControlService.Modules.CustomMiddleWares.Helpers;
using ControlService.Modules.Cache;
using ControlService.Modules.Download;
using ControlService.Modules.HealthCheck;
using ControlService.Modules.Helpers;
using ControlService.Modules.HMDDispatch;
using ControlService.Modules.Location;
using ControlService.Modules.MplayerService;
using ControlService.Modules.Multiverse;
using ControlService.Modules.MaMa;
using ControlService.Modules.Playgrounds;
using ControlService.Modules.QRScanner;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using ControlService.Modules.Sftp;
using ControlService.Modules.State;
using ControlService.Modules.WebSocket;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using MMSessionService;
using Newtonsoft.Json.Serialization;
using Serilog;

namespace ControlService
{
    /// <summary>
    /// Its static members are read across the service: the connection string and the per-access
    /// context by modules such as StateService and MMSessionsService, and CurrentLocationGid by
    /// loggers and location filters.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Created if missing; the Config and Logs folders both sit under it, inside Talmetia,
        /// Location Control System and ControlService. It must stay above ConnectionString, because
        /// static initializers run in text order and ConnectionString calls BuildConfigRoot, which
        /// reads this field.
        /// </summary>
        private static readonly string RootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        private const string Trademark = "Talmetia";
        private const string ProductName = "Location Control System";
        private const string ComponentName = "ControlService";

        /// <summary>
        /// The service's SQLite database, in its config folder.
        /// </summary>
        public static string ConnectionString { get; } = "Data Source=" + Path.Combine(BuildConfigRoot(), "ControlService.db");

        /// <summary>
        /// A new context on every access: the callers dispose it.
        /// </summary>
        public static DataContext dataContext => new DataContext();

        /// <summary>
        /// The Gid of the current location; -1 while there is none.
        /// </summary>
        public static int CurrentLocationGid { get; set; } = -1;

        public IConfiguration Configuration { get; }

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        #region Path

        /// <summary>
        /// CreateDirectory does nothing when the folder exists, so repeated calls just return the
        /// same path.
        /// </summary>
        private static string BuildConfigRoot()
        {
            var dir = Path.Combine(RootFolder, Trademark, ProductName, ComponentName, "Config");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Uses the same layout as the config folder, ending in Logs, and creates it on each call
        /// if missing.
        /// </summary>
        public static string BuildLogRoot()
        {
            var dir = Path.Combine(RootFolder, Trademark, ProductName, ComponentName, "Logs");
            Directory.CreateDirectory(dir);
            return dir;
        }

        #endregion

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCors();
            // The custom formatter goes in at index 0, so it is tried before the default
            // formatters for each response.
            services.AddControllers(options => options.OutputFormatters.Insert(0, new HttpResponseMessageOutputFormatter()))
                .AddApplicationPart(typeof(Startup).Assembly).AddNewtonsoftJson(options =>
            {
                // Objects are written without $id/$ref reference metadata and with camelCase
                // property names.
                options.SerializerSettings.PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.None;
                options.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            });

            // Registered so that modules can take IConfiguration through their constructors.
            services.AddSingleton(Configuration);
            services.AddSingleton<ConfigService>();
            services.AddSingleton<StateService>();
            services.AddSingleton<WebSocketService>();
            services.AddSingleton<AuthService>();
            services.AddSingleton<GameCacheService>();
            services.AddSingleton<RegistryService>();
            services.AddSingleton<AppConfigService>();
            services.AddSingleton<SessionHistoryService>();
            services.AddSingleton<BackupSessionService>();
            services.AddSingleton<TalmetiaSite>();
            services.AddSingleton<AccountingSessionMiddleware>();
            services.AddSingleton<SessionService>();
            // The default "Server" agent of a new location is this PC's own agent.
            services.AddSingleton(sp => new LocationService(sp.GetRequiredService<ConfigService>(), sp.GetRequiredService<RegistryService>(),
                sp.GetRequiredService<SessionService>(), sp.GetRequiredService<AuthService>(), "127.0.0.1"));
            services.AddSingleton<PlaygroundsService>();
            services.AddSingleton<ScheduleCacheService>();
            services.AddSingleton<TechnicalSessionCacheService>();
            // Modules that ask for IDownloader get the SFTP downloader.
            services.AddSingleton<IDownloader, SftpDownloader>();
            services.AddSingleton<DownloadService>();
            services.AddSingleton<BuildSyncSessionMiddleware>();
            services.AddSingleton<DispatchService>();
            services.AddSingleton<ADBService>();
            services.AddSingleton<HealthCheckService>();
            services.AddSingleton<QRScannerService>();
            services.AddSingleton<AccessService>();
            services.AddSingleton<VideoSurfaceService>();
            services.AddSingleton<MultiverseService>();
            services.AddSingleton<SteamVrHelper>();
            services.AddSingleton<BackUpService>();
            services.AddSingleton<AgentsScannerService>();
            // The GPU load watcher of the current location, every TimeBetweenGpuCheck seconds.
            services.AddSingleton(sp =>
            {
                // The factory runs on first resolve, which StartServices forces after
                // PrepareDatabase has set CurrentLocationGid and made sure a settings row exists
                // for First(). Name is null when no location has that Gid.
                using var db = dataContext;
                return new GpuLoadWatcherService(CurrentLocationGid, db.Locations.FirstOrDefault(l => l.Gid == CurrentLocationGid)?.Name,
                    db.SettingsItems.First().TimeBetweenGpuCheck);
            });
            services.AddSingleton<Service>();
            services.AddSingleton<AMSSesionMiddleware>();
            services.AddSingleton<MMSessionsService>();
            services.AddSingleton<MaMaService>();
        }

        /// <summary>
        /// Order matters here. The database is prepared before the settings row is read. The static
        /// folders come before routing, so a matching file is answered before any controller. The
        /// background services start last, once the pipeline is built.
        /// </summary>
        public void Configure(WebApplication app, IWebHostEnvironment env)
        {
            PrepareDatabase();

            // Added first, so its summary covers the requests handled by every middleware after
            // it.
            app.UseSerilogRequestLogging();
            // Any origin, header and method may call the API.
            app.UseCors(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod());
            using (var db = dataContext)
            {
                var settings = db.SettingsItems.First();
                // Serves the UI at the site root from the newui folder beside the executable;
                // builds and tracking ini files come from the folders set in the settings row.
                ServeFolder(app, Path.Combine(AppContext.BaseDirectory, "newui"), "");
                ServeFolder(app, settings.BuildsToDownloadPath, "/builds");
                ServeFolder(app, settings.TrackingIniDirectory, "/downloadtrackingini");
            }
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());

            StartServices(app.Services);
        }

        /// <summary>
        /// Starts the services that run on their own, in the order they need each other, and joins their events:
        /// the location's to the registry and the caches, every message for the web UI to the WebSocket.
        /// </summary>
        private static void StartServices(IServiceProvider services)
        {
            // The database's backup, when DaysToCreateBackup days have passed since the last; those older than DaysBeforeDeleteBackup go.
            var backUpService = services.GetRequiredService<BackUpService>();
            if (backUpService.IsBackupNecessary())
            {
                backUpService.CreateDBBackup();
            }
            // Runs on every start, whether or not a backup was just made.
            backUpService.DeleteOldFiles();

            // Resolving each module here creates it if nothing has yet; the instances are the
            // container's singletons.
            var webSocket = services.GetRequiredService<WebSocketService>();
            var authService = services.GetRequiredService<AuthService>();
            var registryService = services.GetRequiredService<RegistryService>();
            var sessionService = services.GetRequiredService<SessionService>();
            var locationService = services.GetRequiredService<LocationService>();
            var scheduleCache = services.GetRequiredService<ScheduleCacheService>();
            var technicalSessionCache = services.GetRequiredService<TechnicalSessionCacheService>();
            var adbService = services.GetRequiredService<ADBService>();
            var qrScannerService = services.GetRequiredService<QRScannerService>();
            var videoSurfaceService = services.GetRequiredService<VideoSurfaceService>();
            // Resolved only so that the singleton gets created; the instance is not kept here.
            services.GetRequiredService<BackupSessionService>();
            var downloadService = services.GetRequiredService<DownloadService>();
            var amsService = services.GetRequiredService<Service>();
            var mamaService = services.GetRequiredService<MaMaService>();

            // The accounting and build-sync middlewares are added before the location is
            // initialized and the sessions are restored; the AMS middleware is added only after
            // restoring.
            sessionService.AddMiddleware(services.GetRequiredService<AccountingSessionMiddleware>());
            sessionService.AddMiddleware(services.GetRequiredService<BuildSyncSessionMiddleware>());
            locationService.Initialize();
            // Resolved here to run its factory, now that PrepareDatabase has set the location.
            services.GetRequiredService<GpuLoadWatcherService>();
            sessionService.RestoreSessions();
            sessionService.AddMiddleware(services.GetRequiredService<AMSSesionMiddleware>());
            amsService.Init();
            // The static MM API is set up before the MaMa instance's Init and its server stats.
            MaMaService.InitMMApi();
            mamaService.Init();
            mamaService.InitServerStat();

            // Subscriptions start only here, so any event raised by the calls above reached none
            // of these handlers. LocationChanged handlers run in the order added: the registry,
            // the caches and downloads first, and the WebSocket last.
            locationService.LocationChanged += registryService.OnLocationChanged;
            locationService.LocationChanged += scheduleCache.OnLocationChanged;
            locationService.LocationChanged += technicalSessionCache.OnLocationChanged;
            locationService.LocationChanged += downloadService.OnLocationChanged;

            // Each of these forwards the sender and the event arguments unchanged to the
            // WebSocket.
            authService.UserChanged += webSocket.SendObject;
            locationService.AgentsChanged += webSocket.SendObject;
            locationService.PlaygroundsAgentsChanged += webSocket.SendObject;
            locationService.LocationChanged += webSocket.SendObject;
            locationService.LocationsChanged += webSocket.SendObject;
            locationService.HealthCheckReportsChanged += webSocket.SendObject;
            locationService.AgentsScannerInfoChanged += webSocket.SendObject;
            locationService.AnchorPresetsChanged += webSocket.SendObject;
            locationService.DefaultTrackersPresetsChanged += webSocket.SendObject;
            registryService.AppsInitDone += webSocket.SendObject;
            scheduleCache.ScheduleUpdated += webSocket.SendObject;
            sessionService.SessionChanged += webSocket.SendObject;
            // Ignores the event arguments and sends a fresh grouping from StateService.GetBuilds
            // each time, on BuildsInit and on BuildsInitDone alike.
            EventHandler sendBuilds = (sender, _) => webSocket.SendObject(sender,
                new WebSocketMessage<Dictionary<int, IEnumerable<ArtifactManifest>>> { Type = MessageType.Builds, Body = StateService.GetBuilds() });
            registryService.BuildsInit += sendBuilds;
            registryService.BuildsInitDone += sendBuilds;
            downloadService.DownloadsChange += webSocket.SendObject;
            downloadService.DownloadDone += webSocket.SendObject;
            downloadService.DownloadError += webSocket.SendObject;
            downloadService.AvailableDownloadsChange += webSocket.SendObject;
            downloadService.AgentsDownloadsChange += webSocket.SendObject;
            downloadService.NativeInstallationsChange += webSocket.SendObject;
            adbService.DeviceConnected += webSocket.SendObject;
            adbService.DeviceDisconnected += webSocket.SendObject;
            adbService.DeviceUpdated += webSocket.SendObject;
            adbService.ADBOperationCompleted += webSocket.SendObject;
            qrScannerService.QRssChanged += webSocket.SendObject;
            videoSurfaceService.VideoSurfaceChanged += webSocket.SendObject;
            amsService.AMSTasksChanged += webSocket.SendObject;
            amsService.RMsChanged += webSocket.SendObject;

            // A booked machine's agent: a known one is saved with its machine's address, a new one joins the location;
            // when the AMS server frees the machine, the agent is unbound from it.
            amsService.OnCatchAgent += (_, agent) =>
            {
                if (!locationService.UpdateAgent(agent))
                    locationService.InsertAgent(agent);
            };
            amsService.OnDisposeAgent += (_, agent) => amsService.UnbindRMFromAgent(agent.Id);

            // The headsets: the adb server (started from the settings' AndroidDebugToolPath unless one answers) and its device monitor.
            adbService.StartADBServer();

            // Both ask the cloud and the agents: the start does not wait for them.
            Task.Run(async () =>
            {
                try
                {
                    await registryService.Init();
                    await locationService.Init();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error initializing the registry and the locations");
                }
            });
        }

        /// <summary>
        /// Brings the database to the last migration, makes sure it has its settings row and its video-surface settings row
        /// (Id 1), and takes the current location from the settings.
        /// </summary>
        private static void PrepareDatabase()
        {
            using var db = dataContext;
            // Applies any pending migrations, creating the database file on first run.
            db.Database.Migrate();
            // The default settings row goes in only on an empty table. Configure and the GPU
            // watcher later read it with First(), which throws on an empty table.
            if (!db.SettingsItems.Any())
            {
                db.SettingsItems.Add(Models.Settings.Settings.Default);
                db.SaveChanges();
            }
            // Checked by Id 1 rather than by any row, and saved on its own.
            if (!db.VideoSurfaceSettingsList.Any(s => s.Id == 1))
            {
                db.VideoSurfaceSettingsList.Add(new Models.Settings.VideoSurfaceSettings { Id = 1 });
                db.SaveChanges();
            }
            // Every later read of CurrentLocationGid sees this value until something sets it
            // again.
            CurrentLocationGid = db.SettingsItems.First().CurrentlocationGid;
        }

        /// <summary>
        /// Creates the folder first, as PhysicalFileProvider needs an existing root. Directory
        /// listings and default files are on, and files whose extension has no known content type
        /// are still served. Each call adds its own file-server middleware at the point of the
        /// call.
        /// </summary>
        private static void ServeFolder(IApplicationBuilder app, string folder, string requestPath)
        {
            Directory.CreateDirectory(folder);
            app.UseFileServer(new FileServerOptions
            {
                FileProvider = new PhysicalFileProvider(folder),
                RequestPath = requestPath,
                EnableDirectoryBrowsing = true,
                EnableDefaultFiles = true,
                StaticFileOptions = { ServeUnknownFileTypes = true }
            });
        }
    }
}
