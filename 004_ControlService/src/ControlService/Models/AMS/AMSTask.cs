/*
 * Holds one task's identity, status text, target playground and agent, operation type and creation
 * time as data only, with no behaviour.
 */
using AMSprotocol.Tasks;
using System;

namespace ControlService.Models.AMS
{
    public class AMSTask
    {
        public int TaskId { get; set; }
        public string Status { get; set; }
        public int PlaygroundId { get; set; }
        public string Description { get; set; }
        public AgentWrapper Agent { get; set; }
        public int RMId { get; set; }
        public OperationType OperationType { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
