/*
 * Wraps one tracking base station from Valve.VR.Model with JSON-named fields and derives where the
 * station sits. Its pose array is split into a rotation quaternion and a translation. The
 * translation is rotated into a relative location, then a room tilt is removed to give an absolute
 * location.
 */
using System;
using System.Numerics;
using Valve.VR.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Newtonsoft.Json;

namespace ControlService.Models.Multiverse
{
    [Serializable]
    public class UniverseBaseStation
    {
        [JsonProperty("base_serial_number")]
        public ulong BaseSerialNumber { get; set; }

        [JsonProperty("target_pose")]
        public TargetPose TargetPose { get; set; }

        [JsonProperty("is_primary")]
        public bool IsPrimary { get; }

        /// <summary>
        ///  X - around measurements area
        ///  Y - upper height
        ///  Z - look to screen
        /// </summary>

        [JsonProperty("relative_location")]
        public Vector3 RelativeLocation { get; }

        /// <summary>
        ///  X - around measurements area
        ///  Y - upper height
        ///  Z - look to screen
        /// </summary>
        [JsonProperty("absolute_location")]
        public Vector3 AbsoluteLocation { get; }

        public UniverseBaseStation(Valve.VR.Model.UniverseBaseStation universeBaseStation, Tilt tilt)
        {
            this.BaseSerialNumber = universeBaseStation.BaseSerialNumber;
            this.TargetPose = universeBaseStation.TargetPose;

            var Pose0 = universeBaseStation.TargetPose.Pose[0];
            var Pose1 = universeBaseStation.TargetPose.Pose[1];
            var Pose2 = universeBaseStation.TargetPose.Pose[2];
            var Pose3 = universeBaseStation.TargetPose.Pose[3];
            // Pose elements 0 to 3 are passed as the quaternion's X, Y, Z and W, and its inverse
            // rotates the translation taken from elements 4 to 6.
            var rotation = Quaternion.Inverse(new Quaternion(Pose0, Pose1, Pose2, Pose3));

            var Pose4 = universeBaseStation.TargetPose.Pose[4];
            var Pose5 = universeBaseStation.TargetPose.Pose[5];
            var Pose6 = universeBaseStation.TargetPose.Pose[6];
            var translation = new Vector3(Pose4, Pose5, Pose6);

            this.RelativeLocation = Vector3.Transform(translation, rotation);

            // Removes tilt by rotating with the inverse of a pitch and roll rotation, with yaw
            // fixed at 0; zero pitch and roll leave AbsoluteLocation equal to RelativeLocation.
            this.AbsoluteLocation = Vector3.Transform(
                this.RelativeLocation, Quaternion.Inverse(Quaternion.CreateFromYawPitchRoll(0, tilt.Pitch, tilt.Roll)));

            // A station is primary only when its rotation is exactly the identity quaternion and
            // its relative location is exactly the zero vector.
            this.IsPrimary = rotation.IsIdentity && RelativeLocation.Equals(Vector3.Zero);
        }
    }
}
