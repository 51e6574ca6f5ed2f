// Stand-in for the agent program that runs on every VR PC (it starts the games, SteamVR,
// Virtual Desktop and ALVR, and reports the PC's state). That program cannot be had here: this
// one serves the routes AgentClient calls for the control service's jobs, keeps the processes,
// installed builds (their manifests), the build downloads it is told of, settings and health
// reports in memory and answers from that state. It starts no real process. Every answer is JSON, strings too, as AgentClient
// parses each body with Newtonsoft.Json.
using Agent.Models;
using HTTPProtocol.Models.HealthCheck;
using HTTPProtocol.Models.Settings;
using HTTPProtocol.Models.SteamVR;
using HTTPProtorol.Models.Config;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Stubs.Agent
{
    public static class AgentStub
    {
        private static readonly string[] Tools = { "steamvr", "virtualdesktop", "alvr" };

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0])).WaitForShutdown();
        }

        /// <summary>Builds the agent stand-in and starts it on 127.0.0.1:port.</summary>
        public static WebApplication Start(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            Map(app, new State());
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private class State
        {
            public readonly Dictionary<Guid, ProcessDescriptor> Processes = new Dictionary<Guid, ProcessDescriptor>();
            public readonly Dictionary<string, ProcessDescriptor> Tools = new Dictionary<string, ProcessDescriptor>();
            public readonly Dictionary<string, string> Manifests = new Dictionary<string, string>();
            public readonly Dictionary<string, string> ManifestBackups = new Dictionary<string, string>();
            public readonly Dictionary<string, string> TrackingIniMd5 = new Dictionary<string, string>();
            public readonly HashSet<string> Folders = new HashSet<string>();
            public readonly List<Dictionary<string, string>> Downloads = new List<Dictionary<string, string>>();
            public AgentSettings Settings;
            public TalmetiaGlobalSettings TalmetiaGlobalSettings;
            public SystemComponents HealthReport;
            public int LastPid = 1000;

            public ProcessDescriptor Run(ProcessDescriptor process)
            {
                if (process.GUID == Guid.Empty)
                    process.GUID = Guid.NewGuid();
                process.PID = ++LastPid;
                process.IsRun = true;
                return process;
            }

            public Dictionary<string, List<string>> InstalledVersions()
                => Manifests.Keys.Select(k => k.Split('/')).Where(p => p.Length == 2)
                    .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Select(p => p[1]).OrderBy(v => v).ToList());
        }

        private static IEnumerable<DriveInfo> Drives() => DriveInfo.GetDrives().Where(d => d.IsReady && d.TotalSize > 0);

        private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        private static async Task<T> Body<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        private static StartProcessResult Done(ProcessDescriptor process) => new StartProcessResult { ProcessDescriptor = process };

        private static StartProcessResult NotFound(string what)
            => new StartProcessResult { Error = StartProcessResult.Errors.Other, ErrorText = $"process {what} not found" };

        private static string BuildKey(params string[] parts) => string.Join("/", parts).Replace('\\', '/').Trim('/');

        private static void Map(IEndpointRouteBuilder app, State state)
        {
            app.MapGet("echo/ping", () => Json(true));
            app.MapGet("echo/GetIpAddress", (HttpContext context) => Json(context.Connection.LocalIpAddress?.MapToIPv4().ToString()));
            app.MapPost("echo/CheckConfigPath", async (HttpRequest request) =>
            {
                var path = await Body<string>(request);
                return Json(File.Exists(path) || Directory.Exists(path));
            });

            #region processes
            app.MapPost("process/start", async (HttpRequest request) =>
            {
                var process = state.Run(await Body<ProcessDescriptor>(request));
                lock (state) state.Processes[process.GUID] = process;
                return Json(Done(process));
            });
            app.MapGet("process/stop/{guid}", (Guid guid) =>
            {
                lock (state)
                    return Json(state.Processes.Remove(guid) ? Done(null) : NotFound(guid.ToString()));
            });
            app.MapGet("process/restart/{guid}", (Guid guid) =>
            {
                lock (state)
                    return Json(state.Processes.TryGetValue(guid, out var process) ? Done(state.Run(process)) : NotFound(guid.ToString()));
            });
            app.MapGet("process/restartproc/{name}/{**path}", (string name, string path) =>
            {
                lock (state)
                {
                    foreach (var old in state.Processes.Values.Where(p => p.Name == name).ToList())
                        state.Processes.Remove(old.GUID);
                    var process = state.Run(new ProcessDescriptor { Name = name, Path = path });
                    state.Processes[process.GUID] = process;
                    return Json(Done(process));
                }
            });
            foreach (var tool in Tools)
            {
                app.MapGet(tool + "/start", () =>
                {
                    lock (state)
                    {
                        if (!state.Tools.TryGetValue(tool, out var process))
                            state.Tools[tool] = process = state.Run(new ProcessDescriptor { Name = tool, Path = tool });
                        return Json(Done(process));
                    }
                });
                app.MapGet(tool + "/stop", () =>
                {
                    lock (state)
                        return Json(state.Tools.Remove(tool) ? Done(null) : NotFound(tool));
                });
            }
            #endregion

            #region state and settings
            app.MapPost("echo/agentinfo", async (HttpRequest request) =>
            {
                var settings = await Body<AgentSettings>(request);
                lock (state)
                {
                    state.Settings = settings ?? state.Settings;
                    return Json(new AgentInfo
                    {
                        OpenVrInfo = new OpenVrInfo { SteamVrProcess = state.Tools.GetValueOrDefault("steamvr") },
                        VirtualDesktopProcess = state.Tools.GetValueOrDefault("virtualdesktop"),
                        AlvrProcess = state.Tools.GetValueOrDefault("alvr"),
                        GameProcesses = state.Processes.Values.ToList(),
                        InstalledVersions = state.InstalledVersions(),
                        HardwareInfo = new HardwareInfo
                        {
                            HddInfo = Drives()
                                .Select(d => new DiskSpaceInfo { Name = d.RootDirectory.FullName, Value = d.AvailableFreeSpace }).ToList()
                        },
                        MediaInfo = new MediaInfo()
                    });
                }
            });
            app.MapPost("settings/update", async (HttpRequest request) =>
            {
                var settings = await Body<AgentSettings>(request);
                lock (state) state.Settings = settings;
                return Json(settings != null);
            });
            // What the control service last gave this agent: its settings and the Talmetia global settings.
            app.MapGet("settings", () =>
            {
                lock (state) return Json(new { state.Settings, state.TalmetiaGlobalSettings });
            });
            app.MapPost("settings/saveanvioglobalsettings", async (HttpRequest request) =>
            {
                var settings = await Body<TalmetiaGlobalSettings>(request);
                lock (state) state.TalmetiaGlobalSettings = settings;
                return Json(settings != null);
            });
            foreach (var route in new[] { "settings/CreateGamesFolders", "settings/CreateConfigsFolders", "echo/createbuildsfolders" })
            {
                app.MapPost(route, async (HttpRequest request) =>
                {
                    var folders = await Body<List<string>>(request) ?? new List<string>();
                    lock (state) state.Folders.UnionWith(folders);
                    return route.StartsWith("settings") ? Json("created: " + string.Join(", ", folders)) : Json(true);
                });
            }
            app.MapGet("echo/deletecalibrationfile", () => Json(true));
            app.MapGet("echo/deletehubskinfile", () => Json(true));
            app.MapGet("audio/play", () => Json(true));
            app.MapGet("audio/stop", () => Json(true));
            app.MapGet("gpuloadwatcher/getlogs", () => Json(new List<GpuProcessInfo.GpuProcessInfo>()));
            #endregion

            #region builds and tracking
            app.MapGet("echo/GetGameManifestlist", () =>
            {
                lock (state) return Json(state.Manifests.Values.ToList());
            });
            app.MapGet("echo/GetGameManifest/{app}/{version}", (string app, string version) =>
            {
                lock (state) return Json(state.Manifests.GetValueOrDefault(BuildKey(app, version)));
            });
            app.MapPost("echo/uploadmanifest", async (HttpRequest request) =>
            {
                var info = await Body<ManifestInfo>(request);
                lock (state) state.Manifests[BuildKey(info.AppPath)] = info.ArtifactManifest;
                return Json(true);
            });
            app.MapPost("echo/backupmanifest", async (HttpRequest request) =>
            {
                var key = BuildKey(await Body<string>(request));
                lock (state)
                {
                    if (!state.Manifests.TryGetValue(key, out var manifest))
                        return Json(null);
                    state.ManifestBackups[key] = manifest;
                    return Json(key + "/manifest.backup");
                }
            });
            // Downloads of builds from the control service: kept as told (read back at GET /downloads), nothing is fetched.
            app.MapGet("echo/downloadbuild/{app}/{url}/{hash}/{ip}/{buildPath}", (string app, string url, string hash, string ip, string buildPath) =>
            {
                var download = new Dictionary<string, string> { ["app"] = app, ["url"] = url, ["hash"] = hash, ["ip"] = ip, ["buildPath"] = buildPath };
                foreach (var key in download.Keys.ToList())
                    download[key] = Uri.UnescapeDataString(download[key]);
                lock (state) state.Downloads.Add(download);
                return Json("downloading " + download["url"]);
            });
            app.MapGet("echo/downloadbuild/stop", () =>
            {
                lock (state) state.Downloads.Clear();
                return Json(true);
            });
            app.MapGet("downloads", () =>
            {
                lock (state) return Json(state.Downloads);
            });
            app.MapGet("echo/removebuild/{app}/{version}", (string app, string version) =>
            {
                lock (state) return Json(state.Manifests.Remove(BuildKey(app, version)));
            });
            app.MapGet("echo/gettrackingini/{app}/{build}", (string app, string build) =>
            {
                lock (state) return Json(state.TrackingIniMd5.GetValueOrDefault(BuildKey(app, build)));
            });
            app.MapGet("echo/downloadtrackingini/{ip}/{port}/{path}/{build}", async (string ip, string port, string path, string build) =>
            {
                using var http = new HttpClient();
                var ini = await http.GetStringAsync($"http://{ip}:{port}/downloadtrackingini/{path}/Tracking.ini");
                var md5 = Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(ini.Trim())));
                lock (state) state.TrackingIniMd5[BuildKey(path, build)] = md5;
                return Json(md5);
            });
            #endregion

            #region health check
            app.MapGet("healthcheck/createreport/{role}", (string role) => Json(CreateReport(state)));
            app.MapGet("healthcheck/createdailyreport/{role}", (string role) => Json(CreateReport(state)));
            app.MapGet("healthcheck/checkreportcompletion/", () => Json(state.HealthReport != null));
            app.MapGet("healthcheck/getreport/", () => Json(state.HealthReport));
            #endregion
        }

        private static bool CreateReport(State state)
        {
            var disks = Drives().Select(d => new DiskInfo
            {
                Name = d.RootDirectory.FullName,
                TotalSpace = d.TotalSize / 1073741824.0,
                FreeSpace = d.AvailableFreeSpace / 1073741824.0,
                SMARTStatus = true
            }).ToList();
            state.HealthReport = new SystemComponents
            {
                RAMqty = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1073741824.0,
                Disks = disks,
                BuildsFolderSpace = disks.Where(d => state.Settings?.BuildsPaths?.Any(p => p.StartsWith(d.Name)) == true).ToList()
            };
            return true;
        }
    }
}
