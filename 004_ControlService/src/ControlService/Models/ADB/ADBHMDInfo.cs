/*
 * Pairs an Id with a device serial; the DeviceData constructor copies only the serial, so Id stays
 * 0.
 */
using SharpAdbClient;

namespace ControlService.Models.ADB
{
    public class ADBHMDInfo
    {
        public int Id { get; set; }
        public string HMDSerial { get; set; }

        public ADBHMDInfo()
        {
        }

        public ADBHMDInfo(DeviceData device)
        {
            this.HMDSerial = device.Serial;
        }
    }
}
