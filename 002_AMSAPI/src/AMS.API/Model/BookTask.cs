/*
 * One booking task inside BookTaskResult; snake_case keys are mapped by attribute and the rest by
 * name. Status and timestamps stay raw strings, unlike UnbookTask's enum status.
 */
using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class BookTask
    {
        public int Id { get; set; }
        public string Region { get; set; }
        public string Location { get; set; }
        [JsonProperty("task_status")]
        public string TaskStatus { get; set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }
        [JsonProperty("rm")]
        public RemoteMachine RemoteMachine { get; set; }

    }
}
