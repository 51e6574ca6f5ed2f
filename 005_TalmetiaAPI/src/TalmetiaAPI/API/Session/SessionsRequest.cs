/*
 * Lists sessions for a playground between two dates with a GET to sessions, sending date_start,
 * date_end and playground as query values.
 */
using System;
using System.Collections.Generic;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.Session
{
    public class SessionsRequest : GetMethod<List<LauncherSession>>
    {
        public SessionsRequest(DateTime from, DateTime to, int playgroundId)
        {
            // Only the date part is kept, so the time of day in from and to has no effect.
            From = from.ToString("yyyy-MM-dd");
            To = to.ToString("yyyy-MM-dd");
            PlaygroundId = playgroundId;
        }

        protected override string Uri => "sessions";

        [JsonProperty("date_start")]
        public string From { get; set; }

        [JsonProperty("date_end")]
        public string To { get; set; }

        [JsonProperty("playground")]
        public int PlaygroundId { get; set; }
    }
}
