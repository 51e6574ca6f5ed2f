/*
 * Builds a summary of a tracked universe from Valve.VR.Model data. The lighthouse universe is
 * wrapped and the chaperone data is kept, and both are turned into ready-made strings. These cover
 * dates, the standing or seated center, yaw and floor level, and the room rectangle spanned by the
 * base stations. All values are computed once in the constructor and cannot change.
 */
using System;
using Valve.VR.Model;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using HTTPProtocol.Helpers;

namespace ControlService.Models.Multiverse
{
    [Serializable]
    public class UniverseData
    {
        public LighthouseUniverse LighthouseUniverse { get; set; }

        public ChaperoneUniverse ChaperoneUniverse { get; set; }

        public string DateCreated { get; }

        public string DateUpdated { get; }

        public string CenterX { get; }

        public string CenterY { get; }

        public string YawOrientation { get; }

        public string FloorLevel { get; }

        public string RoomX { get; }

        public string RoomY { get; }

        public string RoomWidth { get; }

        public string RoomHeight { get; }

        public UniverseData(Valve.VR.Model.UniverseData universeData)
        {
            this.LighthouseUniverse = new LighthouseUniverse(universeData.LighthouseUniverse);
            this.ChaperoneUniverse = universeData.ChaperoneUniverse;

            // The lighthouse universe Id is read as Unix seconds and rendered in UTC as HH:mm:ss
            // dd-MM-yy; DateCreated and DateUpdated both come from this same Id.
            this.DateCreated = DateTimeOffset.FromUnixTimeSeconds((long)this.LighthouseUniverse.Id)
                .UtcDateTime.ToString("HH:mm:ss dd-MM-yy");
            this.DateUpdated = DateTimeOffset.FromUnixTimeSeconds((long)this.LighthouseUniverse.Id)
                .UtcDateTime.ToString("HH:mm:ss dd-MM-yy");

            // Translation index 0 is the X center, index 2 the Y center and index 1 the floor
            // level, the same layout GetCenterPosition builds.
            this.CenterX = this.GetCurrentPosition().Translation[0].ToString("F2");
            this.CenterY = this.GetCurrentPosition().Translation[2].ToString("F2");

            // Yaw is stored in radians, so it is converted to degrees before formatting to two
            // decimals.
            this.YawOrientation = ConversionHelper.RadianToDegree(this.GetCurrentPosition().Yaw)
                .ToString("F2");
            this.FloorLevel = this.GetCurrentPosition().Translation[1].ToString("F2");

            // The room spans the minimum to maximum absolute X and Z of the base stations. With
            // none, every bound is 0, giving a 0 by 0 room at the origin. For example, stations at
            // X of -1.5 and 2.0 give RoomX -1.50 and RoomWidth 3.50.
            var roomX0 = this.LighthouseUniverse.BaseStations.Any() ? this.LighthouseUniverse
                .BaseStations.Min(r => r.AbsoluteLocation.X) : 0;
            var roomX1 = this.LighthouseUniverse.BaseStations.Any() ? this.LighthouseUniverse
                .BaseStations.Max(r => r.AbsoluteLocation.X) : 0;
            var roomY0 = this.LighthouseUniverse.BaseStations.Any() ? this.LighthouseUniverse
                .BaseStations.Min(r => r.AbsoluteLocation.Z) : 0;
            var roomY1 = this.LighthouseUniverse.BaseStations.Any() ? this.LighthouseUniverse
                .BaseStations.Max(r => r.AbsoluteLocation.Z) : 0;

            this.RoomX = roomX0.ToString("F2");
            this.RoomY = roomY0.ToString("F2");
            this.RoomWidth = (roomX1 - roomX0).ToString("F2");
            this.RoomHeight = (roomY1 - roomY0).ToString("F2");
        }

        /// <summary>
        /// Prefers the standing pose and falls back to seated; with neither, or no chaperone data,
        /// it uses an origin pose with zero yaw.
        /// </summary>
        private PositionOrientation GetCurrentPosition()
            => this.ChaperoneUniverse?.Standing ??
               this.ChaperoneUniverse?.Seated ??
               GetCenterPosition(0, 0, 0, 0);

        private static PositionOrientation GetCenterPosition(
            float centerX,
            float centerY,
            float floorLevel = 0,
            float yaw = 0)
            => new()
            {
                Translation = new[] { centerX, floorLevel, centerY },
                Yaw = ConversionHelper.DegreeToRadian(yaw)
            };
    }
}
