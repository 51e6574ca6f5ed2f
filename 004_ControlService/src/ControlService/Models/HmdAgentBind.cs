/*
 * Persisted record keyed by Id that links a name, an HMD string, an IP and a serial with a team id
 * and a last-seen time. PlaygroundsGids starts as an empty set, so it is non-null unless assigned.
 */
using Google.Protobuf;
using HTTPProtocol;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ControlService.Models
{
    public class HMDtoAgentBind
    {
        public HMDtoAgentBind()
        {   }

        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string HMD { get; set; }
        public string IP { get; set; }
        public string HMDSerial { get; set; }
        public int PVPTeamId { get; set; } = 0;
        public DateTime LastTimeSeen { get; set; }
        public HashSet<int> PlaygroundsGids { get; set; } = new HashSet<int>();
    }
}
