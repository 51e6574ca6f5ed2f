/*
 * Builds the web UI's view of a control-service session. The constructor copies the session's
 * fields one by one and turns each non-null agent wrapper into an agent state for that same
 * session. The view only takes these values at construction, so it does not follow later changes
 * to the source session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControlService.Models;
using ControlService.Models.Builds;
using Talmetia.Model;

namespace ControlService.Web.Model
{
    /// <summary>
    /// A session as the web UI shows it, with the state of the given agents in it.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Both arguments must be non-null: a null session fails on its first field read, and a
        /// null agent list makes the Where call throw.
        /// </summary>
        public Session(ControlService.Models.Session session, List<AgentWrapper> agents)
        {
            Guid = session.Guid;
            Sid = session.Sid;
            State = session.State;
            Type = session.Type;
            // A session without a playground gets gid 0 instead of throwing, so 0 here means no
            // playground.
            PlaygroundGid = session.Playground?.Gid ?? 0;
            App = session.App;
            Build = session.Build;
            TrackingType = session.TrackingType;
            Started = session.Started;
            Stopped = session.Stopped;
            ScheduleItem = session.ScheduleItem;
            BookingSession = session.BookingSession;
            CanStream = session.CanStream;
            // Null wrappers are skipped before conversion, so an empty or all-null list gives an
            // empty Agents list.
            Agents = agents.Where(a => a != null).Select(a => a.ToAgentState(session)).ToList();
        }

        public Guid Guid { get; set; }
        public int? Sid { get; set; }
        public SessionState State { get; set; }
        public SessionType Type { get; set; }
        public int PlaygroundGid { get; set; }
        public Application App { get; set; }
        public ArtifactManifest Build { get; set; }
        public TrackingType TrackingType { get; set; }
        public DateTime? Started { get; set; }
        public DateTime? Stopped { get; set; }
        public Talmetia.Model.ScheduleItem ScheduleItem { get; set; }
        public Talmetia.Model.Session BookingSession { get; set; }
        public bool CanStream { get; set; }
        public List<Agent> Agents { get; set; }
    }
}
