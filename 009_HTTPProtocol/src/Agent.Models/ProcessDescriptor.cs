/*
 * Plain record of one agent-managed process. It holds the launch fields (path, arguments, shell
 * execution), the runtime state, and the app and session it belongs to.
 */
using System;

namespace Agent.Models
{
    /// <summary>
    /// A process that an agent starts, watches and stops.
    /// </summary>
    public class ProcessDescriptor
    {
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Args { get; set; }
        public bool UseShellExecute { get; set; }
        public int PID { get; set; }
        public bool IsRun { get; set; }
        public bool IsSessionInstance { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public int PlaygroundId { get; set; }
        public string PlaygroundName { get; set; }
        /// <summary>
        /// SessionStarted and SessionType are strings, so nothing here fixes their format.
        /// </summary>
        public string SessionStarted { get; set; }
        public string SessionType { get; set; }
    }
}
