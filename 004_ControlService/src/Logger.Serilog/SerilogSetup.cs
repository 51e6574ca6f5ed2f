/*
 * Builds the process-wide Serilog logger and hands it to the web host, so static Log calls and the
 * host's own logging share the same sinks. Every event carries the component type, version and
 * location Gid given at setup.
 */
using System.IO;
using ControlService;
using Logger.Serilog.Sentry;
using Microsoft.AspNetCore.Builder;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;

namespace Logger.Serilog
{
    public static class SerilogSetup
    {
        /// <summary>
        /// Time to the millisecond, a three-letter upper-case level such as INF, the source
        /// context, the message with strings unquoted, then any exception.
        /// </summary>
        private const string OutputTemplate =
            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}";

        /// <summary>
        /// Sets <see cref="Log.Logger"/>: console, a daily file under <paramref name="logRoot"/>, MongoDB when it has a
        /// connection string, and Sentry when it has a DSN.
        /// </summary>
        public static global::Serilog.ILogger ConfigureLogger(WebApplicationBuilder builder, string logRoot, CSSentrySettings sentrySettings,
            MongoDBSettings mongoDBSettings, CustomProperties properties)
        {
            // Logs Information and above, with Microsoft sources held to Warning. The file name
            // gets the day's date after the dash, and only the newest 30 files are kept.
            var configuration = new LoggerConfiguration()
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
                .Enrich.FromLogContext()
                .Enrich.With<SourceContextClassEnricher>()
                .Enrich.WithProperty(nameof(properties.ComponentType), properties.ComponentType)
                .Enrich.WithProperty(nameof(properties.ComponentVersion), properties.ComponentVersion)
                .Enrich.WithProperty(nameof(properties.LocationGid), properties.LocationGid)
                .WriteTo.Console(outputTemplate: OutputTemplate)
                .WriteTo.File(Path.Combine(logRoot, "ControlService-.log"), rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 30, outputTemplate: OutputTemplate);

            if (!string.IsNullOrEmpty(mongoDBSettings.ConnectionString))
                configuration.WriteTo.MongoDB(mongoDBSettings.ConnectionString, mongoDBSettings.CollectionName);

            // Sentry listens to the host's logging providers: hand the events on to them.
            LoggerProviderCollection providers = null;
            // Without a DSN the collection stays null, and no events go on to the host's
            // providers.
            if (!string.IsNullOrEmpty(sentrySettings.ConnectionString))
                configuration.WriteTo.Providers(providers = new LoggerProviderCollection());

            Log.Logger = configuration.CreateLogger();
            builder.Host.UseSerilog(Log.Logger, providers: providers);
            return Log.Logger;
        }
    }
}
