/*
 * Collects one device's snapshot into a single object. Serial, model and connection state come
 * from SharpAdbClient DeviceData. Battery, storage, installed packages, firmware, address,
 * operation text and result are supplied by the caller. The constructor only copies values and
 * queries nothing itself.
 */
using SharpAdbClient;
using System.Collections.Generic;

namespace ControlService.Models.ADB
{
    public class DeviceInfo
    {
        public DeviceInfo()
        {
        }

        public DeviceInfo(DeviceData device,
                          List<string> installedPackages,
                          ADBBatteryInfo batteryLevel,
                          string firmware,
                          string aDBOperation,
                          ADBResult message,
                          ADBDiscInfo storage,
                          string address,
                          bool actualConfig)
        {
            // A null device returns early, so every property, including the passed-in packages,
            // battery and message, keeps its default instead of throwing.
            if (device == null)
            {
                return;
            }
            this.Serial = device.Serial;
            this.Model = device.Model;
            // The state enum is stored as its member name text, not as the enum value.
            this.CurrentState = device.State.ToString();
            this.InstalledPackages = installedPackages;
            this.Battery = batteryLevel;
            this.Firmware = firmware;
            this.Message = message;
            this.Storage = storage;
            this.Address = address;
            this.ADBOperation = aDBOperation;
            this.ConfigIsActual = actualConfig;
        }

        public string Serial { get; set; }
        public string Model { get; set; }
        public string CurrentState { get; set; }
        public ADBBatteryInfo Battery { get; set; }
        public string Firmware { get; set; }

        public List<string> InstalledPackages { get; set; }
        public ADBResult Message { get; set; }
        public string ADBOperation { get; set; }
        public ADBDiscInfo Storage { get; set; }
        public string Address { get; set; }
        public bool ConfigIsActual { get; set; }
    }
}
