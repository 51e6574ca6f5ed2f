/*
 * Sets up NLog file logging for the logger named App. Init replaces the global NLog configuration
 * and builds a log folder from local app data, the entry assembly's trademark and product name,
 * and the component. It then adds a separate file target and rule for each of Fatal, Error and
 * Info. All file names use one timestamp, taken when the type is first initialized.
 */
using Core.Logger;
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;
using System.Reflection;
using Environment = System.Environment;

namespace Logger.NLog
{
    public sealed class NLogProvider : LoggerProvider<ILogger, ILoggerConfiguration>
    {
        protected override ILogger Logger { get; set; }
        /// <summary>
        /// AddFileTarget reads this path, so CreateLogger must set it before adding any target.
        /// </summary>
        private static string LogFolderPath;
        private const string LogFolderName = "Logs";
        private static readonly DateTime DateTime = DateTime.UtcNow;
        private const long ArchiveAboveSize = 5242880; // 5 MB

        public override void Init(ILoggerConfiguration configuration)
        {
            LogManager.Configuration = new LoggingConfiguration();
            // The configuration must be an NLogConfiguration. Any other type throws
            // InvalidCastException.
            Logger = CreateLogger((NLogConfiguration)configuration);
        }

        private static NLogLogger CreateLogger(NLogConfiguration configuration)
        {
            var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var trademark = entryAssembly.GetTrademark();
            var name = entryAssembly.GetProductName();
            var component = configuration.Component;

            // For example, this gives LocalAppData\Trademark\Product\Component\Logs. A null
            // component makes Path.Combine throw.
            LogFolderPath = Path.Combine(localAppData, trademark, name, component, LogFolderName);

            LogManager.ThrowExceptions = false;
            InternalLogger.LogLevel = LogLevel.Off;
            // This path matters only if LogLevel is raised above Off.
            InternalLogger.LogFile = Path.Combine(LogFolderPath, "nlog-internal.log");

            AddFileTarget(LogLevel.Fatal);
            AddFileTarget(LogLevel.Error);
            AddFileTarget(LogLevel.Info);

            LogManager.Configuration.Reload();
            // Loggers created before this call pick up the new rules only after this
            // reconfiguration.
            LogManager.ReconfigExistingLoggers();

            var logger = new NLogLogger(LogManager.GetLogger("App"));
            return logger;
        }

        internal static void AddFileTarget(LogLevel level)
        {
            // For Error, the target is named AppError and writes to Logs/<date>/<time>_Error.log.
            // It archives daily or above 5 MB, with rolling numbering and at most 30 archives.
            var target = new FileTarget("App" + level.Name)
            {
                FileName = String.Format(@"{0}/{1:yyyy-MM-dd}/{2:HH-mm-ss}_{3}.log", LogFolderPath, DateTime, DateTime, level.Name),
                Layout = @"${longdate} ${message} ${newline}",
                ArchiveFileName = String.Format(@"{0}/Archive/{1:yyyy-MM-dd}_{2}.log", LogFolderPath, DateTime, level.Name),
                ArchiveAboveSize = ArchiveAboveSize,
                ArchiveEvery = FileArchivePeriod.Day,
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                MaxArchiveFiles = 30
            };

            LogManager.Configuration.AddTarget(target);
            // The rule covers exactly one level, so each level's messages go only to their own
            // file.
            LogManager.Configuration.AddRuleForOneLevel(level, target, "App");
        }
    }
}
