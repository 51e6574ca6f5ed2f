/*
 * Provides one process-wide pair of Serilog loggers: a core logger that writes to the console and
 * to a file, and a web logger that writes only to a file. Static helpers send messages to the core
 * logger, and errors and warnings also go to Sentry. Init should run before any other call,
 * because the first use of Instance otherwise builds loggers rooted at the current directory.
 */
using System;
using System.IO;
using Sentry;
using Sentry.Protocol;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;

namespace ControlService.Modules
{
    public class Log
    {
        private static Log _instance = null;
        public readonly Serilog.Core.Logger log;
        public readonly Serilog.Core.Logger web;

        public static Log Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Log();
                }

                return _instance;
            }
        }

        private Log(String path = "./")
        {
            // Each log file rolls daily, the newest 31 files are kept, and each file is capped at
            // 1 GiB (1 * 1024 * 1024 * 1024 bytes).
            log = new LoggerConfiguration()
                .WriteTo.Console(theme: AnsiConsoleTheme.Code)
                .WriteTo.File(Path.Combine(path, "lcs-core-log-.txt"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31, fileSizeLimitBytes: 1 * 1024 * 1024 * 1024)
                .CreateLogger();
            web = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(path, "lcs-web-log-.txt"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31, fileSizeLimitBytes: 1 * 1024 * 1024 * 1024)
                .CreateLogger();
        }

        public static void Init(string log_dir)
        {
            _instance = new Log(log_dir);
        }

        public static void Info(string msg)
        {
            Instance.log.Information(msg);
        }

        public static void Error(Exception ex, string msg)
        {
            SentrySdk.CaptureException(ex);
            Instance.log.Error(ex, msg);
        }

        public static void Error(Exception ex)
        {
            Error(ex, ex.Message);
        }

        public static void Warn(string msg)
        {
            // Warnings reach Sentry at Info level and are written locally as Information, not as
            // Warning.
            SentrySdk.CaptureMessage(msg, SentryLevel.Info);
            Instance.log.Information(msg);
        }
    }
}
