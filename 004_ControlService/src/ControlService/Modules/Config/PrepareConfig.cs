/*
 * Data holder grouping a list of agents with a session config path and an anchor preset string.
 */
using System.Collections.Generic;
using ControlService.Models;

namespace ControlService.Modules.Config
{
    using Agent = ControlService.Models.Agent;

    public class PrepareConfig
    {
        public List<Agent> agents { get; set; }
        public string SessionConfigPath { get; set; }
        
        public string AnchorPreset { get; set; }
    }
}
