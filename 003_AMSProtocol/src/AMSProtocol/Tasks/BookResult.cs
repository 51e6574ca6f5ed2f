/*
 * Booking reply: a success flag, a message, and the task id and ETA read from the JSON keys taskId
 * and ETA.
 */
using Newtonsoft.Json;

namespace AMSproto.Tasks
{
    public class BookResult
    {
        public bool Result { get; set; }
        [JsonProperty("taskId")]
        public int TaskId { get; set; }
        
        [JsonProperty("ETA")]
        public int Eta { get; set; }
        
        public string Message { get; set; }
    }
}
