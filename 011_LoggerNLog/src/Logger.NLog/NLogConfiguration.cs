/*
 * Carries the component name, which becomes one folder in the log path.
 */
using Core.Logger;

namespace Logger.NLog
{
    public class NLogConfiguration : ILoggerConfiguration
    {
        public string Component { get; set; }
    }
}
