/*
 * Types that read and write SteamVR's lighthousedb.json and chaperone_info.vrchap through
 * Newtonsoft.Json, with each property bound to its JSON key. Universe ids go through
 * UInt64StringConverter, so they come back out as strings, while base station serial numbers and
 * tilt_to_pose_method stay JSON numbers. Keys marked NullValueHandling.Ignore are left out on
 * writing while they are null. UniverseData in MultiverseData pairs a LighthouseUniverse with a
 * ChaperoneUniverse.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Valve.VR.Model.Converters;

namespace Valve.VR.Model
{
    /// <summary>
    /// A universe of lighthousedb.json.
    /// </summary>
    public class LighthouseUniverse
    {
        [JsonProperty("base_stations")]
        public List<UniverseBaseStation> BaseStations { get; set; }

        [JsonProperty("id")]
        [JsonConverter(typeof(UInt64StringConverter))]
        public UInt64 Id { get; set; }

        [JsonProperty("tilt")]
        public Tilt Tilt { get; set; }

        /// <summary>
        /// There is no converter here, so this value is written as a JSON number, unlike the ids
        /// around it.
        /// </summary>
        [JsonProperty("tilt_to_pose_method")]
        public UInt64 TiltToPoseMethod { get; set; }

        /// <summary>
        /// A file without this key reads as null, and a null value is not written back, so the file
        /// keeps its shape.
        /// </summary>
        [JsonProperty("lastChaperoneCommit", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(UInt64StringConverter))]
        public UInt64? LastChaperoneCommit { get; set; }

        [JsonProperty("previous_id", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(UInt64StringConverter))]
        public UInt64? PreviousId { get; set; }
    }

    public class UniverseBaseStation
    {
        /// <summary>
        /// This is written as a plain JSON number, while universe ids are written as strings.
        /// </summary>
        [JsonProperty("base_serial_number")]
        public ulong BaseSerialNumber { get; set; }

        [JsonProperty("target_pose")]
        public TargetPose TargetPose { get; set; }
    }

    /// <summary>
    /// Rotation quaternion (0-3) and translation (4-6) of a base station.
    /// </summary>
    public class TargetPose
    {
        /// <summary>
        /// There is no JsonProperty, so the key is "Pose". A TargetPose made in code starts with
        /// seven zeros.
        /// </summary>
        public float[] Pose { get; set; } = new float[7];
    }

    public class Tilt
    {
        [JsonProperty("pitch")]
        public float Pitch { get; set; }

        [JsonProperty("roll")]
        public float Roll { get; set; }
    }

    /// <summary>
    /// A base station of lighthousedb.json.
    /// </summary>
    public class LighthouseDbBaseStation
    {
        [JsonProperty("config")]
        public BaseStationConfig Config { get; set; }
    }

    public class BaseStationConfig
    {
        [JsonProperty("serialNumber")]
        public ulong SerialNumber { get; set; }
    }

    /// <summary>
    /// A universe of chaperone_info.vrchap.
    /// </summary>
    public class ChaperoneUniverse
    {
        [JsonProperty("universeID")]
        [JsonConverter(typeof(UInt64StringConverter))]
        public ulong UniverseId { get; set; }

        /// <summary>
        /// A universe that has only standing or only seated data writes only that key.
        /// </summary>
        [JsonProperty("standing", NullValueHandling = NullValueHandling.Ignore)]
        public PositionOrientation Standing { get; set; }

        [JsonProperty("seated", NullValueHandling = NullValueHandling.Ignore)]
        public PositionOrientation Seated { get; set; }
    }

    public class PositionOrientation
    {
        /// <summary>
        /// This has no default, so it stays null when the key is missing.
        /// </summary>
        [JsonProperty("translation")]
        public float[] Translation { get; set; }

        [JsonProperty("yaw")]
        public float Yaw { get; set; }
    }
}
