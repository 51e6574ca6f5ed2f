/*
 * A SteamVR 3x4 pose matrix held as twelve float properties, m0 to m11, row by row. ToString joins
 * them with commas in the invariant culture, so 1.5 is always written "1.5" and never "1,5",
 * whatever the machine's locale.
 */
using System.Globalization;
using System.Linq;

namespace HTTPProtocol.Models.SteamVR
{
    /// <summary>
    /// A 3x4 pose matrix of SteamVR, row by row.
    /// </summary>
    public class HmdMatrix34
    {
        public float m0 { get; set; }
        public float m1 { get; set; }
        public float m2 { get; set; }
        public float m3 { get; set; }
        public float m4 { get; set; }
        public float m5 { get; set; }
        public float m6 { get; set; }
        public float m7 { get; set; }
        public float m8 { get; set; }
        public float m9 { get; set; }
        public float m10 { get; set; }
        public float m11 { get; set; }

        public override string ToString()
            => string.Join(",", new[] { m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11 }
                .Select(m => m.ToString(CultureInfo.InvariantCulture)));
    }
}
