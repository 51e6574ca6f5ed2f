// Replacement of SharpAdbClient's AdbServer (the SharpAdbClient package is not served): makes sure an ADB server
// answers on this machine (host:version), starting one from the adb binary only when none does.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace SharpAdbClient
{
    public enum StartServerResult
    {
        Started,
        AlreadyRunning
    }

    public class AdbServer
    {
        /// <summary>
        /// Starts the ADB server with the adb binary at adbPath, unless a server answers already; that one is kept
        /// as it is (callers pass restartServerIfNewer false)
        /// </summary>
        public StartServerResult StartServer(string adbPath, bool restartServerIfNewer)
        {
            if (GetVersion() != null)
            {
                return StartServerResult.AlreadyRunning;
            }
            var start = new ProcessStartInfo(adbPath, "start-server") { UseShellExecute = false };
            start.Environment["ANDROID_ADB_SERVER_PORT"] = AdbClient.DefaultEndPoint.Port.ToString(CultureInfo.InvariantCulture);
            using (Process adb = Process.Start(start))
            {
                adb.WaitForExit();
            }
            if (GetVersion() == null)
            {
                throw new IOException($"{adbPath} started no ADB server on {AdbClient.DefaultEndPoint}");
            }
            return StartServerResult.Started;
        }

        /// <summary>
        /// Version of the ADB server that answers, null when none does
        /// </summary>
        private static int? GetVersion()
        {
            try
            {
                using var socket = new AdbSocket(AdbClient.DefaultEndPoint);
                socket.SendAdbRequest("host:version");
                return Convert.ToInt32(socket.ReadString(), 16);
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
