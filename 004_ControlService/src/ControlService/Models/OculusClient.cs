/*
 * Watches one headset at a given IP and port and drives it over gRPC. StartGrpcClient opens an
 * insecure channel and starts a background loop. Each second the loop pings the device, asks for
 * device info while it answers, and refreshes the battery level and the cached software info from
 * that reply. The Start* and IsPackageActive methods send commands through the same client and
 * need StartGrpcClient to have run first; before that they fail, log the error and return null or
 * false. Dispose cancels the loop and clears every reported value.
 */
using Talmetia.Model;
using Grpc.Core;
using Newtonsoft.Json;
using Serilog;
using Talmetia.Model.Service.V1;
using System.Net.NetworkInformation;
using static Talmetia.Model.Service.V1.TalmetiaService;

namespace ControlService.Models
{
    public class OculusClient : IDisposable
    {
        /// <summary>
        /// Package names used to pick entries out of the installed package list that the device
        /// reports.
        /// </summary>
        private const string VirtualDesktopPackageName = "VirtualDesktop.Android";
        private const string ALVRPackageName = "alvr.client.quest";
        private const int VirtualDesktopPort = 38820;
        /// <summary>
        /// Used both as the pause between polls and as the ping timeout, so one pass of the loop
        /// takes about one to two seconds.
        /// </summary>
        private const int LoopInterval = 1000;
        private const int Timeout = 1000;

        private const string LauncherPackageName = "com.Talmetia.Service";

        /// <summary>
        /// Both stay null until StartGrpcClient runs, and StopGrpcClient sets the client back to
        /// null.
        /// </summary>
        private TalmetiaServiceClientEx? _grpcClient;
        private CancellationTokenSource? _grpcCts;
        private readonly string _ip;
        private readonly int _port;

        /// <summary>
        /// Every log entry is tagged with this class and the current location gid.
        /// </summary>
        private readonly ILogger log = Log.ForContext(typeof(OculusClient))
                                          .ForContext("Location", Startup.CurrentLocationGid);



        public void Dispose()
        {
            StopGrpcClient();
        }

        public OculusClient(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        public bool OculusOnline { get; private set; }
        public long? OculusPing { get; private set; }
        public float? OculusBattery { get; private set; }

        public SoftwareInfo? OculusSoftwareInfo { get; private set; }
        /// <summary>
        /// SingleOrDefault gives null when software info is not loaded yet or the package is
        /// missing, and throws if two packages share the name.
        /// </summary>
        public PackageInfo? VirtualDesktop { get
            {
                return OculusSoftwareInfo?.InstalledPackages?.SingleOrDefault(r => r.Name == VirtualDesktopPackageName);
            } 
        }
        public PackageInfo? ALVR { get
            { 
                return OculusSoftwareInfo?.InstalledPackages?.SingleOrDefault(r=> r.Name == ALVRPackageName);
            } 
        }
        public PackageInfo? LauncherPackage
        {
            get
            {
                return OculusSoftwareInfo?.InstalledPackages?.SingleOrDefault(r => r.Name == LauncherPackageName);
            }
        }
        public string? LauncherPackageVersion
        {
            get => LauncherPackage?.Version;
        }

        /// <summary>
        /// The loop task is discarded, so this returns at once while polling goes on in the
        /// background until _grpcCts is cancelled.
        /// </summary>
        internal void StartGrpcClient()
        {
            try
            {
                _grpcCts = new CancellationTokenSource();
                _grpcClient = new TalmetiaServiceClientEx(new Grpc.Core.Channel($"{_ip}:{_port}", ChannelCredentials.Insecure), Timeout, _grpcCts.Token);
                _ = LoopUpdateOculusQuestState(_grpcCts.Token);
            }catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// The finally block resets the reported state even if cancelling or disposing throws, so
        /// callers see the device as offline.
        /// </summary>
        private void StopGrpcClient()
        {
            try
            {
                _grpcCts?.Cancel();
                _grpcClient?.Dispose();
                _grpcClient = null;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            finally
            {
                OculusOnline = false;
                OculusPing = null;
                OculusSoftwareInfo = null;
                OculusBattery = null;
            }
        }

        /// <summary>
        /// When a ping fails or times out, OculusOnline is false and no gRPC call is made. The null
        /// device info then clears the battery level and the software cache. Cancelling the delay
        /// is swallowed, so the loop ends through the while check.
        /// </summary>
        private async Task LoopUpdateOculusQuestState(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                using (Ping ping = new Ping())
                {
                    var result = await ping.SendPingAsync(_ip, LoopInterval);
                    OculusOnline = result?.Status == IPStatus.Success;
                    OculusPing = OculusOnline ? result?.RoundtripTime : null;
                }
                var di = OculusOnline ? await _grpcClient.GetDeviceInfoAsync() : null;
                await SetDeviceState(di);
                try
                {
                    await Task.Delay(LoopInterval, token);
                }
                catch (OperationCanceledException)
                {

                }
            }
        }

        private async Task SetDeviceState(DeviceInfo? di)
        {
            // Battery is null whenever there is no device info or it carries no level.
            OculusBattery = di?.HardwareInfo?.BatteryLevel is null ? null : (float)di?.HardwareInfo?.BatteryLevel;

            // The full software info is fetched only when the device reports a hash different from
            // the cached object's hash. With no device info, a cached value no longer matches null
            // and is cleared.
            if (OculusSoftwareInfo?.GetHashCode() != di?.SoftwareInfoHash)
            {
                OculusSoftwareInfo = di != null ? await _grpcClient.GetSoftwareInfoAsync() : null;
            }
        }

        public async Task<SoftwareInfo?> StartVdOculus()
        {
            try
            {
                // Waits two seconds and then returns the cached software info that the loop keeps
                // up to date. It returns null on any exception.
                await _grpcClient.StartActivityAsync(VirtualDesktop);
                await Task.Delay(2000);
                return OculusSoftwareInfo;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        public async Task<SoftwareInfo?> StartALVROculus()
        {
            try
            {
                await _grpcClient.StartActivityAsync(ALVR);
                await Task.Delay(2000);
                return OculusSoftwareInfo;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        public async Task<SoftwareInfo?> StartPackageOculus(string packageName)
        {
            try
            {
                // Returns null without calling the device when the package is not in the cached
                // list.
                var package = OculusSoftwareInfo?.InstalledPackages?.SingleOrDefault(r => r.Name == packageName);
                if(package == null)
                {
                    return null;
                }
                await _grpcClient.StartActivityAsync(package);
                await Task.Delay(2000);
                return OculusSoftwareInfo;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }
        public async Task<bool> IsPackageActive(string packageName)
        {
            try
            {
                // The package may be null here and is passed to the device as it is. Any failure
                // yields false.
                var package = OculusSoftwareInfo?.InstalledPackages?.SingleOrDefault(r => r.Name == packageName);
                var response = await _grpcClient.IsPackageActiveAsync(package);
                return response?.IsStarted ?? false;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return false;
        }


        public async Task<SoftwareInfo?> StartHomePackageOculus()
        {
            try
            {
                // Starts whatever package the cached software info names as home.
                await _grpcClient.StartActivityAsync(OculusSoftwareInfo?.HomePackage);
                await Task.Delay(2000);
                return OculusSoftwareInfo;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }
    }
}
