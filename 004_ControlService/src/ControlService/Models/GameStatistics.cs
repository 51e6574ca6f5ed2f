/*
 * Carries one game's statistics record, with Newtonsoft.Json property names in snake_case such as
 * location_id and game_results used when reading and writing JSON.
 */
using Newtonsoft.Json;
using System;

namespace ControlService.Models
{
    public class GameStatistics
    {
        [JsonProperty("location_id")]
        public ulong LocationId { get; set; }

        [JsonProperty("playground_id")]
        public long? PlaygroundId { get; set; }

        [JsonProperty("game")]
        public string Game { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("session_id")]
        public ulong? SessionId { get; set; }

        [JsonProperty("launch_uuid")]
        public string LaunchId { get; set; }

        [JsonProperty("session_type")]
        public string SessionType { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft.Json writes whatever value is assigned, and on reading it
        /// keeps the raw JSON token instead of mapping it to a fixed class.
        /// </summary>
        [JsonProperty("game_results")]
        public object GameResults { get; set; }

        [JsonProperty("session_datetime")]
        public string SessionDateTime { get; set; }

        [JsonProperty("launch_datetime")]
        public string LaunchDateTime { get; set; }
    }
}
