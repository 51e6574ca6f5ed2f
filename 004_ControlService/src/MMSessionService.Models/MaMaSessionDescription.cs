using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MMSessionService.Models
{
    /// <summary>
    /// A session that the local matchmaking service launches: which playground, until when, and the launch
    /// arguments of each headset and client.
    /// </summary>
    public class MaMaSessionDescription
    {
        public int Id { get; set; }
        public Guid SessionGuid { get; set; }
        public int LocationGid { get; set; }
        [Required]
        public string PlaygroundToken { get; set; }
        public DateTime ValidUntil { get; set; }
        public bool Active { get; set; }
        public string HMDs { get; set; }

        /// <summary>
        /// Launch arguments by headset UID or agent guid.
        /// </summary>
        [NotMapped]
        public Dictionary<string, string> ClientArgsBinding { get; set; } = new();
    }
}
