/*
 * Mutable record of a game client's IP, roles, identifiers and connection state, filled through
 * public setters.
 */
using System.Collections.Generic;

namespace HTTPProtocol.Models
{
    public class GameClientInfo
    {
        public string IP { get; set; }
        public List<HTTPProtocol.Models.Role> Roles { get; set; }
        public List<string> IDs { get; set; }
        public bool Disconnected { get; set; }
        /// <summary>
        /// Both timestamps are plain strings, and no format is enforced here.
        /// </summary>
        public string LastConnectTimestamp { get; set; }
        public string LastDisconnectTimestamp { get; set; }
        public GameClientInfo() { }
    }
}
