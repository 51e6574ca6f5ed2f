using Core.Logger;
using NLog;
using System;
using System.Linq;

namespace Logger.NLog
{
    public class NLogLogger : ILogger, IDisposable
    {
        private readonly global::NLog.Logger _logger;
        
        /// <summary>
        /// Internal, so loggers are only created through NLogProvider, which configures the "App"
        /// targets first.
        /// </summary>
        internal NLogLogger(global::NLog.Logger logger)
        {
            _logger = logger;
        }

        public void Fatal(Exception exception, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            var message = String.Format("{0} {1}(line {2}):\r\n{3}", sourceFilePath, memberName, sourceLineNumber, exception);
            _logger.Fatal(message);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception to log.</param>
        /// <param name="message">An optional message associated with the exception.</param>
        /// <param name="memberName">The name of the calling member.</param>
        /// <param name="sourceFilePath">The source file path of the caller.</param>
        /// <param name="sourceLineNumber">The line number where the logging is done.</param>
        public void Error(Exception exception, string message = "", string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            var msg = String.Format("{0} {1}(line {2}):\r\n{3}\r\n{4}", sourceFilePath, memberName, sourceLineNumber, message, exception);
            _logger.Error(msg);
        }

        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="memberName">The name of the calling member.</param>
        /// <param name="sourceFilePath">The source file path of the caller.</param>
        /// <param name="sourceLineNumber">The line number where the logging is done.</param>
        public void Info(string message, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            var msg = String.Format("{0} {1} (line {2}):\r\n{3}", sourceFilePath, memberName, sourceLineNumber, message);
            _logger.Info(msg);
        }

        /// <summary>
        /// This removes every rule that matches this logger's name, and its targets, so any other
        /// logger with the same name stops writing too.
        /// </summary>
        public void Dispose()
        {
            // Snapshot with ToList because rules are removed from LoggingRules inside the loop,
            // and changing a list while enumerating it throws.
            var rules = LogManager.Configuration.LoggingRules.ToList();
            foreach (var rule in rules)
            {
                if (!rule.NameMatches(_logger.Name))
                    continue;

                // Copied before removal for the same reason as the rule list.
                var targets = rule.Targets.ToList();
                foreach (var target in targets)
                    LogManager.Configuration.RemoveTarget(target.Name);

                LogManager.Configuration.LoggingRules.Remove(rule);
            }
        }
    }
}
