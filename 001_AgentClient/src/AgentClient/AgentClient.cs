/*
 * Wraps the HTTP JSON API of a remote agent process and keeps a live view of whether that agent is
 * reachable. A background loop started in the constructor pings the agent every 5 seconds, times
 * the reply and refreshes the cached agent info. On each offline-to-online transition it pushes
 * the current settings and raises an event, and it raises another event when the
 * installed-versions fingerprint changes. All public calls go through four helpers, GET or POST
 * with or without a Polly retry policy. Each helper logs failures and returns the type's default
 * instead of throwing. Dispose cancels the loop and blocks until it exits.
 */
using Agent.Models;
using Agent.Models.SteamVR;
using Core.Logger;
using HTTPProtocol.Helpers;
using HTTPProtocol.Interfaces;
using HTTPProtocol.Models;
using HTTPProtocol.Models.Apps;
using HTTPProtocol.Models.HealthCheck;
using HTTPProtocol.Models.Settings;
using HTTPProtocol.Models.SteamVR;
using HTTPProtorol.Models.Config;
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valve.VR.Model;

namespace AgentClient
{
    /// <summary>
    /// Holds one HttpClient per instance, with the base address and timeout set in the constructor;
    /// every route below is relative to that base address.
    /// </summary>
    public class AgentClient : IAgent, IDisposable
    {
        //fields
        private HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// The ping loop task; it is kept only so Dispose can wait for it to finish.
        /// </summary>
        private readonly Task _pingTask;
        /// <summary>
        /// Cancelled only by Dispose; both the loop condition and the Task.Delay between cycles
        /// observe its token.
        /// </summary>
        private CancellationTokenSource _pingTaskcancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Sent as the body of every AgentInfo request and pushed to the agent on reconnect;
        /// UpdateSettings replaces it.
        /// </summary>
        private AgentSettings _currentSettings;
        /// <summary>
        /// Pause in milliseconds between ping cycles, not a request timeout; the request timeout
        /// comes from the constructor argument.
        /// </summary>
        private const int _pingTimeout = 5000;
        /// <summary>
        /// Fingerprint of the last seen installed versions; null while offline, so going offline or
        /// coming back online with versions present counts as a change.
        /// </summary>
        private string _installedVersionsState = null;
        /// <summary>
        /// Static, so SetRequestOptions changes the retry behaviour of every AgentClient instance
        /// at once; it is 0 until set, which means no retries.
        /// </summary>
        private static int _retryCount;
        private static int _delayBtwRetry;
        /// <summary>
        /// 2^30 bytes, used to turn a disk size in bytes into gigabytes.
        /// </summary>
        private const long _bytesInGb = 1073741824;

        //properties
        public bool Online { get; private set; }
        /// <summary>
        /// Milliseconds taken by the last GetPing call alone, not the whole cycle; null whenever
        /// the last ping failed.
        /// </summary>
        public int? Ping { get; private set; }
        /// <summary>
        /// Replaced on every online cycle, so it is null while offline and also null if the info
        /// request itself fails.
        /// </summary>
        public AgentInfo CurrentAgentInfo { get; private set; }

        //events
        public event EventHandler InstalledversionsChanged;
        /// <summary>
        /// Raised only on a transition from offline to online, after the settings push has
        /// completed.
        /// </summary>
        public event EventHandler AgentOnlineChangedUp;

        //ctor
        public AgentClient(Uri baseUri, AgentSettings settings, int requestTimeoutInSeconds)
        {
            // Stored before the ping task starts, because the first successful ping pushes these
            // settings.
            _currentSettings = settings;
            _httpClient.BaseAddress = baseUri;
            // Every response is read as JSON text and parsed with Newtonsoft, so the client asks
            // for JSON.
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.Timeout = TimeSpan.FromSeconds(requestTimeoutInSeconds);
            // The loop starts at once; Online starts false, so the first successful ping is
            // treated as a reconnect.
            _pingTask = Task.Run(() => PingProc(_pingTaskcancellationTokenSource.Token));
        }

