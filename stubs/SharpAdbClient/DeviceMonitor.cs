// Replacement of SharpAdbClient's DeviceMonitor (the SharpAdbClient package is not served): follows the ADB
// server's device list (host:track-devices: the list, as its length in four hex digits and its text, again at
// every change) and raises an event for each device that comes, goes or changes state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SharpAdbClient
{
    public class DeviceDataEventArgs : EventArgs
    {
        public DeviceDataEventArgs(DeviceData device)
        {
            Device = device;
        }

        public DeviceData Device { get; }
    }

    public class DeviceMonitor
    {
        private readonly AdbSocket _socket;
        private readonly TextWriter _log;
        private readonly List<DeviceData> _devices = new List<DeviceData>();

        public event EventHandler<DeviceDataEventArgs> DeviceConnected;
        public event EventHandler<DeviceDataEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceDataEventArgs> DeviceChanged;

        /// <summary>
        /// Monitor on the connection socket; why the tracking ends is written to log when one is given
        /// </summary>
        public DeviceMonitor(AdbSocket socket, TextWriter log)
        {
            _socket = socket;
            _log = log;
        }

        /// <summary>
        /// Asks the server to track the devices; the events are raised from a background thread
        /// </summary>
        public void Start()
        {
            _socket.SendAdbRequest("host:track-devices");
            new Thread(Track) { IsBackground = true, Name = "ADB device monitor" }.Start();
        }

        private void Track()
        {
            try
            {
                while (true)
                {
                    Update(_socket.ReadString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(DeviceData.Parse).ToList());
                }
            }
            catch (Exception ex)
            {
                _log?.WriteLine($"ADB device tracking ended: {ex.Message}");
            }
            finally
            {
                _socket.Dispose();
            }
        }

        private void Update(List<DeviceData> devices)
        {
            foreach (DeviceData gone in _devices.Where(d => devices.All(n => n.Serial != d.Serial)).ToList())
            {
                _devices.Remove(gone);
                DeviceDisconnected?.Invoke(this, new DeviceDataEventArgs(gone));
            }
            foreach (DeviceData device in devices)
            {
                DeviceData known = _devices.FirstOrDefault(d => d.Serial == device.Serial);
                if (known == null)
                {
                    _devices.Add(device);
                    DeviceConnected?.Invoke(this, new DeviceDataEventArgs(device));
                }
                else if (known.State != device.State)
                {
                    known.State = device.State;
                    DeviceChanged?.Invoke(this, new DeviceDataEventArgs(known));
                }
            }
        }
    }
}
