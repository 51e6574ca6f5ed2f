/*
 * Starts the web service: it reads launch flags, sets up Sentry and Serilog, runs Startup's
 * service and pipeline setup, and sends every remaining request to a redirect to the site root.
 * The listening port comes from the first settings row of the data context held by Startup. While
 * the host runs, a background task tells a local launcher over a named pipe that the web side is
 * ready. RestartService starts a new copy of the executable with the startup flag, then ends the
 * current process.
 */
#region

using System.IO.Pipes;
using System.Reflection;
using System.Text;
using ControlService;
using ControlService.DataBaseContext;
using ControlService.Modules.CustomMiddleWares.Helpers;
using ControlService.Modules.Helpers;
using Logger.Serilog;
using Logger.Serilog.Sentry;
using Sentry;
using Serilog;

#endregion

public static class Program
{
    
    #region Variables

    /// <summary>
    /// Set to true only when the "-startup" argument is present; otherwise it stays false.
    /// </summary>
    public static bool IsRealWorldLaunch = false;
    /// <summary>
    /// Milliseconds to wait for the launcher's pipe server before giving up.
    /// </summary>
    private const int _pipeClientConnectTimeout = 2000;
    private static string _launcherPipeName = "TalmetiaLauncherPipe";

    #endregion

    #region Static Methods

    private static void SetLaunchFlags(string[] args)
    {

        foreach (string arg in args)
        {
            // The match ignores case, so "-Startup" also sets the flag. The loop stops at the
            // first match.
            string argl = arg.ToLower();
            if (argl == "-startup")
            {
                IsRealWorldLaunch = true;
                break;
            }
        }
    }

    public static void Main(string[] args)
    {
        SetLaunchFlags(args);
        

        var builder = WebApplication.CreateBuilder(args);
        Version version = typeof(Program).Assembly.GetName().Version;

        var startup = new Startup(builder.Configuration);

        var sentrySettings = new CSSentrySettings();
        builder.WebHost.UseSentry(options =>
        {
            options.Dsn = sentrySettings.ConnectionString;
            options.Debug = false; //Enable to see sentry errors
            options.TracesSampleRate = 1.0; // 100% of all transactions are sent to Sentry
        });

        // The log root must be built before the logger is configured, because it is passed into
        // the logger setup.
        string logRoot = Startup.BuildLogRoot();

        var props = new CustomProperties()
        {
            ComponentType = "ControlService",
            ComponentVersion = version.ToString(),
            LocationGid = LocationHelper.GetLocationGid(builder)
        };

        SerilogSetup.ConfigureLogger(builder, logRoot, sentrySettings, new MongoDBSettings(), props);

        Log.Information("Starting web host");

        #region Info

        Log.Information("Location Control System");
        Log.Information($"Version: {version}");

        #endregion
        
        try
        {
            Log.Information("Before ConfigureServices");
            startup.ConfigureServices(builder.Services);
            Log.Information("After ConfigureServices");

            var app = builder.Build();
            startup.Configure(app, app.Environment);
            Log.Information("After build");
           
            app.UseSentryTracing();
                    
            // The predicate is always true, so every request that reaches this point in the
            // pipeline goes to the redirect branch.
            app.MapWhen(
                context => true,
                NewUi3
            );
                    
            DataContext dataContext = Startup.dataContext;
            var port = (uint)dataContext.SettingsItems.FirstOrDefault().ServicePort;
            // The notification runs in the background so that the pipe connect timeout of up to 2
            // s does not delay app.Run.
            _ = Task.Run(() => SendWebIsReadyMsg());
            // app.Run blocks until the host shuts down, so the next line runs only after the
            // service stops.
            app.Run($"http://*:{port}");
            Log.Information($"Service started on port {port}");
        }
        catch (Exception e) when (e is not HostAbortedException)
        {
            // The exception filter excludes HostAbortedException, so a host abort is not logged as
            // fatal or sent to Sentry.
            Log.Fatal(e, "Host terminated unexpectedly");
            SentrySdk.CaptureException(e);
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    public static void RestartService()
    {
        Log.Information( "Restart service, Friendly name: " + AppDomain.CurrentDomain.FriendlyName);
        // The process is relaunched by the app domain's friendly name, and the "-startup" argument
        // makes the new instance set IsRealWorldLaunch.
        System.Diagnostics.Process.Start(AppDomain.CurrentDomain.FriendlyName, "-startup");
        Environment.Exit(0);
    }

    private static void NewUi3(IApplicationBuilder app)
    {
        app.Run(async context =>
        {
            // Redirect sends a 302 response that points to "/".
            await Task.Run(() => context.Response.Redirect("/"));
        });
    }

    private static async void SendWebIsReadyMsg()
    {
        NamedPipeClientStream pipeClient =
            new NamedPipeClientStream(".", _launcherPipeName, PipeDirection.InOut,
                PipeOptions.None, System.Security.Principal.TokenImpersonationLevel.Impersonation);

        try
        {
            // Connect throws if no server answers within 2000 ms; the catch below then drops the
            // notification without logging.
            pipeClient.Connect(_pipeClientConnectTimeout);

            if (pipeClient.IsConnected)
            {
                string messageToSend = "Web is ready";

                // The message is sent as raw UTF-8 bytes, with no length prefix and no terminator.
                byte[] messageBytes = Encoding.UTF8.GetBytes(messageToSend);
                pipeClient.Write(messageBytes, 0, messageBytes.Length);
            }

            pipeClient.Close();
        }
        catch
        {
            //Launcher pipe was not found
            return;
        }
    }

    #endregion

    
} //Class end
