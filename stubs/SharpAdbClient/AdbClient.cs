// Replacement of SharpAdbClient's AdbClient, DeviceData and ConsoleOutputReceiver (the SharpAdbClient package
// is not served): the device list (host:devices-l) and shell commands (host:transport:<serial>, then
// shell:<command>) through the ADB server of this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace SharpAdbClient
{
    public class AdbClient
    {
        /// <summary>
        /// The standard port of the ADB server
        /// </summary>
        public const int AdbServerPort = 5037;

        /// <summary>
        /// Where the ADB server of this machine answers: 127.0.0.1:5037, unless a host moves it (tests do)
        /// </summary>
        public static IPEndPoint DefaultEndPoint { get; set; } = new IPEndPoint(IPAddress.Loopback, AdbServerPort);

        /// <summary>
        /// Devices the ADB server sees
        /// </summary>
        public List<DeviceData> GetDevices()
        {
            using var socket = new AdbSocket(DefaultEndPoint);
            socket.SendAdbRequest("host:devices-l");
            return socket.ReadString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(DeviceData.Parse).ToList();
        }

        /// <summary>
        /// Runs a shell command on the device; its output goes to the receiver
        /// </summary>
        public void ExecuteShellCommand(DeviceData device, string command, ConsoleOutputReceiver receiver)
        {
            using var socket = new AdbSocket(DefaultEndPoint);
            socket.SendAdbRequest("host:transport:" + device.Serial);
            socket.SendAdbRequest("shell:" + command);
            receiver.AddOutput(socket.ReadToEnd());
        }
    }

    public enum DeviceState
    {
        Unknown,
        Online,
        Offline,
        Unauthorized,
        BootLoader,
        Recovery,
        Sideload,
        Host
    }

    public class DeviceData
    {
        public string Serial { get; set; }
        public DeviceState State { get; set; }
        public string Model { get; set; }

        /// <summary>
        /// One line of a device list: serial, state ("device" is online), then key:value pairs (model:Quest_2 ...)
        /// </summary>
        public static DeviceData Parse(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var device = new DeviceData { Serial = words[0], State = DeviceState.Unknown };
            if (words.Length > 1)
            {
                device.State = words[1] == "device" ? DeviceState.Online
                    : Enum.TryParse(words[1], true, out DeviceState state) ? state : DeviceState.Unknown;
            }
            device.Model = words.FirstOrDefault(w => w.StartsWith("model:"))?.Substring("model:".Length);
            return device;
        }
    }

    /// <summary>
    /// Collects the output of a shell command; ToString gives it
    /// </summary>
    public class ConsoleOutputReceiver
    {
        private readonly StringBuilder _output = new StringBuilder();

        public void AddOutput(string output)
        {
            _output.Append(output);
        }

        public override string ToString()
        {
            return _output.ToString();
        }
    }
}
