/*
 * Holds one process record tied to an agent and a location as plain settable properties, with no
 * logic or validation.
 */
using System;

namespace GpuProcessInfo {
    public class GpuProcessInfo {
        public string AgentName { get; set; }
        public string AgentIP { get; set; }
        public string AgentGUID { get; set; }
        public int ProcessId { get; set; }
        public string ProcessName { get; set; }
        public string ProcessPath { get; set; }
        /// <summary>
        /// Nothing here keeps FirstTimeDetected at or before LastTimeDetected; both stay
        /// DateTime.MinValue until set.
        /// </summary>
        public DateTime FirstTimeDetected { get; set; }
        public DateTime LastTimeDetected { get; set; }
        public int GpuUsage { get; set; }
        public int LocationGid { get; set; }
        public string LocationName { get; set; }
    }
}
