/*
 * Fetches schedules with a GET to schedule, passing the filters as query values. Json.NET writes
 * booleans as True or False, so the defaults give rm_overlap=False and with_booked=True.
 */
using System;
using System.Collections.Generic;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal
{
    /// <summary>
    /// Get schedule for the specified location
    /// </summary>
    [Obsolete]
    public class GetScheduleList : GetMethod<List<Schedule>>
    {
        public GetScheduleList(Location location = null, bool isOverlap = false, bool isWithBooked = true)
        {
            LocationIId = location?.Id;
            IsOverlap = isOverlap;
            IsWithBooked = isWithBooked;
        }

        protected override string Uri => "schedule";

        /// <summary>
        /// A null location leaves this key out of the query entirely, so no location filter is
        /// sent.
        /// </summary>
        [JsonProperty("location", NullValueHandling = NullValueHandling.Ignore)]
        public ulong? LocationIId { get; set; }

        [JsonProperty("rm_overlap")]
        public bool IsOverlap { get; set; }

        [JsonProperty("with_booked")]
        public bool IsWithBooked { get; set; }
    }
}
