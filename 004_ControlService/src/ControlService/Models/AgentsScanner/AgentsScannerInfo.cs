/*
 * Reports scanner running state and available agent names; starts idle and empty.
 */
using System.Collections.Generic;

namespace ControlService.Models.AgentsScanner
{
    public class AgentsScannerInfo
    {
        public bool IsRunning { get; set; } = false;
        public List<string> AvailableAgents { get; set; } = new();
    }
}
