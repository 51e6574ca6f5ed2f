using Agent.Models;
using System;
using System.Collections.Generic;
using Valve.VR;

namespace HTTPProtocol.Models.SteamVR
{
    /// <summary>
    /// SteamVR on an agent: its process, the devices it tracks and the universe it is in.
    /// </summary>
    public class OpenVrInfo
    {
        public ProcessDescriptor SteamVrProcess { get; set; }
        public List<TrackedDevice> TrackedDevices { get; set; } = new List<TrackedDevice>();
        public ulong? CurrentUniverseId { get; set; }
        public DateTime? MultiverseLastUpdate { get; set; }
    }

    public class TrackedDevice
    {
        public uint Index { get; set; }
        public ETrackedDeviceClass Type { get; set; }
        public string SerialNumber { get; set; }
        public string DongleSerialNumber { get; set; }
        public bool IsTracked { get; set; }
        public float BatteryValue { get; set; }
        public bool IsCharging { get; set; }
    }

    public enum TrackedDeviceType
    {
        Unknown,
        Hmd,
        Controller,
        GenericTracker,
        TrackingReference,
        DisplayRedirect,
        Max
    }

    /// <summary>
    /// The tracker of an agent's set (Trackers.HD, RT, RF, LF, RL, LL, RH, LH) a device stands for; HMD is the headset found by its class.
    /// </summary>
    public enum ItemSlot
    {
        Hd,
        Rt,
        Rf,
        Lf,
        Rl,
        Ll,
        Rh,
        Lh,
        HMD
    }
}
