/*
 * Defines two settings types for Entity Framework Core storage. AgentsSettings is marked [Owned],
 * so its values are stored as part of whatever entity holds it. VNCSettings has its own [Key] and
 * is stored as an entity in its own right.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace ControlService.Models.Settings.Agents
{
    /// <summary>
    /// Settings for Agents
    /// </summary>
    [Owned]
    public class AgentsSettings
    {
        /// <summary>
        /// PlayAudio
        /// </summary>
        public bool PlayAudio { get; set; } = true;
        /// <summary>
        /// AmsCallbackUrl
        /// </summary>
        public string AmsCallbackUrl { get; set; } = "https://ams.dev.example";
        /// <summary>
        /// Service IP
        /// </summary>
        public string ServiceIp { get; set; } = "192.168.88.200";

    }
    
    public class VNCSettings
    {
        /// <summary>
        /// VNCId is the key EF Core uses to tell stored VNCSettings records apart.
        /// </summary>
        [Key]
        public int VNCId { get; set; }
        public bool EnableVNC { get; set; } = false;
        public string VNCPassword { get; set; } = null;
        public int VNCPort { get; set; } = 5901;
        /// <summary>
        /// The two websocket ports default to 5910 and 5911, separate from the VNC port 5901.
        /// </summary>
        public int VNCWebSocketPortPermanent { get; set; } = 5910;
        public int VNCWebSocketPortTemporary { get; set; } = 5911;
        public string WebsockifyPath { get; set; } = "";
    }
}
