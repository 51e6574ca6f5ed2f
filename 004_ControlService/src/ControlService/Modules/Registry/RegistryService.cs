/*
 * Keeps the location's application records and a shared in-memory list of build manifests in step
 * with the game cache and the online agents. Init runs the stages in order and raises an event
 * after each: it syncs applications from the cache into the database, pulls and migrates manifests
 * from server agents into ManifestList, derives Talmetia builds from the versions installed on
 * agents, then RalreLio and Steam builds, creates game folders on agents and fills in playground
 * tracking defaults. ManifestList is static, so every instance shares it; AddManifest and
 * DeleteBuild lock on the list itself. Later rebuilds go through RequestInitBuilds, which
 * debounces them with a 3-second timer that acts only after InitBuilds has cleared its busy flag.
 */
using System.Diagnostics.CodeAnalysis;
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Models.Builds;
using ControlService.Modules.Cache;
using ControlService.Modules.WebSocket;
using HTTPProtocol.Helpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System.Timers;
using System;
using ControlService.Modules.Builds;
using ControlService.Modules.Location;
using Talmetia.Model;

namespace ControlService.Modules.Registry
{
    public class RegistryService
    {
        /// <summary>
        /// Values stored in Application.Type; GetGameType falls back to TalmetiaGameType when no
        /// manifest exists for an app, otherwise it uses the manifest's LaunchType.
        /// </summary>
        public const string TalmetiaGameType = "TalmetiaGame";
        public const string RalreLioGameType = "VoxelGame";
        public const string UbisoftGameType = "UbisoftGame";
        public const string SteamGameType = "SteamGame";
        public const string HubClientOnlyGameType = " HubClientOnly";
        /// <summary>
        /// Application Gid that InitTalmetiaApps syncs from the cache even though its AppType is
        /// not Game.
        /// </summary>
        public const long HubId = 17;

        public const long PanikId = 20;

        private const string Trademark = "Talmetia";
        private const string ProductName = "Location Control System";
        private const string ComponentName = "ControlService";
        private static readonly ILogger log = Log.ForContext(typeof(RegistryService))
            .ForContext("Location", Startup.CurrentLocationGid);

        /// <summary>
        /// BuildsInit fires once per app handled in InitBuilds and once at the end of each RalreLio
        /// and Steam pass, so subscribers can see it many times per rebuild.
        /// </summary>
        public event EventHandler BuildsInit;
        public event EventHandler RegistryInitDone;
        public event EventHandler BuildsInitDone;
        /// <summary>
        /// Raised with a WebSocketMessage carrying the non-deleted applications as its event args.
        /// </summary>
        public event EventHandler AppsInitDone;

        /// <summary>
        /// Static and shared by all instances; AddManifest sets each entry's Id to its
        /// Description.Gid, and most lookups match on Description.Aid plus BuildVersion.
        /// </summary>
        public static List<ArtifactManifest> ManifestList = new();

        private readonly GameCacheService _gameCacheService;

        /// <summary>
        /// Starts true so the timer handler does nothing until the first InitBuilds run has
        /// finished and cleared it.
        /// </summary>
        private bool _initBuildsLocked = true;

        /// <summary>
        /// Fires every 3000 ms while enabled; the Elapsed handler stops it only when it actually
        /// starts a rebuild, so it keeps ticking while InitBuilds is busy.
        /// </summary>
        private System.Timers.Timer _initBuildsTimer = new System.Timers.Timer(3000);

        /// <summary>
        /// Held for the whole agent-versions pass in InitBuilds, so two rebuilds cannot walk the
        /// installed versions at the same time.
        /// </summary>
        private Object _buildsLock = new();
        private object _manifestListLock = new();

        private readonly ManifestMigrationService _manifestMigrationService = new ManifestMigrationService();

        public RegistryService(GameCacheService gameCacheService)
        {
            log.Information("RegistryService initialization");

            _gameCacheService = gameCacheService;
        }

        /// <summary>
        /// Starts an application resync, schedules a build rebuild through the debounce timer (so
        /// it runs at least 3 seconds later), and re-applies playground tracking defaults.
        /// </summary>
        public void OnLocationChanged(object sender, EventArgs args)
        {
            InitTalmetiaApps();
            RequestInitBuilds();
            InitPlaygroundDefaultTrackingType();
        }

