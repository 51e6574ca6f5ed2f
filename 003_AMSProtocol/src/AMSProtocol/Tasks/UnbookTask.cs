/*
 * Unbooking task record as exchanged in JSON: id, status and string timestamps, with the machine
 * under the rm key.
 */
using AMSproto.RemoteMachine;
using Newtonsoft.Json;

namespace AMSproto.Tasks
{
    public class UnbookTask
    {
        public int Id { get; set; }
        [JsonProperty("task_status")]
        public TaskStatus TaskStatus { get; set; }
        
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("rm")]
        public RemoteMachine.RemoteMachine RemoteMachine { get; set; }
    }
}
