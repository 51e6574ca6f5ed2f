/*
 * Links a machine, by rm_id, to its Credentials; ecs_id must parse as a Guid or deserialization
 * fails.
 */
using System;

using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class RemoteMachineCredentials
    {
        [JsonProperty("ecs_id")]
        public Guid EcsId { get; set; }
        public Credentials Credentials { get; set; }
        [JsonProperty("rm_id")]
        public Int32 RmId { get; set; }
    }
}
