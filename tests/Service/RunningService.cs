using System.Net;
using System.Net.Sockets;
using ControlService.Models.Settings;
using ControlService.Tests.TalmetiaApi;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace ControlService.Tests.Service;

/// <summary>
/// The service, started once per test process from its own Main, on free ports, with its data under the
/// temp folder of <see cref="TestEnvironment"/>. Its database is left one migration behind first, so the start
/// has to migrate it.
/// </summary>
public static class RunningService
{
    /// <summary>
    /// The database is left at this migration, so Main has to apply the last one.
    /// </summary>
    public const string MigrationBeforeLast = "20250429084351_buildsPaths";

    private static readonly Lazy<(Uri Http, Uri WebSocket)> started = new(Start);

    public static Uri Http => started.Value.Http;

    public static Uri WebSocket => started.Value.WebSocket;

    /// <summary>
    /// The AMS stand-in's port, where the service's AMS settings point (tests/AMS starts the stand-in there).
    /// </summary>
    public static readonly int AmsPort = FreePort();

    /// <summary>
    /// The matchmaking stand-in's port, where the service's MaMa settings point (tests/MaMa starts the stand-in there).
    /// </summary>
    public static readonly int MaMaPort = FreePort();

    /// <summary>
    /// The location the service started with: its matchmaking commands come on this location's queue.
    /// </summary>
    public static int LocationGidAtStart { get; private set; }

    /// <summary>
    /// Port 0 makes the OS pick an unused loopback port. The listener is stopped so the caller can
    /// bind that port.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static (Uri, Uri) Start()
    {
        // The cloud's requests of the start (the registry's app list, the locations) go to its stand-in.
        _ = TalmetiaCloud.Domain;
        int httpPort = FreePort(), wsPort = FreePort();
        using (var db = Startup.dataContext)
        {
            // Migrated up first so the settings rows match the current model. It goes back one
            // migration only after SaveChanges.
            db.Database.Migrate();
            var settings = db.SettingsItems.FirstOrDefault() ?? db.SettingsItems.Add(Settings.Default).Entity;
            settings.ServicePort = (uint)httpPort;
            settings.ServiceWSPort = wsPort;
            settings.DownloadsSettings.SecondsBtwCheckLoadings = 1;
            // AMS at its stand-in and the broker of .ci/run; a finished session frees the booked machines.
            settings.AmsSettings.ServiceUrl = "127.0.0.1";
            settings.AmsSettings.ServicePort = AmsPort;
            settings.AmsSettings.Token = "ams-token";
            settings.AmsSettings.Login = settings.AmsSettings.Password = "lcs";
            settings.AmsSettings.ProlongateAfterSession = false;
            // A server location of the matchmaking stand-in, with the local MM service.
            settings.LocationType = LocationType.ServerLCS;
            settings.MaMaSettings.Domain = settings.MaMaSettings.MMServiceUrl = $"http://127.0.0.1:{MaMaPort}";
            settings.MaMaSettings.Secret = "mama-secret";
            settings.MaMaSettings.RabbitMQEnabled = settings.MaMaSettings.EnableLocalMM = true;
            settings.MaMaSettings.RabbitMQSettings.Host = "127.0.0.1";
            settings.MaMaSettings.RabbitMQSettings.Port = 5672;
            settings.MaMaSettings.RabbitMQSettings.Login = settings.MaMaSettings.RabbitMQSettings.Password = "lcs";
            // Read before Main starts, so it is the location of the first start even if a test
            // changes it.
            LocationGidAtStart = settings.CurrentlocationGid;
            db.SaveChanges();
            db.GetService<IMigrator>().Migrate(MigrationBeforeLast);
        }

        // A background thread does not keep the test process alive while Main keeps running.
        new Thread(() => Program.Main([])) { IsBackground = true }.Start();

        var http = new Uri($"http://127.0.0.1:{httpPort}/");
        using var client = new HttpClient();
        // Polls every 200 ms. Connection failures are swallowed until two minutes have passed,
        // then they propagate.
        var deadline = DateTime.UtcNow.AddMinutes(2);
        while (true)
        {
            try
            {
                // .Result wraps failures in AggregateException, which the filter below catches.
                if (client.GetAsync(http).Result.IsSuccessStatusCode)
                    return (http, new Uri($"ws://127.0.0.1:{wsPort}/"));
            }
            catch (AggregateException) when (DateTime.UtcNow < deadline)
            {
            }
            Thread.Sleep(200);
        }
    }
}

/// <summary>
/// The running service and its database are one per process: the tests that use them run alone.
/// </summary>
[CollectionDefinition(nameof(RunningService), DisableParallelization = true)]
public class RunningServiceCollection
{
}
