using System.Collections.Generic;

namespace HTTPProtocol.Models.Settings
{
    /// <summary>
    /// The settings the control service hands to an agent.
    /// </summary>
    public class AgentSettings
    {
        /// <summary>
        /// Empty by default, so an unset value is not null.
        /// </summary>
        public List<string> BuildsPaths { get; set; } = new List<string>();
    }
}
