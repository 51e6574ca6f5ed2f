/*
 * Wraps the native OpenVR runtime and the lighthouse and chaperone config files. The constructor
 * preloads the OpenVR library. Init starts a background task that keeps trying to initialize, then
 * starts two 20 ms loops: one replaces TrackedDevices, the other handles runtime events. Other
 * methods merge the two config files into multiverse data and write it back, send haptic pulses,
 * toggle the grid setting, and move the chaperone zero pose and play area. The static Lock
 * serializes device scans, pose lookups, current-universe reads and Shutdown. Shutdown cancels the
 * token source that both loops share, which ends them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valve.VR.Extensions;
using Valve.VR.Model;
using Valve.VR.Properties;

namespace Valve.VR
{
    public class OpenVrApi
    {
        /// <summary>
        /// Used by the constructor so the native OpenVR library is loaded from its resolved path
        /// before any OpenVR call is made.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Created by Init and shared by the init task and both polling loops. Shutdown cancels it,
        /// disposes it and clears it.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Static, so the scans, lookups and shutdown are serialized across every instance of this
        /// class.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Built from a const declared below, which the compiler resolves: 1000 / 50 gives a 20 ms
        /// interval.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(PollIntervalMilis);
        private const int PollsPerSecond = 50;
        private const int PollIntervalMilis = 1000 / PollsPerSecond;
        /// <summary>
        /// Used when no play area is given, which produces a 1 x 1 square centred on the new
        /// origin.
        /// </summary>
        private const float DefaultRoomSize = 1f;

        public OpenVrApi()
        {
            // The handle returned by LoadLibrary is ignored, so a failed load is not detected
            // here.
            var path = OpenVrPathHelper.GetOpenVrApiPath();
            LoadLibrary(path);
        }

        /// <summary>
        /// Set once after initialization succeeds, from device 0. It is set again whenever a
        /// universe-changed event names a valid device.
        /// </summary>
        public ulong? CurrentUniverseId { get; private set; }

        /// <summary>
        /// Returns the later of the two files' UTC write times, or null if reading either time
        /// throws. File.GetLastWriteTimeUtc returns a fixed default time for a missing file instead
        /// of throwing, so a missing file usually still yields a value.
        /// </summary>
        public DateTime? GetMultiverseLastUpdate()
        {
            try
            {
                var lighthouseTime = GetLighthouseDbLastModified();
                var chaperoneTime = GetChaperoneLastModified();
                if (lighthouseTime.HasValue && chaperoneTime.HasValue)
                {
                    // Both values are present here, so Max compares two real times and returns the
                    // later one; on a tie it returns the chaperone time.
                    return Max(lighthouseTime, chaperoneTime);
                }
                return lighthouseTime ?? chaperoneTime;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Replaced with a new list on each poll and never changed in place. It is null before the
        /// first poll, while the runtime is not initialized, and after Shutdown.
        /// </summary>
        public List<TrackedDevice> TrackedDevices { get; private set; }

        /// <summary>
        /// Attempts to move the playarea to encompass both lighthouses. Uses two tracked devices to get offsets.
        /// </summary>
        /// <param name="playArea"></param>
        /// <param name="bounds"></param>
        /// <returns></returns>
        public HmdMatrix34_t? SetZeroPoseAndPlayAreaWithControllers(Vector2? playArea = null, IEnumerable<Vector2> bounds = null)
        {
            try
            {
                // Exactly two controllers are required. With one, three or none, or before the
                // first poll, the method returns null without touching the chaperone.
                var controllers = TrackedDevices?.Where(r => r.Type == ETrackedDeviceClass.Controller).ToArray();
                if (controllers == null || controllers.Length != 2)
                {
                    return null;
                }
                var pose1 = controllers[0].Index.GetDeviceAbsoluteTrackingPose();
                var pose2 = controllers[1].Index.GetDeviceAbsoluteTrackingPose();
                // Averages each matrix entry of the two controller poses, so the new origin sits
                // halfway between them.
                var pose = GetMidpoint(pose1, pose2);
                // The returned pose does not show whether the commit succeeded; the boolean result
                // of this call is discarded.
                SetZeroPoseAndPlayArea(pose, playArea, bounds);
                return pose;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the tracking position from a device given it's serial number.
        /// </summary>
        /// <param name="deviceSerial"></param>
        /// <returns></returns>
        public HmdMatrix34_t? GetDevicePose(string deviceSerial)
        {
            // A null or empty serial makes the lookup return the first connected HMD instead of a
            // specific device.
            return GetDeviceTrackingPose(deviceSerial);
        }

        /// <summary>
        /// Gets multiverse data from the lighthousedb.json and chaperoneinfo.json.
        /// </summary>
        /// <returns></returns>
        public MultiverseData GetMultiverseData()
        {
            // Both files are read fresh on each call, without the lock.
            var lighthouseData = LighthouseDbHelper.FromConfigFile();
            var chaperoneInfo = ChaperoneInfoHelper.FromConfigFile();
            // Only a missing lighthouse database gives null. A missing chaperone file still gives
            // universes, each with a null chaperone part.
            if (lighthouseData == null)
            {
                return null;
            }
            // Pairs each lighthouse universe with the chaperone universe that has the same id.
            // This is not inside a try, so duplicate chaperone ids make SingleOrDefault throw to
            // the caller. The throw happens when ToList runs.
            var universeData = lighthouseData.Universes?.Select(r => new UniverseData(r, chaperoneInfo?.Universes?.SingleOrDefault(o => o?.UniverseId == r.Id)));
            return new MultiverseData
            {
                BaseStationCollection = lighthouseData.BaseStations,
                UniverseCollection = universeData?.ToList()
            };
        }

        /// <summary>
        /// Gets current universe as appared in the list of universes in the lighthousedb.
        /// </summary>
        /// <returns></returns>
        public UniverseData GetCurrentUniverse()
        {
            // Returns null while the runtime is not initialized.
            if (!IsInitialized)
            {
                return null;
            }
            lock (Lock)
            {
                try
                {
                    var lighthouseDb = LighthouseDbHelper.FromConfigFile();
                    var chaperoneInfo = ChaperoneInfoHelper.FromConfigFile();
                    // Reads the live universe id of device index 0 from the runtime, rather than
                    // using the cached CurrentUniverseId.
                    var universeId = TrackedDeviceExtension.GetUniverseId(0);
                    // An id of 0 is treated the same as no universe.
                    if (universeId == null || universeId == 0)
                    {
                        return null;
                    }
                    // Either half may be null if the id is absent from its file. Duplicate ids
                    // throw and are caught below, which returns null.
                    return new UniverseData
                    {
                        LighthouseUniverse = lighthouseDb?.Universes?.SingleOrDefault(r => r.Id == universeId),
                        ChaperoneUniverse = chaperoneInfo?.Universes?.SingleOrDefault(r => r.UniverseId == universeId),
                    };
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Has no lock and no catch. It returns null when the lighthouse database cannot be read.
        /// </summary>
        public List<LighthouseDbBaseStation> GetBaseStations()
        {
            var lighthouseDb = LighthouseDbHelper.FromConfigFile();
            return lighthouseDb?.BaseStations;
        }

        /// <summary>
        /// Sets multiverse data to the lighthousedb.json and chaperone.json files.
        /// </summary>
        /// <param name="multiverse"></param>
        /// <returns></returns>
        public bool SetMultiverseData(MultiverseData multiverse)
        {
            try
            {
                // The existing database is read only to keep its Objects and Revision. Revision
                // falls back to 1 when there is no file.
                var lighthouseDb = LighthouseDbHelper.FromConfigFile();
                if (multiverse == null)
                {
                    // Caught below, so a null argument gives false instead of an exception.
                    throw new ArgumentNullException(nameof(multiverse));
                }
                // Both files are built from the same UniverseCollection in the same order. A null
                // collection throws before anything is written. If the chaperone write fails, the
                // lighthouse file has already been replaced, and the method still returns false.
                var newLighthouseDb = new LighthouseDb
                {
                    Universes = multiverse.UniverseCollection.Select(r => r.LighthouseUniverse).ToList(),
                    Objects = lighthouseDb?.Objects,
                    Revision = lighthouseDb?.Revision ?? 1,

                    BaseStations = multiverse.BaseStationCollection
                };
                LighthouseDbHelper.ToConfigFile(newLighthouseDb);
                var chaperoneInfo = new ChaperoneInfo
                {
                    Universes = multiverse.UniverseCollection.Select(r => r.ChaperoneUniverse).ToList()
                };
                ChaperoneInfoHelper.ToConfigFile(chaperoneInfo);
                if (IsInitialized)
                {
                    // Makes a running runtime load the files just written. This is skipped when
                    // the runtime is not initialized.
                    OpenVR.ChaperoneSetup.ReloadFromDisk(EChaperoneConfigFile.Live);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void TriggerHaptic(string serialNumber)
        {
            if (!IsInitialized)
            {
                return;
            }
            // Looks the device up in the cached list, so it must have appeared in the latest poll.
            // Two devices with the same serial make SingleOrDefault throw to the caller.
            var device = TrackedDevices?.SingleOrDefault(r => r.SerialNumber == serialNumber);
            if (device == null)
            {
                return;
            }
            // The async lambda is started and not awaited, so the method returns at once while the
            // pulses run in the background.
            Task.Factory.StartNew(async () =>
            {
                // Sends 25 pulses of 3000 microseconds on axis 0, one every 20 ms, which lasts
                // about half a second.
                for (var i = 0f; i < 25; i++)
                {
                    OpenVR.System?.TriggerHapticPulse(device.Index, 0, 3000);
                    await Task.Delay(PollIntervalMilis);
                }

            });
        }

        /// <summary>
        /// Sets base station/station area grid to visible.
        /// </summary>
        /// <returns></returns>
        public bool EnableGrid()
        {
            // Writes the steamvr gridColor setting. This method and DisableGrid differ only in the
            // value they write. Each returns true only when the settings call reports no error.
            var error = EVRSettingsError.None;
            OpenVR.Settings.SetString("steamvr", "gridColor", "#FF0000FF", ref error);
            return error == EVRSettingsError.None;
        }

        /// <summary>
        /// Sets base station/station area grid to invisible.
        /// </summary>
        /// <returns></returns>
        public bool DisableGrid()
        {
            var error = EVRSettingsError.None;
            OpenVR.Settings.SetString("steamvr", "gridColor", "#00000000", ref error);
            return error == EVRSettingsError.None;
        }

        /// <summary>
        /// Deletes both config files and skips any that are missing, so it returns true even when
        /// neither existed. If the second delete throws, the first file is already gone and the
        /// result is false.
        /// </summary>
        public bool ResetMultiverse()
        {
            try
            {
                var lighthouseDbFilePath = OpenVrPathHelper.GetLighthouseDbPath();
                if (File.Exists(lighthouseDbFilePath))
                {
                    File.Delete(lighthouseDbFilePath);
                }
                var chaperoneInfoFilePath = OpenVrPathHelper.GetChaperoneInfoPath();
                if (File.Exists(chaperoneInfoFilePath))
                {
                    File.Delete(chaperoneInfoFilePath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Restores multiverse/lighthouse data from given filepath.
        /// </summary>
        /// <param name="sourceFileName"></param>
        [Obsolete]
        public void RestoreLighthouseDb(string sourceFileName)
        {
            // A null, empty or missing source returns silently. Any copy failure is swallowed, and
            // the runtime is not asked to reload.
            try
            {
                if (string.IsNullOrEmpty(sourceFileName))
                {
                    return;
                }
                if (!File.Exists(sourceFileName))
                {
                    return;
                }
                var lighthouseDbFile = OpenVrPathHelper.GetLighthouseDbPath();
                // Overwrites the current lighthouse database without a prompt.
                File.Copy(sourceFileName, lighthouseDbFile, true);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Backs up the lighthouse/multiverse data to the given filepath.
        /// </summary>
        /// <param name="destFileName"></param>
        [Obsolete]
        public void BackupLighthouseDb(string destFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(destFileName))
                {
                    return;
                }
                var sourceFileLocation = OpenVrPathHelper.GetLighthouseDbPath();
                // Returns silently when there is no database to back up.
                if (string.IsNullOrEmpty(sourceFileLocation) || !File.Exists(sourceFileLocation))
                {
                    return;
                }
                var directory = Path.GetDirectoryName(destFileName);
                // Creates the destination folder first so the copy can target a new path.
                Directory.CreateDirectory(directory);
                File.Copy(sourceFileLocation, destFileName, true);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Sets environment variables for OpenVR paths.
        /// </summary>
        [Obsolete]
        public void SetEnvironmentVariables()
        {
            // Has no catch, so a failure to set a machine-level variable, which needs elevated
            // rights, reaches the caller.
            var steamDir = SteamPathHelper.GetSteamInstallLocation();
            if (string.IsNullOrEmpty(steamDir))
            {
                return;
            }
            var steamVrDir = Path.Combine(steamDir, @"steamapps\common\SteamVR");
            var vrClientFile = Path.Combine(steamVrDir, @"bin\vrclient.dll");
            // Whether vrclient.dll exists decides between setting all three variables and clearing
            // them. Passing null removes a variable.
            if (File.Exists(vrClientFile))
            {
                var openVrConfigDir = Path.Combine(steamDir, "config");
                var openVrLogDir = Path.Combine(steamDir, "logs");
                Environment.SetEnvironmentVariable(Const.Default.VrOverrideVariable, steamVrDir, EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable(Const.Default.VrConfigPathVariable, openVrConfigDir, EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable(Const.Default.VrLogPathVariable, openVrLogDir, EnvironmentVariableTarget.Machine);
            }
            else
            {
                Environment.SetEnvironmentVariable(Const.Default.VrConfigPathVariable, null, EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable(Const.Default.VrLogPathVariable, null, EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable(Const.Default.VrOverrideVariable, null, EnvironmentVariableTarget.Machine);
            }
        }

        /// <summary>
        /// Attempts to write a new openvrpath.vrpath based on installed steam location.
        /// </summary>
        [Obsolete]
        public void SetOpenVrPaths()
        {
            // Only writes the paths file when none exists, so an existing file is never
            // overwritten. The JSON is written as ASCII.
            try
            {
                var steamDir = SteamPathHelper.GetSteamInstallLocation();
                if (string.IsNullOrEmpty(steamDir))
                {
                    return;
                }
                var openVrPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "openvr", "openvrpaths.vrpath");
                if (File.Exists(openVrPath))
                {
                    return;
                }
                var openVrDir = Path.GetDirectoryName(openVrPath);
                Directory.CreateDirectory(openVrDir);
                var config = new OpenVrConfig(steamDir);
                var jsonString = JsonConvert.SerializeObject(config);
                File.WriteAllText(openVrPath, jsonString, Encoding.ASCII);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Shuts down and clean up the OpenVR api.
        /// </summary>
        public void Shutdown()
        {
            if (IsInitialized)
            {
                Console.WriteLine();
            }

            // Holding the lock keeps shutdown from interleaving with a device scan or pose lookup.
            // Monitor locks are reentrant, so calling Shutdown from ProcessEvent on the poll
            // thread does not deadlock.
            lock (Lock)
            {
                // Cancelling stops the init retry wait and both polling loops at their next check.
                _cts?.Cancel();
                _cts?.Dispose();
                _cts = null;
                if (IsInitialized) OpenVR.Shutdown();
                TrackedDevices = null;
            }
        }

        /// <summary>
        /// Inits the OpenVR API.
        /// </summary>
        public void Init()
        {
            // The token is captured by the init task and passed to both loops, so cancelling _cts
            // stops all of them.
            _cts = new CancellationTokenSource();
            Task.Factory.StartNew(() => InitInternal(_cts.Token), _cts.Token);
        }

        private async Task InitInternal(CancellationToken token)
        {
            var error = EVRInitError.None;
            // Initializes as a background application. Later errors are retried in the loop below.
            OpenVR.Init(ref error, EVRApplicationType.VRApplication_Background);
            // Breaks on success. Otherwise it logs the error in red, calls Init again unless the
            // error is HmdNotFound, and waits one second. If cancellation ends the loop, execution
            // still falls through and starts the loops, which exit at once because the token is
            // already cancelled.
            while (!token.IsCancellationRequested)
            {
                if (error == EVRInitError.None)
                {
                    break;
                }
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"[OpenVR] initialized with error {error}");
                if (error != EVRInitError.Init_HmdNotFound)
                    OpenVR.Init(ref error, EVRApplicationType.VRApplication_Background);
                try
                {
                    await Task.Delay(1000, token);
                }
                catch (OperationCanceledException)
                {
                    // ignored
                }
            }

            // Caches the universe of device 0 once, before event polling starts updating it.
            CurrentUniverseId = TrackedDeviceExtension.GetUniverseId(0);
            // ReSharper disable once MethodSupportsCancellation
            Task.Factory.StartNew(() => TrackedDeviceStateUpdate(PollInterval, token), token);
            // ReSharper disable once MethodSupportsCancellation
            Task.Factory.StartNew(() => PollEvents(PollInterval, token), token).Dispose();
        }

        /// <summary>
        /// Scans all 64 device slots under the lock and returns a new list. The list is empty when
        /// nothing is connected, and null before initialization.
        /// </summary>
        private static List<TrackedDevice> GetTrackedDevices()
        {
            if (!IsInitialized)
            {
                return null;
            }
            var devices = new List<TrackedDevice>();
            lock (Lock)
            {
                for (uint deviceIndex = 0; deviceIndex < 64; deviceIndex++)
                {
                    var trackedDevice = GetTrackedDevice(deviceIndex);
                    if (trackedDevice != null) devices.Add(trackedDevice);
                }
            }
            return devices;
        }

        private static TrackedDevice GetTrackedDevice(uint index)
        {
            if (!IsInitialized)
            {
                return null;
            }
            // Any exception while reading one device's properties returns null for that device
            // only, so the scan continues past it.
            try
            {
                if (!OpenVR.System.IsTrackedDeviceConnected(index))
                {
                    return null;
                }
                // A connected slot reporting the Invalid class is skipped.
                var deviceClass = TrackedDeviceExtension.GetType(index);
                if (deviceClass == ETrackedDeviceClass.Invalid)
                {
                    return null;
                }
                var device = new TrackedDevice
                {
                    Index = index,
                    Type = deviceClass,
                    SerialNumber = index.GetDeviceSerialNumber(),
                    DongleSerialNumber = index.GetDongleSerialNumber(),
                    BatteryValue = index.GetBatteryValue(),
                    IsCharging = index.IsCharging(),
                    IsTracked = index.IsTracked()
                };
                return device;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the pose of the first matching device in index order, or null if none matches or
        /// the runtime is not initialized. An exception at one index skips that index.
        /// </summary>
        private HmdMatrix34_t? GetDeviceTrackingPose(string serialNumber = null)
        {
            if (!IsInitialized)
            {
                return null;
            }
            lock (Lock)
            {
                for (uint index = 0; index < 64; index++)
                {
                    try
                    {
                        if (!OpenVR.System.IsTrackedDeviceConnected(index))
                        {
                            continue;
                        }
                        // Without a serial, only an HMD matches. With a serial, the device's
                        // serial must equal it exactly.
                        if (string.IsNullOrEmpty(serialNumber))
                        {
                            if (OpenVR.System.GetTrackedDeviceClass(index) != ETrackedDeviceClass.HMD)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            var deviceSerial = index.GetDeviceSerialNumber();
                            if (deviceSerial != serialNumber)
                            {
                                continue;
                            }
                        }
                        var pose = index.GetDeviceAbsoluteTrackingPose();
                        return pose;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets tracking space to RawAndUncalibrated and moves the origin (0,0,0) to given matrix position.
        /// </summary>
        /// <param name="pose"></param>
        /// <param name="playArea"></param>
        /// <param name="bounds"></param>
        public static bool SetZeroPoseAndPlayArea(HmdMatrix34_t pose, Vector2? playArea = null, IEnumerable<Vector2> bounds = null)
        {
            try
            {
                // Switches to the raw, uncalibrated space so the given pose is read as a raw
                // tracking pose. The zero poses, size and perimeter are set on the working copy,
                // and only CommitWorkingCopy applies them to the live config.
                OpenVR.Compositor.SetTrackingSpace(ETrackingUniverseOrigin.TrackingUniverseRawAndUncalibrated);
                OpenVR.ChaperoneSetup.SetWorkingSeatedZeroPoseToRawTrackingPose(ref pose);
                OpenVR.ChaperoneSetup.SetWorkingStandingZeroPoseToRawTrackingPose(ref pose);
                if (!playArea.HasValue)
                {
                    playArea = new Vector2(DefaultRoomSize, DefaultRoomSize);
                }
                HmdVector2_t[] coords;
                // Without explicit bounds, the perimeter is a rectangle centred on the origin. For
                // example, a 2 x 3 area gives corners (-1,-1.5), (-1,1.5), (1,1.5) and (1,-1.5).
                if (bounds == null)
                {
                    var xBy2 = playArea.Value.X / 2;
                    var yBy2 = playArea.Value.Y / 2;
                    coords = new[]
                    {
                        new HmdVector2_t {v0 = -xBy2, v1 = -yBy2},
                        new HmdVector2_t {v0 = -xBy2, v1 = yBy2},
                        new HmdVector2_t {v0 = xBy2, v1 = yBy2},
                        new HmdVector2_t {v0 = xBy2, v1 = -yBy2},
                    };
                }
                else
                {
                    // Custom bounds are used as given for the perimeter, while the size still
                    // comes from playArea, which defaults to 1 x 1.
                    coords = bounds.Select(r => new HmdVector2_t {v0 = r.X, v1 = r.Y}).ToArray();
                }
                OpenVR.ChaperoneSetup.SetWorkingPlayAreaSize(playArea.Value.X, playArea.Value.Y);
                OpenVR.ChaperoneSetup.SetWorkingPerimeter(coords);
                // Returns the commit result. Any exception from the calls above returns false.
                var result = OpenVR.ChaperoneSetup.CommitWorkingCopy(EChaperoneConfigFile.Live);
                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Averages each entry separately. For example, translation entries m3 of 1.0 and 3.0 give
        /// 2.0. The rotation entries are averaged the same way.
        /// </summary>
        private static HmdMatrix34_t GetMidpoint(HmdMatrix34_t p1, HmdMatrix34_t p2)
        {
            return new HmdMatrix34_t
            {
                m0 = (p1.m0 + p2.m0) / 2,
                m1 = (p1.m1 + p2.m1) / 2,
                m2 = (p1.m2 + p2.m2) / 2,
                m3 = (p1.m3 + p2.m3) / 2,
                m4 = (p1.m4 + p2.m4) / 2,
                m5 = (p1.m5 + p2.m5) / 2,
                m6 = (p1.m6 + p2.m6) / 2,
                m7 = (p1.m7 + p2.m7) / 2,
                m8 = (p1.m8 + p2.m8) / 2,
                m9 = (p1.m9 + p2.m9) / 2,
                m10 = (p1.m10 + p2.m10) / 2,
                m11 = (p1.m11 + p2.m11) / 2,
            };
        }

        /// <summary>
        /// Waits first, then scans. A cancelled delay is swallowed, and continue sends control back
        /// to the loop condition, which then ends the loop.
        /// </summary>
        private async Task TrackedDeviceStateUpdate(TimeSpan period, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(period, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // ignored
                    // already canceled
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    // cancelled, break
                    continue;
                }
                try
                {
                    // The new list replaces the old one in a single assignment, so readers see
                    // either the old list or the new one.
                    TrackedDevices = GetTrackedDevices();
                }
                catch
                {
                    // ignored   
                }
            }
        }

        /// <summary>
        /// The event struct and its marshalled size are set up once and reused for every native
        /// poll.
        /// </summary>
        private async Task PollEvents(TimeSpan period, CancellationToken token)
        {
            var vrEvent = new VREvent_t();
            var size = (uint)Marshal.SizeOf(vrEvent);
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(period, token);
                }
                catch (OperationCanceledException)
                {
                    // ignored
                    // already canceled
                }
                if (token.IsCancellationRequested)
                {
                    // cancelled, break
                    continue;
                }
                try
                {
                    // Only one event is taken per 20 ms tick, so at most 50 events a second are
                    // handled.
                    if (!OpenVR.System.PollNextEvent(ref vrEvent, size))
                    {
                        continue;
                    }
                    ProcessEvent(vrEvent);
                }
                catch
                {
                    // ignored   
                }
            }
        }

        /// <summary>
        /// Runs on the event-polling task.
        /// </summary>
        private void ProcessEvent(VREvent_t vrEvent)
        {
            switch ((EVREventType)vrEvent.eventType)
            {
                // Acknowledges the quit, then shuts down. Shutdown cancels the shared token, which
                // ends this polling loop.
                case EVREventType.VREvent_Quit:
                    OpenVR.System?.AcknowledgeQuit_Exiting();
                    Shutdown();
                    break;
                case EVREventType.VREvent_ChaperoneUniverseHasChanged:
                    // ignore messages without origin
                    if (vrEvent.trackedDeviceIndex == OpenVR.k_unTrackedDeviceIndexInvalid) return;
                    // save current universe id
                    CurrentUniverseId = vrEvent.trackedDeviceIndex.GetUniverseId();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Static and based only on OpenVR.System being non-null, so every instance sees the same
        /// state.
        /// </summary>
        private static bool IsInitialized => OpenVR.System != null;

        private static DateTime? GetLighthouseDbLastModified()
        {
            try
            {
                var filePath = OpenVrPathHelper.GetLighthouseDbPath();
                return File.GetLastWriteTimeUtc(filePath);
            }
            catch
            {
                return null;
            }
        }

        private static DateTime? GetChaperoneLastModified()
        {
            try
            {
                var filePath = OpenVrPathHelper.GetChaperoneInfoPath();
                return File.GetLastWriteTimeUtc(filePath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns first only when it is strictly greater, so ties return second. For nullable
        /// values, Comparer treats null as lower than any value.
        /// </summary>
        private static T Max<T>(T first, T second)
        {
            return Comparer<T>.Default.Compare(first, second) > 0 ? first : second;
        }
    }
}
