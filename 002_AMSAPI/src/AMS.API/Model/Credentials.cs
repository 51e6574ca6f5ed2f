/*
 * Login details nested in RemoteMachineCredentials; only vpn_host needs an attribute, and the
 * other keys bind by property name.
 */
using System;

using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class Credentials
    {
        public String Host { get; set; }

        [JsonProperty("vpn_host")]
        public String VpnHost { get; set; }
        public String User { get; set; }

        public String Password { get; set; }
    }
}
