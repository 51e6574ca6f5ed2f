/*
 * Holds login details for a remote machine; the VPN host maps to the JSON key vpn_host.
 */
using Newtonsoft.Json;

namespace AMSproto.RemoteMachine
{
    public class Credentials
    {
        public string Host { get; set; }
        
        [JsonProperty("vpn_host")]
        public string VpnHost { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
