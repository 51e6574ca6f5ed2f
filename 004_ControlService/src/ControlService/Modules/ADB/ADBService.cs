/*
 * Drives one Android headset over adb. It finds the adb executable from the stored settings,
 * starts the adb server, and watches for devices connecting, disconnecting and changing. Every
 * device operation goes through GetDevice, which takes the first device adb reports, and most go
 * through ExecuteShellCommand, whose literal "error" result marks a missing device or a call that
 * threw. The connect handler registers the headset with DispatchService, then raises events
 * carrying a WebSocketMessage whose body is a fresh DeviceInfo snapshot built by GetDeviceInfo
 * from several shell queries. The ADBOperations map and ADBOperationResult are shared state
 * reported in each snapshot, so long operations put a label on the serial and remove it
 * afterwards, raising DeviceUpdated around each change. The client, monitor and sync calls all
 * talk to the adb server on loopback port 5037, which StartADBServer launches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SharpAdbClient;
using SharpAdbClient.DeviceCommands;
using ControlService.Modules.WebSocket;
using Microsoft.EntityFrameworkCore;
using ControlService.DataBaseContext;
using Newtonsoft.Json;
using System.IO;
using HTTPProtorol.Models.Config;
using ControlService.Models.Settings;
using ControlService.Models.ADB;
using ControlService.Models;
using Serilog;
using ControlService.Modules.HMDDispatch;
using HTTPProtorol.Extensions;
using System.Threading;

namespace ControlService.Modules.ADB
{
    public class ADBService
    {
        /// <summary>
        /// Joined onto the settings folder by GetAdbExePath to give the full path that CheckAdb
        /// tests and that is passed to the server start.
        /// </summary>
        private readonly string _aDBExe = "adb.exe";
        public readonly string ADBZipName = "adb.zip";

        private DispatchService _dispatchService;
        /// <summary>
        /// Device-side location of the settings JSON. CheckTalmetiaConfig reads it with ls and cat,
        /// and UploadCfgFile pushes a newly built copy to it.
        /// </summary>
        private string _cfgPath = @"/sdcard/UE4Game/TalmetiaGlobalSettings.json";

        /// <summary>
        /// Handed to every DeviceInfo snapshot. It starts as an empty ADBResult and is set to null
        /// when a device disconnects, so consumers of the snapshot must accept null.
        /// </summary>
        public ADBResult ADBOperationResult = new ADBResult();
        /// <summary>
        /// Maps a device serial to the label of the operation running on it, and GetDeviceInfo
        /// reports that label. A missing key means no operation. Dictionary.Add throws on a
        /// duplicate serial, so AddADBOperation fails if a label is already present, while
        /// InstallApplication checks first.
        /// </summary>
        public Dictionary<string, string> ADBOperations = new Dictionary<string, string>();

        public ADBService(DispatchService dispatchService)
        {
            _dispatchService = dispatchService;
        }

        /// <summary>
        /// Every log entry carries the location gid that Startup holds when this instance is
        /// created.
        /// </summary>
        private readonly ILogger log = Log.ForContext(typeof(ADBService)).ForContext("Location", Startup.CurrentLocationGid);

        /// <summary>
        /// Check adb file exist
        /// </summary>
        public bool CheckAdb()
        {
            log.Information("Check adb");
            string aDBPath = GetAdbExePath();

            log.Information("ADB " + aDBPath);

            // Only the file's existence is tested. The path is rebuilt from the settings row on
            // every call, so a changed AndroidDebugToolPath takes effect at once.
            if (System.IO.File.Exists(aDBPath))
            {
                log.Information($"{aDBPath} exist");
                return true;
            }

            log.Information($"{aDBPath} not exist");

            return false;
        }

        /// <summary>
        /// Get path for adb folder
        /// </summary>
        /// <returns></returns>
        public string GetAdbFolder()
        {
            using (DataContext dataContext = Startup.dataContext)
            {
                // Only the first settings row is read. A null path, but not an empty one, is
                // replaced by the Settings.GetADBPath default, saved and read back, so later calls
                // find it stored.
                string aDBPath = dataContext.SettingsItems.FirstOrDefault().AndroidDebugToolPath;
                if (aDBPath == null)
                {
                    dataContext.SettingsItems.FirstOrDefault().AndroidDebugToolPath = Settings.GetADBPath;
                    dataContext.SaveChanges();
                    aDBPath = dataContext.SettingsItems.FirstOrDefault().AndroidDebugToolPath;
                }
                return aDBPath;
            }
        }

        /// <summary>
        /// Get path to adb
        /// </summary>
        /// <returns></returns>
        private string GetAdbExePath()
        {
            var folder = GetAdbFolder();
            // Path.Combine adds a separator only when the folder lacks one: folder C:\tools\adb
            // gives C:\tools\adb\adb.exe.
            var fullPath = Path.Combine(folder, _aDBExe);
            return fullPath;
        }

        /// <summary>
        /// Start adb process
        /// </summary>
        /// <returns></returns>
        public bool StartADBServer()
        {
            AdbServer server = new AdbServer();
            try
            {
                // false is passed as the library's restart flag. The StartServerResult is not
                // examined. Any exception, such as a missing executable, is logged and reported as
                // false.
                StartServerResult result = server.StartServer(GetAdbExePath(), false);
                // Monitoring starts only after the server start succeeds. Each successful call
                // subscribes a new monitor, so calling this twice delivers every device event
                // twice.
                SubscribeOnDeviceUpdate();
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Start monitoring device connection/disconnection
        /// </summary>
        public void SubscribeOnDeviceUpdate()
        {
            // The monitor connects to the adb server at loopback port 5037, the standard adb
            // server port. It lives only in a local variable, so nothing in this class can stop it
            // later.
            DeviceMonitor monitor = new DeviceMonitor(new AdbSocket(new IPEndPoint(IPAddress.Loopback, 5037)), null);
            monitor.DeviceConnected += OnDeviceConnected;
            monitor.DeviceDisconnected += OnDeviceDisconnected;
            monitor.DeviceChanged += OnDeviceChanged;
            monitor.Start();
        }


        /// <summary>
        /// DeviceUpdated, DeviceConnected and DeviceDisconnected are raised with a WebSocketMessage
        /// as the EventArgs argument. Its Type tells listeners which notification it is, and its
        /// Body is a DeviceInfo snapshot that is null when the device cannot be read.
        /// </summary>
        public event EventHandler DeviceUpdated;
        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;
        public event EventHandler ADBOperationCompleted;
        /// <summary>
        /// Device connected event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceConnected(object sender, DeviceDataEventArgs e)
        {
            // Registration runs before any event is raised. Each event below builds its own
            // DeviceInfo, so one connect triggers several full rounds of shell queries.
            RegisterHMD(e.Device);

            DeviceConnected?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceConnected }); ;
            DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });

            //Check config
            if (!CheckTalmetiaConfig(e?.Device?.Serial))
            {
                // This second DeviceConnected event, of type ADBDeviceConfigNotCompare, follows
                // when the headset has no binding or when its settings file is missing, unreadable
                // or different from the one built from the database.
                DeviceConnected?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceConfigNotCompare });
            }
        }

        /// <summary>
        /// Register HMD with playground
        /// </summary>
        /// <param name="device"></param>
        private void RegisterHMD(DeviceData device)
        {
            // For a known serial only LastTimeSeen is refreshed. An unknown serial is handed to
            // DispatchService, bound to the playground of the current location. If that location
            // has no playground, nothing happens.
            using (DataContext dataContext = Startup.dataContext)
            {
                //first check hmd registered playground
                var savedDevice = dataContext.HMDBindList.FirstOrDefault(h => h.HMDSerial == device.Serial);
                //if device found set seen now and quit
                if (savedDevice != null)
                {
                    savedDevice.LastTimeSeen = DateTime.Now;
                    dataContext.SaveChanges();
                    return;
                }
                //if device not found find playground current gid
                Playground playground = dataContext.Playgrounds.FirstOrDefault(p => p.LocationItem.Gid == Startup.CurrentLocationGid);
                //if not found quit
                if (playground == null)
                {
                    return;
                }
                //if found add device sess id and playground to dictionary
                HashSet<int> playgroundsIds = new HashSet<int>();
                // The set holds one gid: the playground whose location gid equals
                // Startup.CurrentLocationGid, with FirstOrDefault picking one if several match.
                playgroundsIds.Add(playground.Gid);
                // The serial is passed in both the first and fourth positions, together with a new
                // Guid and Guid.Empty, both as strings.
                _dispatchService.Add(device.Serial, Guid.NewGuid().ToString(), Guid.Empty.ToString(), device.Serial, playgroundsIds);
                // Blocks the calling thread for one second, which delays the connect events that
                // OnDeviceConnected raises next.
                Task.Delay(1000).Wait();
            }
        }

        /// <summary>
        /// Check talmetia config on device
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public bool CheckTalmetiaConfig(string serial)
        {
            using (DataContext context = Startup.dataContext)
            {
                // Every failure along the chain gives false: no binding for the serial, no file,
                // unparseable JSON, or a mismatch.
                var savedDevice = context.HMDBindList.FirstOrDefault(h => h.HMDSerial == serial);
                if (savedDevice == null)
                {
                    return false;
                }
                //if cfg not exist upload new config
                string fileExist = ExecuteShellCommand($"ls {_cfgPath}");
                // ls prints this text when the file is absent. With no device attached, the
                // sentinel "error" passes this test instead. cat then also returns "error",
                // parsing that text throws, and the catch turns it into false.
                if (fileExist.Contains("No such file or directory"))
                {
                    return false;
                }
                string cfgJson = ExecuteShellCommand($"cat {_cfgPath}");
                if (cfgJson == null)
                {
                    return false;
                }
                try
                {
                    TalmetiaGlobalSettings hmdCfg = JsonConvert.DeserializeObject<TalmetiaGlobalSettings>(cfgJson);
                    if (hmdCfg == null)
                    {
                        return false;
                    }
                    // The token comes from the binding's first playground gid. An empty string
                    // comes back when no playground is found, and the expected settings then carry
                    // an empty token.
                    string plgToken = GetPlgToken(savedDevice);

                    string localMm = string.Empty;
                    // MMLocalUrl is included only when EnableLocalMM is set, and is otherwise an
                    // empty string. UploadCfgFile builds its file from the same three inputs, so
                    // both methods agree on what the expected file holds.
                    MaMaSettings maMaSettings = context.SettingsItems.FirstOrDefault().MaMaSettings;
                    if (maMaSettings.EnableLocalMM)
                    {
                        localMm = maMaSettings.MMLocalUrl;
                    }
                    var genCfg = new TalmetiaGlobalSettings(savedDevice.HMD, plgToken, localMm);
                    if (!hmdCfg.Equals(genCfg))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Get playground token by playground gid for the hmd
        /// </summary>
        /// <param name="hmd"></param>
        /// <returns></returns>
        private string GetPlgToken(HMDtoAgentBind hmd)
        {
            using (DataContext dataContext = Startup.dataContext)
            {
                var plgs = dataContext.Playgrounds;
                // Only the first gid in PlaygroundsGids is looked up. The null-conditional turns a
                // missing playground into a null token, which is logged with the HMD name and
                // returned as an empty string.
                var plg = plgs.FirstOrDefault(p => p.Gid == hmd.PlaygroundsGids.FirstOrDefault())?.Token;
                if (plg == null)
                {
                    log.Error($"Playgrounds for {hmd.Name} not found");
                    return string.Empty;
                }
                return plg;
            }
        }

        /// <summary>
        /// Upload cfg file contains token for talmetia for specified serial
        /// </summary>
        /// <param name="serial"></param>
        public bool UploadCfgFile(string serial)
        {
            using (DataContext dataContext = Startup.dataContext)
            {
                //check if serial contains in conection list
                var savedDevice = dataContext.HMDBindList.FirstOrDefault(h => h.HMDSerial == serial);
                // Headsets without a binding get no file, and the method returns false.
                if (savedDevice == null)
                {
                    return false;
                }
                //check client bind
                var plg = GetPlgToken(savedDevice);

                //check if mm need
                string localMm = string.Empty;
                MaMaSettings maMaSettings = dataContext.SettingsItems.FirstOrDefault().MaMaSettings;
                if (maMaSettings.EnableLocalMM)
                {
                    localMm = maMaSettings.MMLocalUrl;
                }
                //create cfg
                TalmetiaGlobalSettings cfg = new TalmetiaGlobalSettings(savedDevice.HMD, plg, localMm);

                // The file is staged as cfg.json in the process working directory, overwriting any
                // earlier copy, and deleted after the push.
                string cfgPath = Path.Combine(Directory.GetCurrentDirectory(), "cfg.json");

                using (StreamWriter writer = new StreamWriter(cfgPath))
                {
                    // Written indented. CheckTalmetiaConfig parses the file rather than comparing
                    // text, so layout does not affect that check.
                    writer.WriteLine(JsonConvert.SerializeObject(cfg, Formatting.Indented));
                }

                // The push goes to the first device adb reports, found independently of the serial
                // argument.
                DeviceData deviceData = GetDevice();

                try
                {
                    UploadFile(cfgPath, _cfgPath, deviceData);
                    File.Delete(cfgPath);
                    // Listeners get a new snapshot, so its config-match flag reflects the uploaded
                    // file.
                    DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Device disconnected event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceDisconnected(object sender, DeviceDataEventArgs e)
        {
            // After this, snapshots carry a null result until something assigns ADBOperationResult
            // again.
            ADBOperationResult = null;
            DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
            DeviceDisconnected?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceDisconnected });
        }

        /// <summary>
        /// Device event event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceChanged(object sender, DeviceDataEventArgs e)
        {
            DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
        }

        /// <summary>
        /// Get connected device
        /// </summary>
        /// <returns></returns>
        public DeviceData GetDevice()
        {
            // Returns null when adb lists no device. With several devices attached, every method
            // here that calls GetDevice works on the first one only.
            AdbClient adbClient = new AdbClient();
            return adbClient.GetDevices().FirstOrDefault();
        }

        public string ParseACPowered(string input)
        {
            // Captures the rest of the line after the label, since . stops at a newline. "AC
            // powered: true" gives "true". A missing label, as in the "error" text, gives null.
            string pattern = @"AC powered:\s+(.+)";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(input);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return null;
        }
        public string ParseLevel(string input)
        {
            // The first "level:" followed by digits wins: "level: 85" gives "85". The value is
            // returned as text, not a number, and is null when nothing matches.
            string pattern = @"level:\s+(\d+)";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(input);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return null;
        }

        /// <summary>
        /// Get device baterry info
        /// </summary>
        /// <returns></returns>
        public ADBBatteryInfo GetBatteryInfo()
        {
            // One dumpsys call feeds both parsers, and either value can be null inside the
            // ADBBatteryInfo.
            string result = ExecuteShellCommand("dumpsys battery");
            return new ADBBatteryInfo(ParseLevel(result), ParseACPowered(result));
        }

        public string GetIpAddress()
        {
            var output = ExecuteShellCommand("ip addr show wlan0");
            var regex = new Regex(@"inet (\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})");
            var match = regex.Match(output);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return null;
        }

        /// <summary>
        /// Disable proximity seonsor
        /// </summary>
        /// <returns></returns>
        public bool DisableProximitySensor()
        {
            // Success is judged only by the "error" sentinel, so any text the broadcast prints,
            // even a failure message, counts as success.
            string result = ExecuteShellCommand("am broadcast -a com.oculus.vrpowermanager.prox_close");
            if (result == "error")
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Enable proximity seonsor
        /// </summary>
        /// <returns></returns>
        public bool EnableProximitySensor()
        {
            // Same rule as DisableProximitySensor: only the "error" sentinel gives false.
            string result = ExecuteShellCommand("am broadcast -a com.oculus.vrpowermanager.automation_disable");
            if (result == "error")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Execute an ADB shell command
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public string ExecuteShellCommand(string command)
        {
            // Each call opens a new client and looks up the device again. The literal "error" is
            // returned both when no device is attached and when the command throws, so callers
            // cannot tell the two apart.
            AdbClient client = new AdbClient();

            var receiver = new ConsoleOutputReceiver();
            DeviceData device = GetDevice();

            if (device == null)
            {
                return "error";
            }

            try
            {
                client.ExecuteShellCommand(device, command, receiver);
            }
            catch
            {
                return "error";
            }

            // Otherwise the collected console output is returned. It is empty for commands that
            // print nothing, and UploadAndMove relies on that to detect success.
            return receiver.ToString();
        }

        /// <summary>
        /// Quote a value as a single shell argument
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string QuoteShellArgument(string value)
        {
            // Wraps the value in single quotes and turns each embedded quote into '\'' (close,
            // escaped quote, reopen), so the shell sees one word. For example, it's becomes
            // 'it'\''s', and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }


        /// <summary>
        /// Get info of device
        /// </summary>
        /// <returns></returns>
        public DeviceInfo GetDeviceInfo()
        {
            // Any exception gives null. With no device, ContainsKey(null) throws
            // ArgumentNullException, so a disconnected state always produces a null snapshot.
            try
            {
                DeviceData deviceData = GetDevice();
                string operation = string.Empty;
                if (ADBOperations.ContainsKey(deviceData?.Serial))
                {
                    operation = ADBOperations[deviceData.Serial];
                }
                // The snapshot runs shell commands for battery, firmware, disk, IP and the config
                // check, plus a package listing, and each one looks up the device again. Any
                // exception among them discards the whole snapshot.
                return new DeviceInfo(deviceData, GetInstalledPackages()?.Keys?.ToList(), GetBatteryInfo(), GetFirmwareVersion(), operation, ADBOperationResult, GetDiscSpaceInfo(), GetIpAddress(), CheckTalmetiaConfig(deviceData.Serial));
            }
            catch
            {
                return null;
            }
        }

        public ADBDiscInfo GetDiscSpaceInfo()
        {
            var output = ExecuteShellCommand("df -h");

            // Split the output into lines and process each line
            var lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // A line must hold a name of word characters and slashes, three sizes with an optional
            // K, M or G suffix, a percentage and a mount point. "/dev/fuse 100G 40G 60G 40% /data"
            // fills all six groups, while the header line fails because its size columns are not
            // numbers.
            var regex = new Regex(@"([\w/]+)\s+([\d\.]+[KMG]?)\s+([\d\.]+[KMG]?)\s+([\d\.]+[KMG]?)\s+(\d+%)\s+([\w/\-\.]+)");
            var disks = new List<ADBDiscInfo>();
            foreach (var line in lines)
            {
                var match = regex.Match(line);
                if (match.Success)
                {
                    var disk = new ADBDiscInfo(
                        match.Groups[1].Value.Trim(),
                        match.Groups[2].Value.Trim(),
                        match.Groups[3].Value.Trim(),
                        match.Groups[4].Value.Trim(),
                        match.Groups[5].Value.Trim(),
                        match.Groups[6].Value.Trim()
                    );
                    disks.Add(disk);
                }
            }
            // Returns the first parsed entry whose MountedOn contains /data, so a mount such as
            // /data/media also qualifies if it comes first. Gives null when nothing matches,
            // including on "error".
            var dataDisk = disks.FirstOrDefault(p => p.MountedOn.Contains("/data"));
            return dataDisk;
        }

        /// <summary>
        /// Send message to web socket clients
        /// </summary>
        /// <param name="widgetType"></param>
        /// <param name="text"></param>
        private void SendMessage(MessageWidgetType widgetType, string text)
        {
            // Sent through the static WebSocketService as a StringMessage whose body carries the
            // widget type and the text.
            Message message = new Message(widgetType, text);
            WebSocketService.SendMessage(new WebSocketMessage<Message>() { Type = MessageType.StringMessage, Body = message });
        }


        /// <summary>
        /// Install apk to device
        /// </summary>
        /// <param name="apkPath"></param>
        public async void InstallApplication(string apkPath)
        {
            DeviceData deviceData = GetDevice();
            if (deviceData == null)
            {
                return;
            }

            // The label is added only if the serial has none, so a label registered earlier by
            // AddADBOperation is kept. The entry is removed at the end either way.
            if (!ADBOperations.ContainsKey(deviceData.Serial))
                ADBOperations.Add(deviceData.Serial, "Install app");

            DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });

            bool result = false;
            AdbClient adbClient = new AdbClient();
            PackageManager manager = new PackageManager(adbClient, deviceData);
            try
            {
                // true is passed as the library's reinstall flag, so a package that is already
                // installed is replaced.
                manager.InstallPackage(apkPath, true);
                SendMessage(MessageWidgetType.Success, $"Install {Path.GetFileName(apkPath)} to {deviceData.Serial} Done");
                result = true;
            }
            catch (Exception ex)
            {
                // Failures reach clients as the full exception text rather than being thrown.
                SendMessage(MessageWidgetType.Error, ex.ToString());
            }

            // Dictionary.Remove on a missing key just returns false, so this is harmless when no
            // label was added.
            ADBOperations.Remove(deviceData.Serial);
            DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
        }

        /// <summary>
        /// Uninstall package
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="cacheFolder"></param>
        /// <param name="showMessage"></param>
        public async Task<bool> UninstallApplication(string packageName, string cacheFolder = "", bool showMessage = true)
        {
            DeviceData deviceData = GetDevice();

            AdbClient adbClient = new AdbClient();
            PackageManager manager = new PackageManager(adbClient, deviceData);
            try
            {
                manager.UninstallPackage(packageName);
                // An empty cacheFolder, the default, skips deletion. Otherwise the folder is
                // removed recursively with its path quoted, and the rm output is not checked.
                if (cacheFolder != string.Empty)
                {
                    ExecuteShellCommand("rm -r " + QuoteShellArgument(cacheFolder));
                }
                // showMessage suppresses only the success notice. Errors are always sent.
                if (showMessage)
                    SendMessage(MessageWidgetType.Success, "Removing " + packageName + " Done");
            }
            catch (Exception ex)
            {
                SendMessage(MessageWidgetType.Error, $"Removing {packageName} error {ex}");
                // Both the success and failure paths raise DeviceUpdated, so the package list in
                // the snapshot is refreshed.
                DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
                return false;
            }
            DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
            return true;
        }

        /// <summary>
        /// Get installed packages
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetInstalledPackages()
        {
            try
            {
                AdbClient adbClient = new AdbClient();
                DeviceData deviceData = GetDevice();

                // No device, or an offline one, gives an empty map without calling the library.
                // Other failures are logged and also give an empty map.
                if (deviceData == null || deviceData.State == SharpAdbClient.DeviceState.Offline)
                {
                    return new Dictionary<string, string>();
                }
                PackageManager packageManager = new PackageManager(adbClient, deviceData);
                // Keys are package names, and GetDeviceInfo passes on only the keys.
                var packs = packageManager.Packages;
                return packs;
            }
            catch (Exception ex)
            {

                log.Error(ex.ToString());
                return new Dictionary<string, string>();
            }

        }

        /// <summary>
        /// Return true if specified application installed
        /// </summary>
        /// <param name="installedName"></param>
        /// <returns></returns>
        public bool IsAppInstalled(string installedName)
        {
            var packages = GetInstalledPackages();
            if (!packages.Any())
            {
                return false;
            }

            // Matching is by substring, so "com.example" counts as installed when
            // "com.example.app" is present. With no match, FirstOrDefault yields a default pair
            // whose Key is null.
            return packages.FirstOrDefault(p => p.Key.Contains(installedName)).Key != null;
        }

        /// <summary>
        /// Grant all permisions to specified application
        /// </summary>
        /// <param name="appName"></param>
        public bool GrantPermissions(string appName)
        {
            // All six grants run between disabling and re-enabling the proximity sensor. Each
            // assignment overwrites result, so the returned value reflects only the last grant,
            // RECORD_AUDIO.
            DisableProximitySensor();
            var result = GrantPermission(appName, "android.permission.READ_EXTERNAL_STORAGE");
            result = GrantPermission(appName, "android.permission.WRITE_EXTERNAL_STORAGE");
            result = GrantPermission(appName, "android.permission.MANAGE_EXTERNAL_STORAGE");
            result = GrantPermission(appName, "android.permission.ACCESS_WIFI_STATE");
            result = GrantPermission(appName, "android.permission.INTERNET");
            result = GrantPermission(appName, "android.permission.RECORD_AUDIO");
            EnableProximitySensor();
            return result;
        }

        /// <summary>
        /// Grant Permission
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="permissionName"></param>
        public bool GrantPermission(string appName, string permissionName)
        {
            // Both names are quoted. Only the "error" sentinel counts as failure, so a rejection
            // printed by pm still returns true.
            string result = ExecuteShellCommand("pm grant " + QuoteShellArgument(appName) + " " + QuoteShellArgument(permissionName));
            if (result == "error")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Revoke Permission
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="permissionName"></param>
        /// <returns></returns>
        public bool RevokePermission(string appName, string permissionName)
        {
            // Mirrors GrantPermission, using pm revoke and the same success rule.
            string result = ExecuteShellCommand("pm revoke " + QuoteShellArgument(appName) + " " + QuoteShellArgument(permissionName));
            if (result == "error")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Upload file to device
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="destinationPath"></param>
        public bool UploadFile(string filePath, string destinationPath, DeviceData device)
        {
            try
            {
                // The sync session connects straight to the adb server on port 5037 for the given
                // device. Both it and the local file stream are disposed when the push ends or
                // throws.
                using (SyncService sync = new SyncService(new AdbSocket(new IPEndPoint(IPAddress.Loopback, 5037)), device))
                using (Stream stream = File.OpenRead(filePath))
                {
                    // Pushes with 444 as the mode argument and the current time as the
                    // modification time, with no progress reporting or cancellation.
                    sync.Push(stream, destinationPath, 444, DateTime.Now, null, CancellationToken.None);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures, such as a missing local file, are logged and turned into false rather
                // than thrown.
                log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Add operation progress message
        /// </summary>
        /// <param name="operation"></param>
        public void AddADBOperation(string operation)
        {
            DeviceData deviceData = GetDevice();
            if (deviceData == null)
            {
                return;
            }
            // Dictionary.Add throws ArgumentException if this serial already has a label, and
            // nothing here catches it. With no device, the call does nothing.
            ADBOperations.Add(deviceData.Serial, operation);
        }

        /// <summary>
        /// Upload and move file to device
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="destinationPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool UploadAndMove(string filePath, string destinationPath, string fileName)
        {
            DeviceData deviceData = GetDevice();
            if (deviceData == null)
            {
                return false;
            }

            try
            {
                SendMessage(MessageWidgetType.Info, "Prepare to copy " + fileName + " to " + filePath);
                DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
                // The file is first pushed to the top of /sdcard under its own name and moved
                // afterwards, so the final folder can be wiped and recreated in between.
                string temPath = "/sdcard/" + fileName;
                if (!UploadFile(filePath, temPath, deviceData))
                {
                    throw new IOException("Copy " + fileName + " to device failed");
                }
                // The folder comes from removing fileName from the destination text:
                // "/sdcard/Data/map.obb" with fileName "map.obb" gives "/sdcard/Data/". Replace
                // removes every occurrence of the name, not only the trailing one.
                string destinationFolder = destinationPath.Replace(fileName, "");
                string message = string.Empty;
                // Deletes the destination folder and all its contents before the move. This output
                // is ignored, so a missing folder is not an error.
                ExecuteShellCommand("rm -r " + QuoteShellArgument(destinationFolder));
                // mkdir -p and mv print nothing on success, so any collected text, including the
                // "error" sentinel, is treated as a failure message.
                message += CreateFolder(destinationFolder);
                message += ExecuteShellCommand("mv " + QuoteShellArgument(temPath) + " " + QuoteShellArgument(destinationPath));
                if (message != string.Empty)
                {
                    SendMessage(MessageWidgetType.Error, message);
                    // Every exit after this point removes the serial's label, which
                    // AddADBOperation may have added before the call, and refreshes listeners.
                    ADBOperations.Remove(deviceData.Serial);
                    DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
                    return false;
                }
                SendMessage(MessageWidgetType.Success, $"Copy {fileName} to {filePath} Done");
                ADBOperations.Remove(deviceData.Serial);
                DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                ADBOperations.Remove(deviceData.Serial);
                DeviceUpdated?.Invoke(this, new WebSocketMessage<DeviceInfo>() { Body = this.GetDeviceInfo(), Type = MessageType.ADBDeviceUpdated });
                SendMessage(MessageWidgetType.Error, ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Create folder from path
        /// </summary>
        /// <param name="destinationFolder"></param>
        /// <returns></returns>
        public string CreateFolder(string destinationFolder)
        {
            // -p creates missing parent folders and succeeds quietly if the folder exists. The raw
            // output is returned so UploadAndMove can treat any non-empty text as an error.
            string result = ExecuteShellCommand("mkdir -p " + QuoteShellArgument(destinationFolder));
            return result;
        }

        /// <summary>
        /// Get firmware version of device
        /// </summary>
        /// <returns></returns>
        public string GetFirmwareVersion()
        {
            // Looks for a JSON-style "versionName":"…" pair in the dumpsys output and returns its
            // value. "error" comes back both when the shell call fails and when no such pair is
            // found.
            string text = ExecuteShellCommand("dumpsys DumpsysProxy VRShell");

            // Define the regex pattern to extract the versionName value
            string pattern = "\"versionName\":\"([^\"]+)\"";

            // Create a Regex object with the pattern
            Regex regex = new Regex(pattern);

            // Find the match within the text
            Match match = regex.Match(text);

            // Check if a match was found
            if (!match.Success)
            {
                return "error";
            }

            // Extract the versionName value from the match
            return match.Groups[1].Value;
        }

        public PackageInfo GetPackageInfo(string packageName)
        {
            // Only the shell sentinel returns null. Other output is parsed as it is, and each
            // parser gives null or an empty list when its pattern is absent.
            string text = ExecuteShellCommand("dumpsys package " + QuoteShellArgument(packageName));

            if (text == "error")
            {
                return null;
            }

            var timestamp = GetAppTimeStamp(text);
            var versionName = GetAppVersionName(text);

            List<Permission> permissions = GetAppRuntimePermissions(text);

            var result = new PackageInfo(versionName, timestamp, permissions);
            return result;
        }

        public static string GetAppTimeStamp(string text)
        {
            // Expects a four-digit year, two-digit month and day, a single space, then a time to
            // the second. Returns the first occurrence in the text, or null.
            string pattern = @"timeStamp=(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2})";
            Match match = Regex.Match(text, pattern);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return null;
        }

        public static string GetAppVersionName(string text)
        {
            // Captures only two dot-separated numeric parts, so versionName=1.2.3 gives "1.2", and
            // a name that does not start with digits gives null.
            string pattern = @"versionName=(\d+\.\d+)";
            Match match = Regex.Match(text, pattern);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return null;
        }

        public List<Permission> GetAppRuntimePermissions(string text)
        {
            List<Permission> permissions = new List<Permission>();

            // Define a regular expression pattern to match permission lines
            Regex regex = new Regex(@".*?\n\s+(.+?):\s+granted=(true|false),", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Find all matches of the pattern in the text
            MatchCollection matches = regex.Matches(text);

            // Process each match
            foreach (Match match in matches)
            {
                // Get the permission name and state from the capture groups
                string permissionName = match.Groups[1].Value.Trim();
                // bool.Parse accepts either case, which matters because IgnoreCase lets "True"
                // through.
                bool state = bool.Parse(match.Groups[2].Value.Trim());

                permissions.Add(new Permission() { Name = permissionName, Enabled = state });
            }
            return permissions;
        }

        public List<Permission> GetInstallPermissions(string text)
        {
            List<Permission> permissions = new List<Permission>();
            // Each match must begin with the literal "install permissions:" header followed by one
            // entry, so only the entry right after each header is collected.
            Regex regex = new Regex(@"install permissions:\s+([^,]+):\s+granted=(true|false)", RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(text);

            foreach (Match match in matches)
            {
                string permissionName = match.Groups[1].Value.Trim();
                bool state = bool.Parse(match.Groups[2].Value.Trim());
                permissions.Add(new Permission() { Name = permissionName, Enabled = state });
            }
            return permissions;
        }
    }
}
