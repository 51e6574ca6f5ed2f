using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace MMSessionService.Models
{
    /// <summary>
    /// The launch arguments of one headset in one matchmaking session.
    /// </summary>
    [Index(nameof(HMDUID))]
    public class HMDArgsBind
    {
        public int Id { get; set; }
        public Guid SessionGuid { get; set; }
        [Required]
        public string HMDUID { get; set; }
        [Required]
        public string Arguments { get; set; }
        public bool Active { get; set; }
    }
}