        /// <summary>
        /// The order matters: InitBuilds refills ManifestList before the RalreLio and Steam passes
        /// read it, and application types are set by InitTalmetiaApps from whatever ManifestList
        /// holds before that refill.
        /// </summary>
        public async Task Init()
        {
            DataContext db = Startup.dataContext;
            log.Information("Start Registry init");
            await InitTalmetiaApps();
            log.Information("[Registry] InitTalmetiaApps DONE");
            InitBuilds();
            log.Information("[Registry] InitBuilds DONE");
            var initvoxel=db.Applications.Where(a => a.Type == RalreLioGameType).ToList();
            InitRalreLioBuilds(initvoxel);
            log.Information("[Registry] InitRalreLioBuilds DONE");
            InitSteamBuilds(db.Applications.Where(a => a.Type == SteamGameType).ToList());
            log.Information("[Registry] InitSteamBuilds DONE");
            BuildsInitDone?.Invoke(this, EventArgs.Empty);
            // Not awaited, so folder creation on agents may still be running when the later steps
            // and RegistryInitDone run.
            CreateFoldersOnAgents(db);
            log.Information("[Registry] CreateFoldersOnAgents DONE");
            InitPlaygroundDefaultTrackingType();
            log.Information("[Registry] InitPlaygroundDefaultTrackingType DONE");
            log.Information("RegistryService init DONE");
            RegistryInitDone?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves once at the end after three steps: playgrounds with no default tracking type get
        /// the camel-cased Hmd_2Controller_1Tracker name, existing local settings have a leading
        /// capital lowered, and every playground without local settings gets a new
        /// LocalPlaygroundSettings row.
        /// </summary>
        private void InitPlaygroundDefaultTrackingType()
        {
            using var db = Startup.dataContext;

            var defPlaygrounds = db.Playgrounds
                .Where(p => p.DefaultTrackingType == null)
                .ToList();

            foreach (var p in defPlaygrounds)
            {
                // Enum ToString yields the member name, so "Hmd_2Controller_1Tracker" is stored as
                // "hmd_2Controller_1Tracker".
                p.DefaultTrackingType = char.ToLower(TrackingType.Hmd_2Controller_1Tracker.ToString()[0]) +
                                        TrackingType.Hmd_2Controller_1Tracker.ToString()[1..];
            }



            var localPlaygrounds = db.LocalPlaygroundSettings.ToList();
            foreach (var lp in localPlaygrounds)
            {
                // Null or empty values are left as they are; for example
                // "Hmd_2Controller_1Tracker" becomes "hmd_2Controller_1Tracker", and an already
                // lower-case value is untouched.
                if (!string.IsNullOrEmpty(lp.DefaultTrackingType) && char.IsUpper(lp.DefaultTrackingType[0]))
                {
                    lp.DefaultTrackingType = char.ToLower(lp.DefaultTrackingType[0]) + lp.DefaultTrackingType.Substring(1);
                }
            }

            // Reads the Gids from the database, so only settings saved before this call count; the
            // rows added below are not visible yet.
            var localPlaygroundsGids = db.LocalPlaygroundSettings
                .Select(lp => lp.Gid)
                .ToHashSet();

            var missingPlaygrounds = db.Playgrounds
                .Where(p => !localPlaygroundsGids.Contains(p.Gid))
                .ToList();

            // The context tracks the playgrounds changed above, so these instances already carry
            // any default filled in by the first loop.
            foreach (var p in missingPlaygrounds)
            {
                var localSettings = new LocalPlaygroundSettings(p);
                db.LocalPlaygroundSettings.Add(localSettings);
            }

            db.SaveChanges();
        }

        /// <summary>
        /// Blocks on the cache call, then creates missing apps, fills in missing logo or image, and
        /// refreshes each app's Type from the manifests. Afterwards it soft-deletes apps the cache
        /// no longer lists and restores those it lists again. A null or empty cache result skips
        /// all syncing, but AppsInitDone is still raised.
        /// </summary>
        private async Task InitTalmetiaApps()
        {
            using DataContext db = Startup.dataContext;
            try
            {
                List<AppInfo> allApps = _gameCacheService.GetAllAppsFromCache().Result;

                if (allApps is { Count: > 0 })
                {
                    // Only games and the hub app are created or updated here, but the deletion
                    // pass below checks against every app in the cache.
                    foreach (AppInfo appInfo in allApps.Where(a => a.Type == AppType.Game || a.Id == HubId))
                    {
                        try
                        {
                            // Database apps are matched to cache entries by Gid against the cache
                            // Id.
                            Models.Application dbApp = db.Applications.FirstOrDefault(a => a.Gid == appInfo.Id);
                            if (dbApp == null)
                            {
                                dbApp = GetAppFromInfo(appInfo);
                                // CreateApp saves through its own context; later changes to dbApp
                                // in this loop go through UpdateApp, which reloads the row by Id.
                                CreateApp(dbApp);
                            }

                            if (dbApp.Logo == null || dbApp.Image == null)
                            {
                                Models.Application infoApp = GetAppFromInfo(appInfo);
                                dbApp.Logo = infoApp.Logo;
                                dbApp.Image = infoApp.Image;
                                UpdateApp(dbApp);
                            }

                            string type = GetGameType(dbApp);

                            if (dbApp.Type != type)
                            {
                                dbApp.Type = type;
                                UpdateApp(dbApp);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure for one app is logged and the loop moves on to the next
                            // app.
                            log.Error(e.Message, $"Error initializing application {appInfo?.Id}");
                        }
                    }

                    // Covers every stored application, including Steam and RalreLio ones; any app
                    // whose Gid is missing from the full cache list gets flagged deleted.
                    List<Models.Application> dbApps = db.Applications.ToList();
                    foreach (Models.Application dbApp in dbApps)
                    {
                        if (!allApps.Any(siteApp => siteApp.Id == dbApp.Gid))
                        {
                            DeleteApp(dbApp.Id);
                        }

                        // The two checks exclude each other: an app is either absent from the
                        // cache and gets deleted, or present and already deleted and gets
                        // restored.
                        if (dbApp.IsDeleted && allApps.Any(site_app => site_app.Id == dbApp.Gid))
                        {
                            RestoreApp(dbApp.Id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message, "Error initializing applications");
            }
            // Raised even when the sync threw or the cache was empty, with the current non-deleted
            // applications.
            AppsInitDone?.Invoke(this, new WebSocketMessage<List<Models.Application>>()
            {
                Body = db.Applications.Where(a => !a.IsDeleted).ToList(),
                Type = MessageType.AllApplications
            });
        }

        /// <summary>
        /// Type always starts as TalmetiaGameType and is corrected afterwards by GetGameType. Image
        /// falls back to Logo, and GameFormat keeps only its first element as a string; an empty
        /// GameFormat throws, which the caller's per-app catch logs.
        /// </summary>
        private Models.Application GetAppFromInfo(AppInfo appInfo)
        {
            return new Models.Application()
            {
                Gid = (int)appInfo.Id,
                Path = appInfo.Name,
                Title = appInfo.Title,
                Type = TalmetiaGameType,
                Image = appInfo.Image ?? appInfo.Logo,
                Logo = appInfo.Logo,
                GameFormat = appInfo.GameFormat[0].ToString(),
                Duration = appInfo.Duration,
                MaxPlayers = appInfo.MaxPlayers,
                IsDeleted = false
            };
        }
        /// <summary>
        /// Asks each online server-role agent in turn for the manifest of the given app path and
        /// version. The first non-null reply is deserialized and returned; null means no agent had
        /// it.
        /// </summary>
        private ArtifactManifest GetManifestSettings(string path, string version)
        {
            foreach (var agent in LocationService.Agents.Values.Where(a => a.Client.Online && a.Model.Roles.Contains(AgentRole.Server)))
            {
                var content = agent.Client.GetGameManifest(path, version).Result;
                if (content is null)
                {
                    continue;
                }
                ArtifactManifest manifest = JsonConvert.DeserializeObject<ArtifactManifest>(content);

                return manifest;
            }
            return null;
        }
        /// <summary>
        /// Empties the shared list, then visits online server agents one at a time. Each agent's
        /// manifests are migrated in parallel and awaited before the next agent is asked.
        /// AddManifest drops repeats by Gid, so a build the first agent supplies is not replaced by
        /// later agents.
        /// </summary>
        private async Task GetManifestList()
        {
            lock (ManifestList)
                ManifestList.Clear();
            if (LocationService.Agents != null)
            {
                foreach (var agent in LocationService.Agents?.Values.Where(a => a.Client.Online && a.Model.Roles.Contains(AgentRole.Server)))
                {
                    log.Information($"Get manifests on agent {agent.Model.Name}");
                    var manifests = agent.Client.GetGameManifestList().Result;
                    if (manifests == null)
                        continue;

                    log.Information($"Manifests from agent {agent.Model.Name} recieved");
                    var migratingTasks = new List<Task>();
                    foreach (var manifest in manifests)
                    {
                        // Runs on the thread pool; the concurrent adds are serialized by the lock
                        // inside AddManifest.
                        migratingTasks.Add(Task.Run(() =>
                        {
                            MigrateManifest(agent, manifest);
                        }));
                    }

                    await Task.WhenAll(migratingTasks);
                }
            }
        }

        /// <summary>
        /// Deserializes one raw manifest and skips it if it has no Description. It upgrades the old
        /// model from the raw JSON, runs the agent-based migration when required, and adds the
        /// result. A null migration result is logged with the raw text and dropped.
        /// </summary>
        private void MigrateManifest(AgentWrapper agentWrapper, string? manifest)
        {
            try
            {
                ArtifactManifest? deserializedData =
                    JsonConvert.DeserializeObject<ArtifactManifest>(manifest);
                if (deserializedData.Description == null)
                {
                    return;
                }
                log.Information($"{deserializedData.Description.BuildVersion} to add");
                if (deserializedData.Description != null)
                {
                    deserializedData = _manifestMigrationService.UpdateOldManifestModel(deserializedData, manifest);
                    if (_manifestMigrationService.IsMigrationRequired(deserializedData))
                    {
                        log.Information($"{deserializedData.Description.BuildVersion} migration is required");
                        deserializedData = _manifestMigrationService.MigrateManifest(deserializedData, agentWrapper);
                    }

                    if (deserializedData == null)
                    {
                        log.Error("ERROR " + agentWrapper.Model.Name + " on manifest migration " + manifest);
                        return;
                    }

                    log.Information($"{deserializedData.Description.BuildVersion} to add");
                    AddManifest(deserializedData);
                    log.Information($"{deserializedData.Description.BuildVersion} added");
                }
            }
            catch (Exception e)
            {
                // Migration errors log only their message; any other failure logs at most the
                // first 250 characters of the raw JSON, so a 1000-character manifest shows
                // characters 0 to 249.
                if (e is ManifestMigrationException)
                {
                    log.Error(e, e.Message ?? "");
                    return;
                }

                log.Error(e, "Cannot Deserialize manifest " + manifest?.Substring(0, Math.Min(250, manifest.Length)));
            }
        }

        /// <summary>
        /// Calls made while the timer is running are absorbed, so a burst of requests within the
        /// window collapses into one rebuild. Removing before adding keeps exactly one Elapsed
        /// subscription however often this runs.
        /// </summary>
        public void RequestInitBuilds()
        {
            lock (_initBuildsTimer)
                if (!_initBuildsTimer.Enabled)
                {
                    _initBuildsTimer.Start();
                    _initBuildsTimer.Elapsed -= _initBuildsTimer_Elapsed;
                    _initBuildsTimer.Elapsed += _initBuildsTimer_Elapsed;
                }
        }

        /// <summary>
        /// Runs on a timer thread. While InitBuilds is busy the flag stays set and this tick is
        /// skipped; the timer stays enabled and retries 3 seconds later. Stopping it before
        /// rebuilding lets new requests during the rebuild schedule another run.
        /// </summary>
        private void _initBuildsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            using var _dataBaseContext = Startup.dataContext;

            if (!_initBuildsLocked)
            {
                _initBuildsTimer.Stop();
                InitBuilds();
                InitSteamBuilds(_dataBaseContext.Applications.Where(a => a.Type == SteamGameType).ToList());
                InitRalreLioBuilds(_dataBaseContext.Applications.Where(a => a.Type == RalreLioGameType).ToList());
            }
        }

        /// <summary>
        /// Sets the busy flag, refills ManifestList from the agents, then for each app path
        /// reported in agents' installed versions marks the matching Talmetia builds as installed
        /// on all agents or not. The catch swallows errors, so the flag is always cleared at the
        /// end.
        /// </summary>
        private void InitBuilds()
        {
            _initBuildsLocked = true;

            try
            {
                GetManifestList().Wait();
                using DataContext _dataBaseContext = Startup.dataContext;

                lock (_buildsLock)
                {
                    // Agents that report no installed versions are left out entirely, and each
                    // entry pairs an app path with that agent's version list.
                    var allVersionsAgents = LocationService.Agents.Values.Where(aw => aw.Client.CurrentAgentInfo?.InstalledVersions != null).SelectMany(r => r.Client.CurrentAgentInfo?.InstalledVersions);

                    // Groups by app path. Item2 is the distinct union of versions, and Item1 comes
                    // from IntersectAll over the per-agent lists. For example, if agent A lists
                    // path x with 1.0 and 1.1 and agent B lists x with 1.1, Item2 is 1.0 and 1.1.
                    // Only agents that list the path take part in its group.
                    var installedVersions = allVersionsAgents.ToLookup(r => r.Key, r => r.Value).ToDictionary(r => r.Key,
                        r => new Tuple<List<string>, List<string>>(r.ToList().IntersectAll().ToList(),
                            r.SelectMany(l => l).Distinct().ToList()));

                    foreach (var p in installedVersions.Where(p => p.Value.Item2.Count > 0))
                    {
                        try
                        {
                            Models.Application app =
                                _dataBaseContext.Applications.FirstOrDefault(a => a.Path == p.Key);

                            // Only apps matched by Path whose type is TalmetiaGameType get build
                            // updates.
                            if (app == null || app.Type != TalmetiaGameType)
                                continue;

                            foreach (var buildVersion in p.Value.Item2)
                            {
                                ArtifactManifest build = ManifestList.FirstOrDefault(
                                    b => b.Description.BuildVersion == buildVersion && b.Description.Aid == app.Gid);
                                // A version with no manifest for this app in ManifestList is
                                // skipped.
                                if (build == null)
                                {
                                    ArtifactManifest addedMan =
                                        ManifestList.Find(m => m.Description.Aid == app.Gid && m.Description.BuildVersion == buildVersion);
                                    if (addedMan == null)
                                        continue;

                                    CreateBuild(new ArtifactManifest
                                    {
                                        Description = addedMan.Description,
                                        Artifacts = addedMan.Artifacts,
                                        Rules = addedMan.Rules
                                    });
                                }
                                else
                                {
                                    // A version counts as installed on all agents only if it
                                    // appears in Item1, the IntersectAll result; a null Item1
                                    // gives false.
                                    build.Description.InstalledOnAllAgents = p.Value.Item1?.Any(b => b == buildVersion) == true;
                                    UpdateBuild(build);
                                }
                            }

                            BuildsInit?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception e)
                        {
                            log.Error(e.Message, $"Error initializing builds for {p.Key}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message, "Error initializing builds");
            }

            _initBuildsLocked = false;
        }

        /// <summary>
        /// Collects the Path of every Talmetia and RalreLio app, deleted ones included. It asks
        /// each online agent, one after another, to create game folders, and server agents to also
        /// create config folders.
        /// </summary>
        private async Task CreateFoldersOnAgents(DataContext _dataBaseContext)
        {
            var agents = LocationService.Agents.Values;
            List<string> folderList = new List<string>();
            IQueryable<Models.Application> apps = _dataBaseContext.Applications.Where(a => a.Type == TalmetiaGameType || a.Type == RalreLioGameType);
            foreach (Models.Application app in apps)
            {
                folderList.Add(app.Path);
            }
            foreach (var agent in agents.Where(a => a.Client.Online))
            {
                await agent.Client.CreateGamesFoldersOnAgent(folderList);
                if (agent.Model.Roles.Contains(AgentRole.Server))
                {
                    await agent.Client.CreateConfigsFoldersOnAgent(folderList);
                }
            }
        }

        /// <summary>
        /// Only RalreLio apps whose Path does not contain "ubisoft" (case-sensitive) are used. The
        /// copies share Description and Artifacts with the ManifestList entries rather than cloning
        /// them. Only copies from manufacturer "RalreLio" whose Title no ManifestList entry already
        /// has go to CreateBuild.
        /// </summary>
        private void InitRalreLioBuilds(List<Models.Application> applications)
        {
            string manufacturer = "RalreLio";

            List<ArtifactManifest> ralreLioBuilds = new();
            using var _dataBaseContext = Startup.dataContext;
            foreach (var app in applications.Where(a => a.Type == RalreLioGameType && !a.Path.Contains("ubisoft")))
            {
                ArtifactManifest build = ManifestList.Where(m => m.Description.Aid == app.Gid)?.FirstOrDefault();
                if (build == null)
                    continue;
                try
                {
                    ralreLioBuilds.Add(new ArtifactManifest
                    {
                        Description = build.Description,
                        Rules = build.Rules,
                        Artifacts = build.Artifacts

                    });

                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                }
            }

            ralreLioBuilds.Where(b => b.Description.Manufacturer == manufacturer &&
                                        !ManifestList.Any(bb => b.Description.Title == bb.Description.Title)).ToList()
                .ForEach(b =>
                {
                    CreateBuild(b);
                });
            BuildsInit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates manifest copies like the RalreLio pass, then removes every Steam-manufacturer
        /// manifest whose Title matches none of the copies. For example, a Steam manifest for an
        /// app no longer typed SteamGame yields no copy and is deleted from ManifestList.
        /// </summary>
        private void InitSteamBuilds(List<Models.Application> applications)
        {
            string manufacturer = "Steam";

            List<ArtifactManifest> steamBuilds = new();
            using var _dataBaseContext = Startup.dataContext;
            foreach (var app in applications.Where(a => a.Type == SteamGameType))
            {
                ArtifactManifest build = ManifestList.Where(m => m.Description.Aid == app.Gid)?.FirstOrDefault();
                if (build == null)
                    continue;
                try
                {
                    steamBuilds.Add(new ArtifactManifest
                    {
                        Description = build.Description,
                        Rules = build.Rules,
                        Artifacts = build.Artifacts

                    });

                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                }
            }

            steamBuilds.Where(b => b.Description.Manufacturer == manufacturer &&
                                   !ManifestList.Any(bb => b.Description.Title == bb.Description.Title)).ToList().ForEach(b =>
            {
                CreateBuild(b);
            });

            var manifestToDelete = ManifestList.Where(b => b.Description.Manufacturer == manufacturer &&
                                !steamBuilds.Any(bb => b.Description.Title == bb.Description.Title)).ToList();

            manifestToDelete.ForEach(b => DeleteBuild(b.Id));
            BuildsInit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the first manifest flagged IsDefault for the app's Gid, or null when none is;
        /// more than one default is only logged, not resolved.
        /// </summary>
        internal ArtifactManifest GetDefaultBuild(Models.Application application)
        {
            using var _dataBaseContext = Startup.dataContext;
            List<ArtifactManifest> manifests = ManifestList.Where(b => b.Description.Aid == application.Gid &&
                                                                       b.Description.IsDefault).ToList();

            if (manifests.Count == 0)
            {
                return null;
            }

            if (manifests.Count > 1)
            {
                log.Information($"{manifests.Count} default builds for app {application.Gid}");
            }

            return manifests.First();
        }

        /// <summary>
        /// Any exception while scanning the manifests also falls back to TalmetiaGameType.
        /// </summary>
        private static string GetGameType(Models.Application app)
        {
            try
            {
                var build = ManifestList.Where(m => m.Description.Aid == app.Gid)
                    ?.FirstOrDefault();
                if (build == null)
                    return TalmetiaGameType;

                return build.Description.LaunchType;
            }
            catch (System.Exception)
            {
                log.Error("Manifest for " + app.Title + " not found");
                return TalmetiaGameType;
            }
        }

        /// <summary>
        /// An Id of 0 always inserts; a nonzero Id that already exists is rejected with false.
        /// </summary>
        public bool CreateApp(Models.Application app)
        {
            using var _dataBaseContext = Startup.dataContext;
            if (app.Id != 0 && _dataBaseContext.Applications.Any(appl => appl.Id == app.Id))
                return false;
            _dataBaseContext.Applications.Add(app);
            _dataBaseContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Copies the matching property values of the given object onto the tracked row, so every
        /// scalar field of the argument overwrites the stored one.
        /// </summary>
        public bool UpdateApp(Models.Application app)
        {
            using var _dataBaseContext = Startup.dataContext;
            Models.Application dbApp = _dataBaseContext.Applications.FirstOrDefault(appl => appl.Id == app.Id);
            if (dbApp == null)
                return false;
            _dataBaseContext.Entry(dbApp).CurrentValues.SetValues(app);
            _dataBaseContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Soft delete: the row stays and only IsDeleted is set; an unknown id does nothing.
        /// </summary>
        public void DeleteApp(int id)
        {
            using var _dataBaseContext = Startup.dataContext;
            Models.Application dbApp = _dataBaseContext.Applications.FirstOrDefault(appl => appl.Id == id);
            if (dbApp != null)
            {
                dbApp.IsDeleted = true;
                _dataBaseContext.SaveChanges();
            }
        }

        public void RestoreApp(int id)
        {
            using var _dataBaseContext = Startup.dataContext;
            Models.Application dbApp = _dataBaseContext.Applications.FirstOrDefault(appl => appl.Id == id);
            if (dbApp != null)
            {
                dbApp.IsDeleted = false;
                _dataBaseContext.SaveChanges();
            }
        }

        /// <summary>
        /// Rejects a duplicate by Aid and BuildVersion. AddManifest also drops a duplicate Gid
        /// silently, and in that case this still returns true.
        /// </summary>
        public bool CreateBuild(ArtifactManifest build)
        {
            if (ManifestList.Any(bld => bld.Description.BuildVersion == build.Description.BuildVersion &&
                                        bld.Description.Aid == build.Description.Aid))
                return false;

            AddManifest(build);
            return true;
        }

        /// <summary>
        /// When the build is default, other defaults for the same app are cleared and the app's
        /// AppBuildBinding is created or pointed at this version. The flag is then copied onto the
        /// matching ManifestList entry. If no default remains for the app, the binding's version is
        /// set to null. For example, making 1.1 default for app 5 clears 1.0 and binds 5 to 1.1.
        /// </summary>
        public bool UpdateBuild(ArtifactManifest build)
        {
            if (build == null)
                return false;
            IEnumerable<ArtifactManifest> found = ManifestList.Where(bld => bld.Description.BuildVersion == build.Description.BuildVersion &&
                                                                            bld.Description.Aid == build.Description.Aid);
            if (found == null)
                return false;

            using var _dataBaseContext = Startup.dataContext;
            if (build.Description.IsDefault)
            {
                foreach (ArtifactManifest manifest in ManifestList.Where(m => m.Description.IsDefault && m.Description.Aid == build.Description.Aid))
                {
                    // Entries are told apart by Id, which AddManifest set from Description.Gid, so
                    // the build passed in keeps its flag.
                    if (manifest.Description.IsDefault && manifest.Description.Aid == build.Description.Aid &&
                        manifest.Id != build.Id)
                        manifest.Description.IsDefault = false;
                }

                AppBuildBinding binding =
                    _dataBaseContext.AppBuildBindings.FirstOrDefault(x => x.AppId == build.Description.Aid);
                if (binding == null)
                {
                    _dataBaseContext.AppBuildBindings.Add(new AppBuildBinding(build.Description.Aid,
                        build.Description.BuildVersion));
                }
                else
                {
                    binding.BuildVersion = build.Description.BuildVersion;
                }
            }

            if (ManifestList.FirstOrDefault(bld => bld.Description.BuildVersion == build.Description.BuildVersion &&
                                                   bld.Description.Aid == build.Description.Aid) !=
                null)
                ManifestList.FirstOrDefault(bld =>
                    bld.Description.BuildVersion == build.Description.BuildVersion &&
                    bld.Description.Aid == build.Description.Aid).Description.IsDefault = build.Description.IsDefault;

            // Happens, for example, when the only default build is passed in with IsDefault false.
            if (!ManifestList.Any(bld => bld.Description.IsDefault && bld.Description.Aid == build.Description.Aid))
            {
                if (_dataBaseContext.AppBuildBindings.Any(a => a.AppId == build.Description.Aid))
                {
                    AppBuildBinding binding =
                        _dataBaseContext.AppBuildBindings.FirstOrDefault(x => x.AppId == build.Description.Aid);
                    binding.BuildVersion = null;
                }
            }

            _dataBaseContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Id equals Description.Gid, as set in AddManifest; an unknown id removes nothing.
        /// </summary>
        public void DeleteBuild(int id)
        {
            lock (ManifestList)
                ManifestList.RemoveAll(x => x.Id == id);
        }

        /// <summary>
        /// Looks up the app by Gid, asks server agents for a fresh manifest by app Path and build
        /// version, replaces the build's Artifacts with its artifacts, and saves through
        /// UpdateBuild. It returns false when the app, the manifest or its artifacts are missing.
        /// </summary>
        public bool ResetBuild(ArtifactManifest build, bool useAppArtifacts = false)
        {
            if (build == null)
                return false;
            using var _dataBaseContext = Startup.dataContext;
            IEnumerable<ArtifactManifest> result = ManifestList.Where(bld => bld.Id == build.Id);
            if (result == null)
            {
                log.Information("Error reseting build, build == null");
                return false;
            }

            Models.Application foundApp =
                _dataBaseContext.Applications.FirstOrDefault(a => a.Gid == build.Description.Aid);
            if (foundApp == null)
            {
                log.Information($"Error reseting build, cannot find app with gid {build.Description.Aid}");
                return false;
            }

            var manifest = GetManifestSettings(foundApp.Path, build.Description.BuildVersion);
            if (manifest == null)
            {
                log.Information($"Error reseting build, cannot find manifest for build gid {build.Description.Gid}");
                return false;
            }
            HashSet<ArtifactDescription> artifacts = manifest.Artifacts;
            if (artifacts == null)
            {
                log.Information($"Error reseting build, cannot find artifacts for build id = {build.Id}");
                return false;
            }
            build.Artifacts = artifacts;
            return UpdateBuild(build);
        }

        /// <summary>
        /// An app with no builds returns true. Once result is false, the &amp;&amp; short-circuit
        /// skips ResetBuild for the remaining builds, so they are not reset.
        /// </summary>
        public bool ResetAppBuilds(Models.Application app)
        {
            if (app == null)
            {
                log.Information("Error reseting app builds, app == null");
                return false;
            }

            using var _dataBaseContext = Startup.dataContext;
            List<ArtifactManifest> builds = ManifestList.Where(b => b.Description.Aid == app.Gid).ToList();
            bool result = true;
            foreach (ArtifactManifest build in builds)
            {
                try
                {
                    result = result && ResetBuild(build, true);
                }
                catch (Exception e)
                {
                    log.Error(e.Message, $"Error reseting app builds, build == {build?.Id}");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Locks the shared list, ignores a manifest whose Gid is already present, and marks it
        /// default when the app's AppBuildBinding names its version. It never clears a default that
        /// came in with the manifest. For example, with a binding of app 12 to version 2.3, a
        /// manifest for app 12 version 2.3 is added with IsDefault true and Id equal to its Gid.
        /// </summary>
        public void AddManifest(ArtifactManifest artifactManifest)
        {
            lock (ManifestList)
            {
                if (ManifestList.Any(man => man.Description.Gid == artifactManifest.Description.Gid))
                {
                    log.Information($"{artifactManifest.Description.BuildVersion} already added. GID - {artifactManifest.Description.Gid}");
                    return;
                }

                using DataContext _dataBaseContext = Startup.dataContext;
                AppBuildBinding appIdBindings =
                    _dataBaseContext.AppBuildBindings.FirstOrDefault(x =>
                        x.AppId == artifactManifest.Description.Aid);

                if (appIdBindings != null)
                {
                    if (artifactManifest.Description.BuildVersion == appIdBindings.BuildVersion)
                    {
                        artifactManifest.Description.IsDefault = true;
                    }
                }

                artifactManifest.Id = artifactManifest.Description.Gid;
                log.Information($"{artifactManifest.Description.BuildVersion} added as {artifactManifest.Id} ID");
                ManifestList.Add(artifactManifest);
            }
        }
    }
}
