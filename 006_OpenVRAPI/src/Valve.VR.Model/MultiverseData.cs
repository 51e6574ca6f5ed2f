/*
 * Holds one SteamVR setup's base stations and universes. Each UniverseData keeps the
 * lighthousedb.json part and the chaperone_info.vrchap part of a universe side by side. Both lists
 * stay null until they are set.
 */
using System.Collections.Generic;

namespace Valve.VR.Model
{
    /// <summary>
    /// The lighthouse base stations and the universes (lighthousedb.json with chaperone_info.vrchap) of one SteamVR setup.
    /// </summary>
    public class MultiverseData
    {
        public int Id { get; set; }

        public List<LighthouseDbBaseStation> BaseStationCollection { get; set; }

        public List<UniverseData> UniverseCollection { get; set; }
    }

    public class UniverseData
    {
        public LighthouseUniverse LighthouseUniverse { get; set; }

        public ChaperoneUniverse ChaperoneUniverse { get; set; }

        /// <summary>
        /// A serializer can create the object through this constructor and then fill in its
        /// properties.
        /// </summary>
        public UniverseData() { }

        public UniverseData(LighthouseUniverse lighthouseUniverse, ChaperoneUniverse chaperoneUniverse)
        {
            LighthouseUniverse = lighthouseUniverse;
            ChaperoneUniverse = chaperoneUniverse;
        }
    }
}
