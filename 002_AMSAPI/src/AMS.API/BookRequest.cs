/*
 * Request body for booking machines: PostAsync sends Region, Location, Count and Force as JSON to
 * api/rm/book and reads the reply as AMSproto.Tasks.BookResult.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace AMS.API
{
    using AMS.API.Model;

    public class BookRequest : RequestMethod<AMSproto.Tasks.BookResult>
    {
        protected override String Uri => "api/rm/book";

        [JsonProperty("region")]
        public String Region { get; set; }

        [JsonProperty("location")]
        public String Location { get; set; }

        /// <summary>
        /// Defaults to 1 when the caller does not set it.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; } = 1;

        [JsonProperty("force")]
        public bool Force { get; set; }

        public BookRequest(String region, String location)
        {
            Region = region;
            Location = location;
        }
    }
}
