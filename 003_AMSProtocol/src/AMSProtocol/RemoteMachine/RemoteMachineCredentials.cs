/*
 * Pairs a machine's Credentials with its ecs_id Guid and integer rm_id, as named in JSON.
 */
using System;
using Newtonsoft.Json;

namespace AMSproto.RemoteMachine
{
    public class RemoteMachineCredentials
    {
        [JsonProperty("ecs_id")]
        public Guid EcsId { get; set; }
        public Credentials Credentials { get; set; }
        
        [JsonProperty("rm_id")]
        public int RmId { get; set; }
    }
}
