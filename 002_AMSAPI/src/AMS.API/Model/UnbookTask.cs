/*
 * One unbook task with its machine; unlike BookTask, task_status binds to the TaskStatus enum, so
 * an unknown status string makes deserialization fail.
 */
using System;

using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class UnbookTask
    {
        public int Id { get; set; }
        [JsonProperty("task_status")]
        public TaskStatus TaskStatus { get; set; }
        [JsonProperty("created_at")]
        public String CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public String UpdatedAt { get; set; }
        [JsonProperty("rm")]
        public RemoteMachine RemoteMachine { get; set; }
    }
}