        /// <summary>
        /// With retryCount 3 and delayBtwRetry 2 a call makes up to 4 attempts with 2-second
        /// pauses, which is 6 seconds of waiting plus any request timeouts.
        /// </summary>
        public static void SetRequestOptions(int retryCount, int delayBtwRetry)
        {
            _retryCount = retryCount;
            _delayBtwRetry = delayBtwRetry;
        }
        /// <summary>
        /// Returns the parsed body on success and default(TResult) on any failure, after retries
        /// are used up.
        /// </summary>
        private async Task<TResult> Get<TResult>(string uri, bool log = true)   //конкретные методы запросов
        {
            try
            {
                // The policy is rebuilt on each call and retries on HttpRequestException, which
                // EnsureSuccessStatusCode throws for a non-2xx status, and on
                // TaskCanceledException from the HttpClient timeout; JSON parsing happens outside
                // the policy, so a bad body is not retried but still falls into the catch.
                return JsonConvert.DeserializeObject<TResult>(await Policy.Handle<HttpRequestException>()                       //удалось или нет обратиться к HTTP
                                                                          .Or<TaskCanceledException>()                          //таймер нашел, что запрос передился слишком долго
                                                                          .WaitAndRetryAsync(_retryCount, retryAttempt =>       //Повторяем пока не превысим кол-во запросов для перезапуска
                                                                          {
                                                                              // retryAttempt is ignored, so the delay between
                                                                              // attempts is constant rather than growing.
                                                                              return TimeSpan.FromSeconds(_delayBtwRetry);
                                                                          }).ExecuteAsync(async () =>
                {
                    var responce = await _httpClient.GetAsync(uri);                                                             //GET запрос
                    responce.EnsureSuccessStatusCode();                                                                         //если не удался, то обрабатываем исключение
                    return await responce.Content.ReadAsStringAsync();
                }));
            }
            catch (Exception ex)
            {
                // GetPing passes false so that a long offline period does not write a log entry
                // every cycle.
                if (log)
                {
                    ex.Error("error in GET:" + uri);
                }
                // For bool results this is false, so callers cannot tell a real false from a
                // failed request.
                return default(TResult);                                                                                        //если все таки вернилось, то не важно что, мы не знаем как обработать это, просто вернем значения по умолчанию
            }
        }
        /// <summary>
        /// Makes a single attempt; parsing errors and HTTP errors alike end in the catch.
        /// </summary>
        private async Task<TResult> GetWithoutRetry<TResult>(string uri, bool log = true)
        {
            try
            {
                var responce = await _httpClient.GetAsync(uri);
                responce.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<TResult>(await responce.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                if (log)
                {
                    ex.Error("error in GET Without Retry:" + uri);
                }
                return default(TResult);
            }
        }
        /// <summary>
        /// A null argument sends a POST with no body; otherwise the argument is serialized once,
        /// before the retries begin.
        /// </summary>
        private async Task<TResult> Post<TResult, TArg>(string uri, TArg data)
        {
            try
            {
                StringContent postData;
                postData = null;
                if (data != null)
                {
                    var json = JsonConvert.SerializeObject(data);
                    postData = new StringContent(json, Encoding.UTF8, "application/json");
                }
                return JsonConvert.DeserializeObject<TResult>(await Policy.Handle<HttpRequestException>()                       //удалось или нет обратиться к HTTP
                                                                          .Or<TaskCanceledException>()                          //таймер нашел, что запрос передился слишком долго
                                                                          .WaitAndRetryAsync(_retryCount, retryAttempt =>       //Повторяем пока не превысим кол-во запросов для перезапуска
                                                                          {
                                                                              return TimeSpan.FromSeconds(_delayBtwRetry);
                                                                          }).ExecuteAsync(async () =>
                {
                    var responce = await _httpClient.PostAsync(uri, postData);                                                  //POST запрос
                    responce.EnsureSuccessStatusCode();
                    return await responce.Content.ReadAsStringAsync();
                }));
            }
            catch (Exception ex)
            {
                // Unlike Get there is no flag to silence this log.
                ex.Error("error in POST:" + uri);
                return default(TResult);
            }
        }
        /// <summary>
        /// POST variant with a single attempt and the same null-body and default-on-failure rules
        /// as Post.
        /// </summary>
        private async Task<TResult> PostWithoutRetry<TResult, TArg>(string uri, TArg data)
        {
            try
            {
                StringContent postData = null;
                if (data != null)
                {
                    postData = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                }
                var responce = await _httpClient.PostAsync(uri, postData);
                responce.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<TResult>(await responce.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                ex.Error("error in POST:" + uri);
                return default(TResult);
            }
        }

        //методы и события
        private async Task PingProc(CancellationToken cancellationToken)
        {
            // Each cycle does a ping, then an optional info refresh and settings push, then a
            // change check, then a 5-second wait.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The stopwatch covers only the GetPing await, so Ping excludes the info
                    // refresh that follows.
                    var sw = new Stopwatch();
                    sw.Start();
                    // The previous state is captured before Online is overwritten; it is what
                    // detects the offline-to-online edge.
                    var onlineWasState = Online;
                    Online = await GetPing();
                    sw.Stop();
                    Ping = Online ? (int?)sw.ElapsedMilliseconds : null;

                    // Snapshot of the fingerprint before this cycle, compared after the update
                    // below.
                    var state = _installedVersionsState;

                    if (Online)
                    {
                        // Uses the POST helper with retries, so on a slow agent this can hold the
                        // cycle well beyond the ping itself.
                        CurrentAgentInfo = await AgentInfo();

                        if (!onlineWasState)
                        {
                            // Awaited before the event, so handlers of AgentOnlineChangedUp run
                            // after the agent has received the settings.
                            await UpdateSettings(_currentSettings);   //при запуске оболочки, она отравляет на агент настройки. Нужно для того, чтобы настройки единообразно везде были.

                            AgentOnlineChangedUp?.Invoke(this, EventArgs.Empty);            //создаддим вторичное событие
                        }
                        try
                        {
                            // If ToHashString throws, the old fingerprint is kept and no change is
                            // reported this cycle; null info or null versions give a null
                            // fingerprint.
                            _installedVersionsState = CurrentAgentInfo?.InstalledVersions?.ToHashString();          //получим информацию
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        // Clearing both here means a later reconnect compares against null, so the
                        // change event fires again once versions are reported.
                        CurrentAgentInfo = null;
                        _installedVersionsState = null;                             //сбрасываем состояние hash 
                    }

                    // String comparison is by value, so only a different fingerprint, or a move
                    // between null and non-null, raises the event.
                    if (_installedVersionsState != state)       //изменения и еще раз отправим в оболочку
                    {
                        try
                        {
                            // Exceptions from handlers are swallowed so a faulty subscriber cannot
                            // stop the ping loop.
                            InstalledversionsChanged?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception) { }
                    }

                    // Passing the token lets Dispose interrupt the wait at once instead of waiting
                    // out the 5 seconds.
                    await Task.Delay(_pingTimeout, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is the only way out of the loop; any other exception is ignored
                    // and the next cycle begins.
                    break;
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Cancelling after the client is disposed makes any request still in flight fail; the
        /// helpers catch that and return default, and the loop then sees the cancelled token.
        /// </summary>
        public void Dispose()                               //выключающий метод
        {            _httpClient.Dispose();
            _pingTaskcancellationTokenSource.Cancel();
            // Blocks the caller until PingProc returns, so no events are raised after Dispose
            // completes.
            _pingTask.Wait();
        }
        /// <summary>
        /// Makes a single attempt and logs nothing, so any failure reads as false and marks the
        /// agent offline for that cycle.
        /// </summary>
        public Task<bool> GetPing()                         //Запросы в конкретные url
        {
            return GetWithoutRetry<bool>("echo/ping", log: false);
        }
        /// <summary>
        /// The path is posted as a JSON string literal, not as a query or route value.
        /// </summary>
        public Task<bool> CheckConfigPath(string path)
        {
            return Post<bool, string>("echo/CheckConfigPath", path);
        }
        /// <summary>
        /// app and build are joined into the route as they are, without URL encoding.
        /// </summary>
        public Task<string> GetTrackingIniMD5(string app, string build)
        {
            return Get<string>("echo/gettrackingini/" + app + "/" + build);
        }
        /// <summary>
        /// Sends one request per IPv4 address of this machine, so a host with two IPv4 addresses
        /// triggers two downloads; a host with none sends nothing, and the responses are discarded.
        /// </summary>
        public async Task DownloadTrackingIni(string port, string path, string build)
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());                         //Получение объекта хоста с содержимым информации об этом
            foreach (var ipAddress in host.AddressList)                             //AddressList - получаем все возможные IP адреса
            {
                // IPv6 addresses are skipped, so only dotted IPv4 forms reach the route.
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)          //только IPv4
                {
                    await Get<string>(string.Format("echo/downloadtrackingini/{0}/{1}/{2}/{3}", ipAddress, port, path, build));
                }
            }
        }
        public Task<string> GetGameManifest(string app, string version)
        {
            return Get<string>("echo/GetGameManifest/" + app + "/" + version);
        }
        public Task<List<string>> GetGameManifestList()
        {
            return Get<List<string>>("echo/GetGameManifestlist");
        }
        public Task<string> GetIpAddress()
        {
            return Get<string>("echo/GetIpAddress");
        }
        /// <summary>
        /// The guid is appended as the last route segment; the same pattern is used by the restart
        /// and stop calls below.
        /// </summary>
        public Task<ProcessDescriptor> GetProcess(string guid)
        {
            return Get<ProcessDescriptor>("process/get/" + guid);
        }
        public Task<UniverseData> GetCurrentUniverse()
        {
            return Get<UniverseData>("steamvr/currentuniverse");
        }

        public Task<MultiverseData> GetMultiverseData()
        {
            return Get<MultiverseData>("steamvr/multiversedata");
        }

        public Task<bool> ResetMultiverseData()
        {
            return Get<bool>("steamvr/resetmultiversedata");
        }

        public Task<StartProcessResult> RestartProcess(string guid)
        {
            return Get<StartProcessResult>("process/restart/" + guid);
        }

        public Task<StartProcessResult> RestartSteamVR()
        {
            return Get<StartProcessResult>("steamvr/restart");
        }

        public Task<StartProcessResult> RestartVirtualDestop()
        {
            return Get<StartProcessResult>("virtualdesktop/restart");
        }

        public Task<bool> SetMultiverseData(MultiverseData multiverse)
        {
            return Post<bool, MultiverseData>("steamvr/setmultiversedata", multiverse);
        }

        /// <summary>
        /// A null deviceSn leaves the route ending in a slash, "steamvr/setzeropose/".
        /// </summary>
        public Task<HmdMatrix34> SetZeroPoseAndPlayArea(ZeroPoseData data, string deviceSn = null)
        {
            return Post<HmdMatrix34, ZeroPoseData>("steamvr/setzeropose/" + deviceSn, data);
        }

        /// <summary>
        /// Same route as the overload above, but sent as a GET with no pose data.
        /// </summary>
        public Task<HmdMatrix34> SetZeroPoseAndPlayArea(string deviceSn = null)
        {
            return Get<HmdMatrix34>("steamvr/setzeropose/" + deviceSn);
        }

        public Task<HmdMatrix34> SetZeroPoseAndPlayAreaWithControllersAsync(ZeroPoseData data)
        {
            return Post<HmdMatrix34, ZeroPoseData>("steamvr/setzeroposewithcontrollers", data);
        }

        public Task<bool> DisableGrid()
        {
            return Get<bool>("steamvr/disablegrid");
        }

        public Task<bool> EnableGrid()
        {
            return Get<bool>("steamvr/enablegrid");
        }

        /// <summary>
        /// Returns the agent's string reply, or null if the request fails after retries.
        /// </summary>
        public Task<string> CreateGamesFoldersOnAgent(List<string> folders)
        {
            return Post<string, List<string>>("settings/CreateGamesFolders", folders);
        }

        public Task<string> CreateConfigsFoldersOnAgent(List<string> folders)
        {
            return Post<string, List<string>>("settings/CreateConfigsFolders", folders);
        }

        public Task<StartProcessResult> StartProcess(ProcessDescriptor process)
        {
            return Post<StartProcessResult, ProcessDescriptor>("process/start", process);
        }

        /// <summary>
        /// Runs on the thread pool and blocks on .Result, then writes the new process descriptor
        /// into the cached info so callers see it before the next refresh; a failed call stores
        /// null there.
        /// </summary>
        public Task<StartProcessResult> StartSteamVR()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("steamvr/start").Result;
                // A local copy is taken because the ping loop can replace CurrentAgentInfo at any
                // moment; the write is overwritten by the next refresh anyway.
                var info = CurrentAgentInfo;
                if (info?.OpenVrInfo != null)
                    info.OpenVrInfo.SteamVrProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// Same pattern as StartSteamVR, but it updates VirtualDesktopProcess on the cached info
        /// itself.
        /// </summary>
        public Task<StartProcessResult> StartVirtualDesktop()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("virtualdesktop/start").Result;
                var info = CurrentAgentInfo;
                if (info != null)
                    info.VirtualDesktopProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// Same pattern, updating BhapticsPlayerProcess with the descriptor returned by the start
        /// call.
        /// </summary>
        public Task<StartProcessResult> StartBhapticsPlayer()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("bhapticsplayer/start").Result;
                var info = CurrentAgentInfo;
                if (info != null)
                    info.BhapticsPlayerProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// Unlike StopSteamVR, this leaves the cached agent info untouched until the next ping
        /// cycle refreshes it.
        /// </summary>
        public Task<StartProcessResult> StopProcess(string guid)
        {
            return Get<StartProcessResult>("process/stop/" + guid);
        }

        public Task<StartProcessResult> StopProcessByName(string name)
        {
            return Get<StartProcessResult>("process/stopproc/" + name);
        }

        public Task<StartProcessResult> RestartProcessByName(string name, string path)
        {
            return Get<StartProcessResult>("process/restartproc/" + name + "/" + path);
        }

        /// <summary>
        /// Stores whatever descriptor the stop call returns, or null on failure, in place of the
        /// SteamVR process.
        /// </summary>
        public Task<StartProcessResult> StopSteamVR()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("steamvr/stop").Result;
                var info = CurrentAgentInfo;
                if (info?.OpenVrInfo != null)
                    info.OpenVrInfo.SteamVrProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// The result is read synchronously through .Result, so the returned task is already
        /// completed when the method returns; the other OBS and mplayer calls below work the same
        /// way.
        /// </summary>
        public async Task<StartProcessResult> StartObs()
        {
            return Get<StartProcessResult>("obs/start").Result;
        }

        public async Task<StartProcessResult> StopObs()
        {
            return Get<StartProcessResult>("obs/stop").Result;
        }
        public async Task<StartProcessResult> StartMplayer()
        {
            return Get<StartProcessResult>("mplayer/start").Result;
        }

        public async Task<StartProcessResult> StopMplayer()
        {
            return Get<StartProcessResult>("mplayer/stop").Result;
        }

        /// <summary>
        /// Same cache-update pattern as StartVirtualDesktop, applied to the stop result.
        /// </summary>
        public Task<StartProcessResult> StopVirtualDestop()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("virtualdesktop/stop").Result;
                var info = CurrentAgentInfo;
                if (info != null)
                    info.VirtualDesktopProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// Same cache-update pattern as StartBhapticsPlayer, applied to the stop result.
        /// </summary>
        public Task<StartProcessResult> StopBhapticsPlayer()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("bhapticsplayer/stop").Result;
                var info = CurrentAgentInfo;
                if (info != null)
                    info.BhapticsPlayerProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// Returns null if the request fails after retries, not an empty dictionary.
        /// </summary>
        public Task<Dictionary<string, List<string>>> InstalledVersions(VersionsData data)
        {
            return Post<Dictionary<string, List<string>>, VersionsData>("apps/versions", data);
        }

        /// <summary>
        /// Posts the settings held in the field, so what the agent reports depends on the last
        /// UpdateSettings call; the ping loop calls this on every online cycle.
        /// </summary>
        public Task<AgentInfo> AgentInfo()
        {
            return Post<AgentInfo, AgentSettings>("echo/agentinfo", _currentSettings);
        }

        /// <summary>
        /// The field is replaced before the request, so later AgentInfo calls and reconnect pushes
        /// use these settings even if this POST fails.
        /// </summary>
        public Task<bool> UpdateSettings(AgentSettings settings)
        {
            _currentSettings = settings;
            return Post<bool, AgentSettings>("settings/update", settings);
        }

        /// <summary>
        /// Same cache-update pattern, storing the returned descriptor as AlvrProcess.
        /// </summary>
        public Task<StartProcessResult> StartALVR()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("alvr/start").Result;
                var info = CurrentAgentInfo;
                if (info != null)
                    info.AlvrProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// Returns false both when the agent reports false and when the request fails.
        /// </summary>
        public Task<bool> DeleteCalibrationFile()
        {
            return Get<bool>("echo/deletecalibrationfile");
        }

        public Task<bool> DeleteHubSkinFile()
        {
            return Get<bool>("echo/deletehubskinfile");
        }
        /// <summary>
        /// Same cache-update pattern as StartALVR, applied to the stop result.
        /// </summary>
        public Task<StartProcessResult> StopALVR()
        {
            return Task.Run(() =>
            {
                var res = Get<StartProcessResult>("alvr/stop").Result;
                var info = CurrentAgentInfo;
                if (info != null)
                    info.AlvrProcess = res?.ProcessDescriptor;
                return res;
            });
        }

        /// <summary>
        /// Makes a single attempt; the reply is parsed as object and thrown away, and failures are
        /// only logged.
        /// </summary>
        public async Task RestartAgent()
        {
            await GetWithoutRetry<object>("process/restartagent");
        }

        public async Task RestartMachine()
        {
            await GetWithoutRetry<object>("process/restartmachine");
        }

        public async Task ShutDown()
        {
            await GetWithoutRetry<object>("process/shutdown");
        }

        /// <summary>
        /// Uses the retrying GET, unlike the restart and shutdown calls above.
        /// </summary>
        public async Task PlayHubTransition()
        {
            await Get<object>("audio/play");
        }

        public async Task StopPlayingHubTransition()
        {
            await Get<object>("audio/stop");
        }

        /// <summary>
        /// The cached device is changed locally before the request and is not rolled back if the
        /// agent rejects it or the call fails.
        /// </summary>
        public async Task<bool> UpdateAudioDevice(AudioDeviceInfo device)
        {
            if (CurrentAgentInfo?.MediaInfo != null && device != null)
                CurrentAgentInfo.MediaInfo.CurrentPlaybackDevice = device;
            return await Post<bool, AudioDeviceInfo>("audio/updateaudiodevie", device);
        }

        /// <summary>
        /// Each part is URL-encoded so slashes and colons stay inside one route segment; for
        /// example "C:\Builds" becomes "C%3A%5CBuilds".
        /// </summary>
        public async Task<string> DownloadBuild(string app, string buildUrl, string hash, string ip, string buildPath)
        {
            var app_e = WebUtility.UrlEncode(app);
            var build_url_e = WebUtility.UrlEncode(buildUrl);
            var hash_e = WebUtility.UrlEncode(hash);
            var ip_e = WebUtility.UrlEncode(ip);
            var buildPath_e = WebUtility.UrlEncode(buildPath);
            return await GetWithoutRetry<string>($"echo/downloadbuild/{app_e}/{build_url_e}/{hash_e}/{ip_e}/{buildPath_e}");
        }

        /// <summary>
        /// Computed only from the cached agent info, with no request; for example a first builds
        /// path of "D:\Games" gives root "D:\", and a matching disk value of 53687091200 bytes
        /// gives 50.
        /// </summary>
        public async Task<double> GetFreeSpaceOnDrive()
        {
            var buildsDiskRoot = System.IO.Path.GetPathRoot(_currentSettings.BuildsPaths.FirstOrDefault());
            var diskInfo = CurrentAgentInfo?.HardwareInfo?.HddInfo?.FirstOrDefault(d => d.Name == buildsDiskRoot);
            // No cached info, no hardware data or no disk whose Name equals the root all give 0.
            return (diskInfo?.Value ?? 0) / _bytesInGb;
        }

        /// <summary>
        /// Blocks on .Result inside an async method, so the returned task is already completed.
        /// </summary>
        public async Task<bool> RemoveBuild(string appPath, string buildVersion)
        {
            return Get<bool>($"echo/removebuild/{appPath}/{buildVersion}").Result;
        }

        /// <summary>
        /// Like UpdateAudioDevice, the local cache is changed whatever the agent answers.
        /// </summary>
        public async Task<bool> UpdateCaptureDevice(AudioDeviceInfo device)
        {
            if (CurrentAgentInfo?.MediaInfo != null && device != null)
                CurrentAgentInfo.MediaInfo.CurrentCaptureDevice = device;
            return await Post<bool, AudioDeviceInfo>("audio/updatecapturedevice", device);
        }

        public async Task<bool> StopDownloadBuild()
        {
            return await Get<bool>("echo/downloadbuild/stop");
        }

        /// <summary>
        /// Synchronous; blocks the calling thread for all retry attempts and returns false on
        /// failure.
        /// </summary>
        public bool RestartTracker(string serialNumber)
        {
            return Get<bool>("steamvr/restarttracker/" + serialNumber).Result;
        }

        public bool ShutdownTracker(string serialNumber)
        {
            return Get<bool>("steamvr/shutdowntracker/" + serialNumber).Result;
        }

        /// <summary>
        /// Blocks on a single attempt and returns null if the request or the parsing fails.
        /// </summary>
        public List<GpuProcessInfo.GpuProcessInfo> GetGpuLoadWatcherLogs()
        {
            return GetWithoutRetry<List<GpuProcessInfo.GpuProcessInfo>>("gpuloadwatcher/getlogs").Result;
        }

        public Task<string> BackupManifest(string path)
        {
            return Post<string, string>("echo/backupmanifest", path);
        }

        public Task<bool> UploadManifest(ManifestInfo manifestInfo)
        {
            return Post<bool, ManifestInfo>("echo/uploadmanifest", manifestInfo);
        }


        /// <summary>
        /// Makes a single attempt, so a transient failure returns false at once.
        /// </summary>
        public async Task<bool> SaveTalmetiaGlobalSettings(TalmetiaGlobalSettings talmetiaGlobalSettings)
        {
            return await PostWithoutRetry<bool, TalmetiaGlobalSettings>("settings/saveanvioglobalsettings", talmetiaGlobalSettings);
        }

        /// <summary>
        /// Blocks the caller; false means either that the report is not complete or that the
        /// request failed.
        /// </summary>
        public bool CheckReportCompletion()
        {
            return GetWithoutRetry<bool>("healthcheck/checkreportcompletion/").Result;
        }

        /// <summary>
        /// Blocks the caller and returns null on any failure.
        /// </summary>
        public SystemComponents GetHealthCheckReport()
        {
            return GetWithoutRetry<SystemComponents>("healthcheck/getreport/").Result;
        }

        /// <summary>
        /// The request task is started but not awaited, so the returned task completes before the
        /// agent answers and the result is never read.
        /// </summary>
        public async Task CreateDailyHealthCheck(string role)
        {
            var result = GetWithoutRetry<bool>($"healthcheck/createdailyreport/{role}");
        }

        /// <summary>
        /// Same as CreateDailyHealthCheck but on the non-daily route; the request runs on without
        /// the caller waiting for it.
        /// </summary>
        public async Task CreateHealthCheck(string role)
        {
            var result = GetWithoutRetry<bool>($"healthcheck/createreport/{role}");
        }

        /// <summary>
        /// The outer TResult wrapper is itself the parsed body, and the whole result is null if the
        /// request fails after retries.
        /// </summary>
        public async Task<TResult<List<GameClientInfo>>> GetGameClients(ProcessDescriptor pd)
        {
            return Post<TResult<List<GameClientInfo>>, ProcessDescriptor>("process/getgameclients", pd).Result;
        }

        /// <summary>
        /// A null collection sends a body-less POST, as in PostWithoutRetry.
        /// </summary>
        public async Task<bool> CreateBuildsFolders(IEnumerable<string> rootFolders)
        {
            return await PostWithoutRetry<bool, IEnumerable<string>>("echo/createbuildsfolders", rootFolders);
        }
    }
}
