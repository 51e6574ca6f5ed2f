// Replacement of SharpAdbClient's PackageManager (the SharpAdbClient package is not served): the packages of a
// device (pm list packages -f), installing an APK (pushed to /data/local/tmp, then pm install) and removing a
// package (pm uninstall), through the device's shell.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SharpAdbClient.DeviceCommands
{
    public class PackageManager
    {
        private const string TempFolder = "/data/local/tmp/";
        private readonly AdbClient _client;
        private readonly DeviceData _device;

        /// <summary>
        /// Installed packages: name, path of its APK
        /// </summary>
        public Dictionary<string, string> Packages { get; } = new Dictionary<string, string>();

        public PackageManager(AdbClient client, DeviceData device)
        {
            _client = client;
            _device = device;
            RefreshPackages();
        }

        public void InstallPackage(string packageFilePath, bool reinstall)
        {
            string remotePath = TempFolder + Path.GetFileName(packageFilePath);
            using (var sync = new SyncService(new AdbSocket(AdbClient.DefaultEndPoint), _device))
            using (Stream stream = File.OpenRead(packageFilePath))
            {
                sync.Push(stream, remotePath, 644, DateTime.Now, null, CancellationToken.None);
            }
            string result = Shell("pm install " + (reinstall ? "-r " : "") + Quote(remotePath));
            Shell("rm " + Quote(remotePath));
            if (!result.Contains("Success"))
            {
                // SharpAdbClient throws its PackageInstallationException when an install or
                // uninstall fails. This stub throws InvalidOperationException, so handlers written
                // for the library's type do not catch it.
                throw new InvalidOperationException($"Install of {packageFilePath} failed: {result.Trim()}");
            }
            RefreshPackages();
        }

        public void UninstallPackage(string packageName)
        {
            string result = Shell("pm uninstall " + Quote(packageName));
            if (!result.Contains("Success"))
            {
                throw new InvalidOperationException($"Uninstall of {packageName} failed: {result.Trim()}");
            }
            RefreshPackages();
        }

        /// <summary>
        /// Reads the package list: a line "package:<apk path>=<name>" for each package
        /// </summary>
        private void RefreshPackages()
        {
            Packages.Clear();
            foreach (string line in Shell("pm list packages -f").Split('\n'))
            {
                string entry = line.Trim();
                int separator = entry.LastIndexOf('=');
                if (entry.StartsWith("package:") && separator > 0)
                {
                    Packages[entry.Substring(separator + 1)] = entry.Substring("package:".Length, separator - "package:".Length);
                }
            }
        }

        private string Shell(string command)
        {
            var receiver = new ConsoleOutputReceiver();
            _client.ExecuteShellCommand(_device, command, receiver);
            return receiver.ToString();
        }

        private static string Quote(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }
    }
}
