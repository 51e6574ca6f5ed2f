/*
 * Booking reply; the JSON keys task and ETA map to TaskId and Eta, and Result binds by name.
 */
using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class BookResult
    {
        public bool Result { get; set; }
        [JsonProperty("task")]
        public int TaskId { get; set; }
        [JsonProperty("ETA")]
        public int Eta { get; set; }
    }
}
