/*
 * Saved snapshot of a Session. The constructor copies the session's state, start time and Guid.
 * The agent descriptors are not stored on this object but are rebuilt on each read from rows
 * matched by SessionGuid.
 */
using System;
using Agent.Models;
using System.ComponentModel.DataAnnotations.Schema;
using Talmetia.Model;
using ControlService.Modules.Location;
using ControlService.DataBaseContext;
using System.Collections.Generic;
using System.Linq;
using MaMa.Model;

namespace ControlService.Models
{
    public class SessionSaveModel
    {
        public int Id { get; set; }
        public Session Session { get; set; } = new();
        public SessionState SessionState { get; set; }
        public DateTime? SessionStarted { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public Guid SessionGuid { get; set; }

        /// <summary>
        /// Excluded from database mapping. Each read queries every descriptor row with this
        /// SessionGuid and pairs it, by Guid, with an agent currently known to
        /// LocationService.Agents.
        /// </summary>
        [NotMapped]
        public Dictionary<Agent, ProcessDescriptor> ClientProcessDescriptors
        {
            get
            {
                using var context = Startup.dataContext;
                var dict = new Dictionary<Agent, ProcessDescriptor>();
                foreach (var item in context.SessionAgentsDescriptors.Where(d => d.SessionGuid == SessionGuid))
                {
                    var agent = LocationService.Agents.Values.FirstOrDefault(a => a.Model.Guid == item.AgentGuid)?.Model;
                    if (agent == null) // agent disconnected
                        continue;
                    // Uses indexer assignment, so if two rows name the same agent the later row
                    // wins instead of throwing.
                    dict[agent] = item.ProcessDescriptor;
                }

                return dict;
            }
        }

        public SessionSaveModel() { }

        public SessionSaveModel(Session session)
        {
            Session = session;
            SessionState = session.State;
            SessionStarted = session.Started;
            SessionGuid = session.Guid;
        }
    }
}
