/*
 * Describes what an agent reports as plain data: the SteamVR state, helper processes, game
 * processes, installed versions, free disk space and current audio devices. Only GameProcesses and
 * HddInfo start as empty lists.
 */
using HTTPProtocol.Models.SteamVR;
using System.Collections.Generic;

namespace Agent.Models
{
    /// <summary>
    /// The state an agent reports: its processes, SteamVR, installed builds, disks and audio devices.
    /// </summary>
    public class AgentInfo
    {
        public OpenVrInfo OpenVrInfo { get; set; }
        public ProcessDescriptor VirtualDesktopProcess { get; set; }
        public ProcessDescriptor BhapticsPlayerProcess { get; set; }
        public ProcessDescriptor AlvrProcess { get; set; }
        public List<ProcessDescriptor> GameProcesses { get; set; } = new List<ProcessDescriptor>();
        /// <summary>
        /// Unlike the lists, this starts null. CollectionExtensions.ToHashString reads such a map
        /// of app path to versions and throws on null.
        /// </summary>
        public Dictionary<string, List<string>> InstalledVersions { get; set; }
        public HardwareInfo HardwareInfo { get; set; }
        public MediaInfo MediaInfo { get; set; }
    }

    public class HardwareInfo
    {
        /// <summary>Free bytes of each disk, by its root.</summary>
        public List<DiskSpaceInfo> HddInfo { get; set; } = new List<DiskSpaceInfo>();
    }

    public class DiskSpaceInfo
    {
        public string Name { get; set; }
        public long Value { get; set; }
    }

    public class MediaInfo
    {
        public AudioDeviceInfo CurrentPlaybackDevice { get; set; }
        public AudioDeviceInfo CurrentCaptureDevice { get; set; }
    }

    public class AudioDeviceInfo
    {
    }
}
