// Stand-in for the headset itself (an Android device, no real one is called): its state in memory (installed
// packages with their versions and permissions, battery, proximity sensor, files and folders) and the shell
// commands the control service sends, answered from that state in the formats Android prints.
// An APK's package name is its file name without ".apk" (the stand-in reads no manifest).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Stubs.Headset
{
    /// <summary>
    /// Keeps one headset's state in public fields and collections, and answers Push and Shell under
    /// a lock on the instance, so calls from several threads take turns. Shell splits the line into
    /// words and dispatches on the first one. It pools every later word that starts with "-" into
    /// one flag string and treats the rest as arguments. File commands work on Files and Folders
    /// through normalized absolute paths. pm, dumpsys, df and am read or change Packages, the
    /// battery fields and ProximityClosed.
    /// </summary>
    public class HeadsetDevice
    {
        public class Package
        {
            public string VersionName = "1.0";
            public DateTime TimeStamp = DateTime.Now;
            public long Size;
            public List<string> InstallPermissions = new List<string> { "android.permission.INTERNET", "android.permission.ACCESS_WIFI_STATE" };
            public Dictionary<string, bool> RuntimePermissions = new Dictionary<string, bool>
            {
                ["android.permission.READ_EXTERNAL_STORAGE"] = false,
                ["android.permission.WRITE_EXTERNAL_STORAGE"] = false,
                ["android.permission.RECORD_AUDIO"] = false
            };
        }

        private const double DataSizeGb = 107, SystemUsedGb = 21.4;

        public string Serial = "1WMHH000000001";
        public string Model = "Quest_2";
        public string Address = "127.0.0.1";
        public int BatteryLevel = 87;
        public bool AcPowered;
        public bool ProximityClosed;
        public readonly Dictionary<string, Package> Packages = new Dictionary<string, Package>
        {
            ["com.oculus.vrshell"] = new Package { VersionName = "51.0.0.136.354", RuntimePermissions = new Dictionary<string, bool>() },
            ["com.talmetia.arena"] = new Package { VersionName = "2.3", Size = 800_000_000 }
        };
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly HashSet<string> Folders = new HashSet<string> { "/", "/data", "/data/local", "/data/local/tmp", "/sdcard", "/sdcard/Android" };

        /// <summary>A line of the ADB server's device list.</summary>
        public string DeviceLine(bool details)
        {
            return details ? $"{Serial}              device product:hollywood model:{Model} device:hollywood transport_id:1\n" : $"{Serial}\tdevice\n";
        }

        /// <summary>Stores a file pushed through sync (its folders are made); an error message, or null.</summary>
        public string Push(string path, byte[] content)
        {
            lock (this)
            {
                path = Normalize(path);
                if (Folders.Contains(path))
                {
                    return $"couldn't create file: Is a directory";
                }
                MakeFolders(Parent(path));
                Files[path] = content;
                return null;
            }
        }

        /// <summary>Runs a shell command line; what the command prints.</summary>
        public string Shell(string commandLine)
        {
            lock (this)
            {
                // Only quotes and backslashes are handled. Operators such as ;, |, && and >, and $
                // expansion, stay plain characters inside words, whereas the device's shell acts
                // on them.
                List<string> words = Split(commandLine);
                List<string> args = words.Skip(1).Where(w => !w.StartsWith("-")).ToList();
                string flags = string.Concat(words.Skip(1).Where(w => w.StartsWith("-")));
                switch (words.FirstOrDefault())
                {
                    case "ls":
                        return string.Concat(args.Select(List));
                    case "cat":
                        return string.Concat(args.Select(a => Files.TryGetValue(Normalize(a), out byte[] content) ? Encoding.UTF8.GetString(content) : $"cat: {a}: No such file or directory\n"));
                    case "rm":
                        return string.Concat(args.Select(a => Remove(Normalize(a), flags.Contains('r'), flags.Contains('f'))));
                    case "mkdir":
                        return string.Concat(args.Select(a => MakeFolder(Normalize(a), flags.Contains('p'))));
                    case "mv":
                        // With fewer than two paths, args[1] throws here, whereas the device's mv
                        // prints an error message.
                        return Move(Normalize(args[0]), Normalize(args[1]));
                    case "dumpsys":
                        return Dumpsys(args);
                    case "ip":
                        return args.SequenceEqual(new[] { "addr", "show", "wlan0" })
                            ? $"30: wlan0: <BROADCAST,MULTICAST,UP,LOWER_UP> mtu 1500 qdisc mq state UP group default qlen 3000\n    link/ether 2c:26:17:00:00:01 brd ff:ff:ff:ff:ff:ff\n    inet {Address}/24 scope global wlan0\n"
                            : "Error: either \"dev\" is duplicate, or \"" + string.Join(" ", args) + "\" is a garbage.\n";
                    case "df":
                        return DiskFree();
                    case "pm":
                        return PackageCommand(args, flags);
                    case "am":
                        return Broadcast(words);
                    default:
                        return $"/system/bin/sh: {words.FirstOrDefault()}: inaccessible or not found\n";
                }
            }
        }

        #region files

        private string List(string path)
        {
            string item = Normalize(path);
            if (Files.ContainsKey(item))
            {
                return item + "\n";
            }
            if (!Folders.Contains(item))
            {
                return $"ls: {path}: No such file or directory\n";
            }
            return string.Concat(Files.Keys.Concat(Folders).Where(p => p != item && Parent(p) == item).Select(p => p.Substring(p.LastIndexOf('/') + 1)).OrderBy(n => n, StringComparer.Ordinal).Select(n => n + "\n"));
        }

        private string Remove(string path, bool recursive, bool force)
        {
            if (Files.Remove(path))
            {
                return string.Empty;
            }
            if (!Folders.Contains(path))
            {
                return force ? string.Empty : $"rm: {path}: No such file or directory\n";
            }
            if (!recursive)
            {
                return $"rm: {path}: is a directory\n";
            }
            foreach (string file in Files.Keys.Where(p => IsUnder(p, path)).ToList())
            {
                Files.Remove(file);
            }
            Folders.RemoveWhere(p => p == path || IsUnder(p, path));
            return string.Empty;
        }

        private string MakeFolder(string path, bool parents)
        {
            if (Files.ContainsKey(path) || (!parents && Folders.Contains(path)))
            {
                return $"mkdir: '{path}': File exists\n";
            }
            if (!parents && !Folders.Contains(Parent(path)))
            {
                return $"mkdir: '{path}': No such file or directory\n";
            }
            MakeFolders(path);
            return string.Empty;
        }

        private string Move(string from, string to)
        {
            if (Folders.Contains(to))
            {
                to = Normalize(to + "/" + from.Substring(from.LastIndexOf('/') + 1));
            }
            if (!Files.ContainsKey(from) && !Folders.Contains(from))
            {
                return $"mv: bad '{from}': No such file or directory\n";
            }
            if (!Folders.Contains(Parent(to)))
            {
                return $"mv: can't rename '{from}': No such file or directory\n";
            }
            foreach (string file in Files.Keys.Where(p => p == from || IsUnder(p, from)).ToList())
            {
                Files[to + file.Substring(from.Length)] = Files[file];
                Files.Remove(file);
            }
            foreach (string folder in Folders.Where(p => p == from || IsUnder(p, from)).ToList())
            {
                Folders.Remove(folder);
                Folders.Add(to + folder.Substring(from.Length));
            }
            return string.Empty;
        }

        private void MakeFolders(string path)
        {
            for (string folder = path; Folders.Add(folder); folder = Parent(folder))
            {
            }
        }

        private static bool IsUnder(string path, string folder)
        {
            return path.StartsWith(folder == "/" ? "/" : folder + "/");
        }

        private static string Parent(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash <= 0 ? "/" : path.Substring(0, slash);
        }

        private static string Normalize(string path)
        {
            path = "/" + path.Trim('/');
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path;
        }

        #endregion

        #region system services

        private string Dumpsys(List<string> args)
        {
            switch (args.FirstOrDefault())
            {
                case "battery":
                    return "Current Battery Service state:\n" +
                           $"  AC powered: {AcPowered.ToString().ToLowerInvariant()}\n  USB powered: false\n  Wireless powered: false\n" +
                           $"  status: {(AcPowered ? 2 : 3)}\n  health: 2\n  present: true\n  level: {BatteryLevel}\n  scale: 100\n";
                case "package":
                    return args.Count > 1 && Packages.TryGetValue(args[1], out Package package) ? DescribePackage(args[1], package) : string.Empty;
                case "DumpsysProxy":
                    return Packages.TryGetValue("com.oculus.vrshell", out Package shell)
                        ? $"{{\"packageName\":\"com.oculus.vrshell\",\"versionName\":\"{shell.VersionName}\"}}\n"
                        : "Can't find service: DumpsysProxy\n";
                default:
                    return $"Can't find service: {args.FirstOrDefault()}\n";
            }
        }

        private static string DescribePackage(string name, Package package)
        {
            // versionCode, minSdk and targetSdk are fixed here, and all three install times share
            // one value, whereas Android reports each package's own.
            string time = package.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            var text = new StringBuilder("Packages:\n")
                .Append($"  Package [{name}] ({(uint)name.GetHashCode():x7}):\n")
                .Append($"    codePath=/data/app/{name}-1\n")
                .Append($"    versionCode=1 minSdk=23 targetSdk=29\n")
                .Append($"    versionName={package.VersionName}\n")
                .Append($"    timeStamp={time}\n    firstInstallTime={time}\n    lastUpdateTime={time}\n")
                .Append("    install permissions:\n");
            foreach (string permission in package.InstallPermissions)
            {
                text.Append($"      {permission}: granted=true\n");
            }
            text.Append("    User 0: installed=true hidden=false suspended=false stopped=false\n      runtime permissions:\n");
            foreach (KeyValuePair<string, bool> permission in package.RuntimePermissions)
            {
                text.Append($"        {permission.Key}: granted={permission.Value.ToString().ToLowerInvariant()}, flags=[ USER_SENSITIVE_WHEN_GRANTED ]\n");
            }
            return text.ToString();
        }

        private string DiskFree()
        {
            // The root row is a fixed text. The /data row counts 21.4 GB plus the bytes of all
            // pushed files and package sizes, in units of 1e9. For example, the preset 0.8 GB
            // package gives 22.2G used, 84.8G free and 21%.
            double used = SystemUsedGb + (Files.Values.Sum(f => (long)f.Length) + Packages.Values.Sum(p => p.Size)) / 1e9;
            return "Filesystem        Size  Used Avail Use% Mounted on\n" +
                   "/dev/block/dm-4   3.9G  3.1G  0.8G  80% /\n" +
                   string.Format(CultureInfo.InvariantCulture, "/dev/block/dm-5   {0}G  {1:0.0}G  {2:0.0}G  {3:0}% /data\n", DataSizeGb, used, DataSizeGb - used, 100 * used / DataSizeGb);
        }

        private string PackageCommand(List<string> args, string flags)
        {
            Package package = null;
            switch (args.FirstOrDefault())
            {
                case "list":
                    return string.Concat(Packages.Keys.OrderBy(n => n, StringComparer.Ordinal).Select(n => flags.Contains('f') ? $"package:/data/app/{n}-1/base.apk={n}\n" : $"package:{n}\n"));
                case "grant":
                case "revoke":
                    if (!Packages.TryGetValue(args[1], out package))
                    {
                        return $"Exception occurred while executing '{args[0]}':\njava.lang.IllegalArgumentException: Unknown package: {args[1]}\n";
                    }
                    if (!package.RuntimePermissions.ContainsKey(args[2]))
                    {
                        return $"Exception occurred while executing '{args[0]}':\njava.lang.SecurityException: Package {args[1]} has not requested permission {args[2]}\n";
                    }
                    package.RuntimePermissions[args[2]] = args[0] == "grant";
                    return string.Empty;
                case "install":
                    string path = Normalize(args[1]);
                    if (!Files.TryGetValue(path, out byte[] apk))
                    {
                        return $"Error: Unable to open file: {args[1]}\nConsider using a file under /data/local/tmp/\n";
                    }
                    string name = path.Substring(path.LastIndexOf('/') + 1);
                    name = name.EndsWith(".apk") ? name.Substring(0, name.Length - 4) : name;
                    if (Packages.TryGetValue(name, out package) && !flags.Contains('r'))
                    {
                        return $"Failure [INSTALL_FAILED_ALREADY_EXISTS: Attempt to re-install {name} without first uninstalling.]\n";
                    }
                    package ??= new Package();
                    package.TimeStamp = DateTime.Now;
                    package.Size = apk.Length;
                    // A new package gets the class defaults, version 1.0 and the fixed permission
                    // lists, whatever the APK holds, whereas Android takes these from the
                    // manifest. With -r the old entry, its version and its grants are kept.
                    Packages[name] = package;
                    return "Success\n";
                case "uninstall":
                    return Packages.Remove(args[1]) ? "Success\n" : "Failure [DELETE_FAILED_INTERNAL_ERROR]\n";
                default:
                    return $"Unknown command: {args.FirstOrDefault()}\n";
            }
        }

        private string Broadcast(List<string> words)
        {
            int action = words.IndexOf("-a") + 1;
            if (words.ElementAtOrDefault(1) != "broadcast" || action == 0 || action >= words.Count)
            {
                return "Error: no intent action\n";
            }
            if (words[action] == "com.oculus.vrpowermanager.prox_close")
            {
                ProximityClosed = true;
            }
            else if (words[action] == "com.oculus.vrpowermanager.automation_disable")
            {
                ProximityClosed = false;
            }
            return $"Broadcasting: Intent {{ act={words[action]} flg=0x400000 }}\nBroadcast completed: result=0\n";
        }

        #endregion

        /// <summary>Splits a command line into words as the shell does: quotes and backslashes.</summary>
        private static List<string> Split(string commandLine)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool inWord = false, escaped = false;
            char quote = '\0';
            foreach (char c in commandLine)
            {
                if (escaped)
                {
                    word.Append(c);
                    escaped = false;
                }
                else if (quote != '\0')
                {
                    if (c == quote) quote = '\0'; else word.Append(c);
                }
                else if (c == '\\' || c == '\'' || c == '"')
                {
                    escaped = c == '\\';
                    quote = c == '\\' ? '\0' : c;
                    inWord = true;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (inWord) words.Add(word.ToString());
                    word.Clear();
                    inWord = false;
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord) words.Add(word.ToString());
            return words;
        }
    }
}
