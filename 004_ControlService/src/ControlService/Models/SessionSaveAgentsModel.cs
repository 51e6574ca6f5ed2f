/*
 * Row linking one agent to a session by their Guids, together with the agent's ProcessDescriptor.
 */
using System;
using Agent.Models;
using System.Collections.Generic;
using ControlService.DataBaseContext;
using ControlService.Modules.Location;

namespace ControlService.Models;
public class SessionSaveAgentsModel
{
    public int Id { get; set; }
    public Guid SessionGuid { get; set; }
    public Guid AgentGuid { get; set; }
    public ProcessDescriptor ProcessDescriptor { get; set; }
    public SessionSaveAgentsModel() { }

    /// <summary>
    /// Converts one entry of an Agent-to-ProcessDescriptor dictionary, the shape
    /// SessionSaveModel.ClientProcessDescriptors returns, and keeps only the agent's Guid.
    /// </summary>
    public SessionSaveAgentsModel(KeyValuePair<Agent, ProcessDescriptor> pair, Guid sessionGuid)
    {
        ProcessDescriptor = pair.Value;
        AgentGuid = pair.Key.Guid;
        SessionGuid = sessionGuid;
    }
}
