/*
 * The downloader's events are re-raised as WebSocket messages, and a timer polls the default
 * server for its builds list. An agent gets a build by being handed an HTTP URL to this PC's
 * builds folder, along with the file's MD5 hash. Two shared collections hold state for listeners:
 * the agents told to fetch a build, and the native installations' status by "app/version". Each is
 * changed under a lock, and listeners receive copies. InitBuildServers should run before the
 * available builds are read, since the default server comes from the stored server list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ControlService.Models;
using ControlService.Models.Builds;
using ControlService.Models.Downloads;
using ControlService.Modules.Location;
using ControlService.Modules.WebSocket;
using Newtonsoft.Json;
using Serilog;
using Talmetia.API.Internal.Builds;
using ILogger = Serilog.ILogger;
using Timer = System.Timers.Timer;

namespace ControlService.Modules.Download
{
    using Download = ControlService.Models.Download;

    /// <summary>
    /// The builds of the build servers: downloads them through the downloader to the builds folder of this PC (served at
    /// /builds), lists and removes them, has the agents fetch them from there and reads their manifests. The build servers
    /// come from the cloud; the default one is downloaded from.
    /// </summary>
    public class DownloadService
    {
        /// <summary>
        /// Matched case-insensitively against entry file names, so a manifest.json in any folder of
        /// the zip counts; the first one found is used.
        /// </summary>
        public const string ManifestFileName = "manifest.json";

        private readonly ILogger log = Log.ForContext<DownloadService>();
        private readonly IDownloader _downloader;
        private readonly Timer _availableBuildsTimer;
        /// <summary>
        /// Agents are added once each and removed when their download is stopped.
        /// </summary>
        private readonly List<AgentWrapper> _agentsDownload = new();
        /// <summary>
        /// Maps "appPath/buildVersion" to "Installing", "Installed" or "Error"; an uninstall
        /// removes the key.
        /// </summary>
        private readonly Dictionary<string, string> _nativeInstallations = new();

        public event EventHandler<WebSocketMessage<List<Download>>> DownloadsChange;
        public event EventHandler<WebSocketMessage<List<string>>> DownloadDone;
        public event EventHandler<WebSocketMessage<Message>> DownloadError;
        public event EventHandler<WebSocketMessage<Dictionary<string, List<AvailableDownload>>>> AvailableDownloadsChange;
        public event EventHandler<WebSocketMessage<List<AgentWrapper>>> AgentsDownloadsChange;
        public event EventHandler<WebSocketMessage<Dictionary<string, string>>> NativeInstallationsChange;

        /// <summary>
        /// Replaced as a whole on each poll, never edited in place.
        /// </summary>
        public Dictionary<string, List<AvailableDownload>> AvailableDownloads { get; private set; } = new();

        /// <summary>
        /// A copy, so a listener holding it does not see later adds or removals.
        /// </summary>
        public List<AgentWrapper> AgentsDownload => _agentsDownload.ToList();

        public Dictionary<string, string> NativeInstallations => new(_nativeInstallations);

        public DownloadService(IDownloader downloader)
        {
            _downloader = downloader;
            // A finished download also re-sends the whole list of downloaded builds, so the new
            // file appears there.
            _downloader.DownloadsChange += (_, downloads) => OnDownloadsChange();
            _downloader.DownloadDone += (_, result) =>
            {
                log.Information($"{result.Download.Filename} downloaded");
                OnDownloadedBuildsChange();
            };
            _downloader.DownloadError += (_, result) => OnDownloadError(result.Download, result.Error);

            using var db = Startup.dataContext;
            // The setting is in seconds and the timer counts milliseconds, so 60 gives 60000 ms.
            // The first settings row must exist here, since First() throws without it.
            _availableBuildsTimer = new Timer(1000 * db.SettingsItems.First().DownloadsSettings.SecondsBtwBuildsStatus);
            _availableBuildsTimer.Elapsed += (_, _) => UpdateAvailableDownloads();
            _availableBuildsTimer.Start();
        }

        public List<Download> GetDownloads() => _downloader.GetDownloads().ToList();

        #region Build servers

        public void OnLocationChanged(object sender, EventArgs e)
        {
            // Runs on the thread pool so the location change does not wait for the cloud.
            Task.Run(InitBuildServers);
        }

        /// <summary>
        /// Takes the build servers from the cloud: new ones are added, known ones updated.
        /// </summary>
        public async Task InitBuildServers()
        {
            try
            {
                var servers = await new BuildsServers().GetAsync(true, 1);
                using var db = Startup.dataContext;
                // Servers are matched by Guid: an unknown one is added, a known one updated. All
                // changes are saved once at the end.
                foreach (var server in servers.Select(s => new BuildServerInfo(s)))
                {
                    var known = db.BuildServerInfos.FirstOrDefault(b => b.Guid == server.Guid);
                    if (known == null)
                        db.BuildServerInfos.Add(server);
                    else
                        known.Update(server);
                }
                db.SaveChanges();
            }
            catch (Exception e)
            {
                log.Error(e, "Error getting the build servers from the cloud");
            }
            // Runs even after a failure, so the available list reflects whatever servers are
            // stored.
            UpdateAvailableDownloads();
        }

        public bool SetDefaultServer(Guid guid)
        {
            using var db = Startup.dataContext;
            // An unknown Guid returns false and leaves every IsDefault flag as it was; otherwise
            // exactly the matching server becomes default.
            if (!db.BuildServerInfos.Any(b => b.Guid == guid))
                return false;
            foreach (var server in db.BuildServerInfos)
                server.IsDefault = server.Guid == guid;
            db.SaveChanges();
            // The default server decides what is available, so the list is refreshed in the
            // background.
            Task.Run(UpdateAvailableDownloads);
            return true;
        }

        private void UpdateAvailableDownloads()
        {
            // With downloads disabled, the old list is kept and no event is raised.
            using (var db = Startup.dataContext)
                if (!db.SettingsItems.First().DownloadsSettings.EnableDownloads)
                    return;
            // Waits on the downloader's task; a null answer becomes an empty dictionary.
            AvailableDownloads = _downloader.GetAvaliableBuilds().Result ?? new();
            AvailableDownloadsChange?.Invoke(this, new() { Type = MessageType.AvailableDownloads, Body = AvailableDownloads });
        }

        #endregion

        #region Builds of this PC

        /// <summary>
        /// Starts the download of a build from the default build server; answers the error, empty when it started.
        /// </summary>
        public async Task<string> DownloadBuildFromServer(Download download)
        {
            // Only checks that the server can be reached: the client is closed at once and the
            // download itself runs in the background. Later errors arrive through the
            // DownloadError event, not this return value.
            var sftp = await _downloader.ConnectClient();
            if (sftp == null)
                return OnDownloadError(download, "Cannot connect to the build server");
            sftp.Disconnect();
            sftp.Dispose();
            _ = Task.Run(() => _downloader.Download(download));
            return string.Empty;
        }

        /// <summary>
        /// The downloaded builds, as "application folder/file", without those still downloading.
        /// </summary>
        public async Task<List<string>> GetDownloadedBuilds()
        {
            var root = BuildsFolder();
            // Full paths are compared so a file still being written is hidden, whatever form its
            // recorded path was given in.
            var downloading = _downloader.GetDownloads().Select(d => Path.GetFullPath(d.FilePath)).ToList();
            if (!Directory.Exists(root))
                return new List<string>();
            // For example, root/AppA/1.2.zip becomes "AppA/1.2.zip"; the list is sorted.
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).Where(f => !downloading.Contains(Path.GetFullPath(f)))
                .Select(f => Path.GetRelativePath(root, f).Replace('\\', '/')).OrderBy(f => f).ToList();
        }

        public async Task<string> Remove(string appPath, string buildName)
        {
            // The trailing separator makes the prefix test exact, so a sibling folder whose name
            // starts with the root's name does not match. GetFullPath resolves ".." segments, so a
            // name that points outside the root returns "not found".
            var root = Path.GetFullPath(BuildsFolder()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var file = Path.GetFullPath(Path.Combine(root, appPath, buildName));
            if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
                return $"Build {appPath}/{buildName} not found";
            File.Delete(file);
            OnDownloadedBuildsChange();
            return string.Empty;
        }

        public async Task<string> StopDownloadBuild(string buildName)
        {
            // Listeners get the new downloads list right after the stop.
            _downloader.StopDownload(buildName);
            OnDownloadsChange();
            return string.Empty;
        }

        public ArtifactManifest GetManifestFromZip(string path, string buildVersion)
        {
            // The build is expected as "buildVersion.zip" in the application's folder; a missing
            // zip or a missing manifest entry gives null.
            var zip = Path.Combine(BuildsFolder(), path, buildVersion + ".zip");
            if (!File.Exists(zip))
                return null;
            using var archive = ZipFile.OpenRead(zip);
            var entry = archive.Entries.FirstOrDefault(e => e.Name.Equals(ManifestFileName, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                return null;
            using var reader = new StreamReader(entry.Open());
            return JsonConvert.DeserializeObject<ArtifactManifest>(reader.ReadToEnd());
        }

        #endregion

        #region Builds on the agents

        /// <summary>
        /// Has the agent fetch a downloaded build from this PC's /builds into its builds folder.
        /// </summary>
        public async Task<bool> DownloadBuildOnAgent(Download download, string agentGuid)
        {
            // Returns false when no agent has that Guid or the agent refused the build; an agent
            // already listed is not added twice.
            var agent = FindAgent(a => a.Model.Guid.ToString() == agentGuid);
            if (agent == null || !await SendBuild(agent, download.AppPath, download.Filename, download.BuildPath))
                return false;
            lock (_agentsDownload)
                if (!_agentsDownload.Contains(agent))
                    _agentsDownload.Add(agent);
            AgentsDownloadsChange?.Invoke(this, new() { Type = MessageType.AgentsDownloads, Body = AgentsDownload });
            return true;
        }

        public async Task<bool> StopDownloadBuildOnAgent(Download download, string agentGuid)
        {
            var agent = FindAgent(a => a.Model.Guid.ToString() == agentGuid);
            if (agent == null)
                return false;
            // The agent leaves the list whatever it answers; its answer is what is returned.
            var stopped = await agent.Client.StopDownloadBuild();
            lock (_agentsDownload)
                _agentsDownload.Remove(agent);
            AgentsDownloadsChange?.Invoke(this, new() { Type = MessageType.AgentsDownloads, Body = AgentsDownload });
            return stopped;
        }

        public async Task<bool> RemoveBuildOnAgent(string guid, string appPath, string buildVersion)
        {
            var agent = FindAgent(a => a.Model.Guid.ToString() == guid);
            // An unknown agent gives false without any call.
            return agent != null && await agent.Client.RemoveBuild(appPath, buildVersion);
        }

        /// <summary>
        /// Installs a downloaded native game ("buildVersion.zip") on the server agent at serverIp: the agent fetches the build
        /// and receives its manifest.
        /// </summary>
        public async Task<bool> InstallNativeGame(string appPath, string buildVersion, string serverIp, ArtifactManifest manifest)
        {
            // The status is "Installing" before any work. The && chain stops early: with no agent,
            // or a failed fetch, the manifest is not uploaded and the status ends as "Error".
            var agent = FindAgent(a => a.Model.Addr == serverIp);
            var key = $"{appPath}/{buildVersion}";
            SetNativeInstallation(key, "Installing");
            var installed = agent != null && await SendBuild(agent, appPath, buildVersion + ".zip", null) &&
                await agent.Client.UploadManifest(new HTTPProtocol.Models.Settings.ManifestInfo
                {
                    AppPath = Path.Combine(appPath, buildVersion),
                    ArtifactManifest = JsonConvert.SerializeObject(manifest, Formatting.Indented)
                });
            SetNativeInstallation(key, installed ? "Installed" : "Error");
            return installed;
        }

        /// <summary>
        /// Removes a build from every online agent that has it; a native one leaves the native installations.
        /// </summary>
        public async Task<bool> UninstallApp(ArtifactManifest manifest, bool native)
        {
            string appPath;
            using (var db = Startup.dataContext)
                appPath = db.Applications.FirstOrDefault(a => a.Gid == manifest.Description.Aid)?.Path;
            if (appPath == null)
                return false;
            var version = manifest.Description.BuildVersion;
            var removed = true;
            // Only online agents that report this version under the app path are asked. The & in
            // &= does not short-circuit, so every matching agent is tried and one failure makes
            // the result false.
            foreach (var agent in LocationService.Agents.Values.Where(a => a.Client.Online &&
                         a.Client.CurrentAgentInfo?.InstalledVersions?.GetValueOrDefault(appPath)?.Contains(version) == true))
                removed &= await agent.Client.RemoveBuild(appPath, version);
            // The native key is dropped even when some removal failed.
            if (native)
                SetNativeInstallation($"{appPath}/{version}", null);
            return removed;
        }

        private async Task<bool> SendBuild(AgentWrapper agent, string appPath, string fileName, string buildPath)
        {
            using var db = Startup.dataContext;
            var settings = db.SettingsItems.First();
            // False when the file is not in the builds folder.
            var file = Path.Combine(settings.BuildsToDownloadPath, appPath, fileName);
            if (!File.Exists(file))
                return false;
            string hash;
            using (var stream = File.OpenRead(file))
                hash = Convert.ToHexString(MD5.HashData(stream));
            // The first IPv4 address of this host goes in the URL; First() throws if the host has
            // none.
            var ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
            var url = $"http://{ip}:{settings.ServicePort}/builds/{appPath}/{fileName}";
            // Fills the agent's builds paths before the first one is used as the default target.
            agent.Model.InitBuildsPaths();
            // Success only means the agent gave a non-null answer; a null buildPath sends the
            // build to the agent's first builds path.
            return await agent.Client.DownloadBuild(appPath, url, hash, ip, buildPath ?? agent.Model.BuildsPaths.First()) != null;
        }

        private void SetNativeInstallation(string key, string status)
        {
            // A null status removes the key; listeners receive a copy of the whole dictionary.
            lock (_nativeInstallations)
                if (status == null)
                    _nativeInstallations.Remove(key);
                else
                    _nativeInstallations[key] = status;
            NativeInstallationsChange?.Invoke(this, new() { Type = MessageType.NativeInstallations, Body = NativeInstallations });
        }

        /// <summary>
        /// Null when the agents map is null or no agent matches.
        /// </summary>
        private static AgentWrapper FindAgent(Func<AgentWrapper, bool> predicate) => LocationService.Agents?.Values.FirstOrDefault(predicate);

        #endregion

        private static string BuildsFolder()
        {
            using var db = Startup.dataContext;
            return db.SettingsItems.First().BuildsToDownloadPath;
        }

        private void OnDownloadsChange()
        {
            DownloadsChange?.Invoke(this, new() { Type = MessageType.Downloads, Body = GetDownloads() });
        }

        private void OnDownloadedBuildsChange()
        {
            // Blocks until the list of files on disk is built.
            DownloadDone?.Invoke(this, new() { Type = MessageType.DownloadedBuilds, Body = GetDownloadedBuilds().Result });
        }

        private string OnDownloadError(Download download, string error)
        {
            // A null download still gives a message. The same text is logged, pushed as an error
            // message and returned to the caller.
            var text = $"Download {download?.AppPath}/{download?.Filename}: {error}";
            log.Error(text);
            DownloadError?.Invoke(this, new() { Type = MessageType.StringMessage, Body = new Message(MessageWidgetType.Error, text) });
            return text;
        }
    }
}
