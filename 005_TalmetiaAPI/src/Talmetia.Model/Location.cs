/*
 * Cloud location data: a location holds its list of playgrounds, and each playground has an id, a
 * name, a type, a token and flags for technical session control and for being native.
 */
using System.Collections.Generic;

namespace Talmetia.Model
{
    /// <summary>
    /// A location of the cloud user, with its playgrounds.
    /// </summary>
    public class Location
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public List<Playground> Playgrounds { get; set; }
    }

    public class Playground
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public PlaygroundType Type { get; set; }
        public bool TechSessionControl { get; set; }
        public string Token { get; set; }
        public bool IsNative { get; set; }
    }
}
