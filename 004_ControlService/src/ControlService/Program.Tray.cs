/*
 * Starts the control service as a tray application. Main sets up Sentry and the tray icon, then
 * runs Run on a background task while the UI thread runs the Windows Forms message loop. Run sets
 * up logging and the configuration path, creates the auth, registry, session and location
 * singletons, and starts the web server; if the first start fails, it reserves the URL with netsh
 * and tries once more. A fault in Run is reported to Sentry and ends the message loop, which lets
 * Main return. The console window is hidden at start and toggled from the tray.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using ControlService.Modules;
using ControlService.Modules.Auth;
using ControlService.Modules.AMS;
using ControlService.Modules.Location;
using ControlService.Modules.NewTorrentService;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using ControlService.Web;
using Sentry;

namespace ControlService
{
    class Program
    {
        /// <summary>
        /// Holds the console's shown state for toggling; false matches Run hiding the console at
        /// start.
        /// </summary>
        private static bool Visible = false;
        private static NotifyIcon notifyIcon = new NotifyIcon();
        static private Service _amsInstance;
        static private uTorrentService _torrentInstance;
        static private RegistryService _registryInstance;
        static private LocationService _locationInstance;
        static private AuthService _authInstance;
        static private SessionService _sessionService;
        private static bool _canExit = false;

        static readonly string rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        static readonly string trademark = "Talmetia";
        static readonly string productName = "Location Control System";
        static readonly string componentName = "ControlService";


        #region dllimports
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        #endregion
        #region Console change visibility
        /// <summary>
        /// Locates the console by its current window title through FindWindow; when no window is
        /// found, the call does nothing.
        /// </summary>
        public static void SetConsoleWindowVisibility(bool visible)
        {
            // I don't like using P/Invoke, but it's the easism way here
            IntPtr hWnd = FindWindow(null, Console.Title);
            if (hWnd != IntPtr.Zero)
                if (visible)
                    ShowWindow(hWnd, 1); //1 = SW_SHOWNORMAL
                else
                    ShowWindow(hWnd, 0); //0 = SW_HIDE
        }

        public static void ChangeVisibility()
        {
            Visible = !Visible;
            SetConsoleWindowVisibility(Visible);
        }

        #endregion

        #region Init Tray
        /// <summary>
        /// The double-click and the Show/Hide item both toggle the console, and Exit stops the
        /// message loop started in Main, which lets Main return.
        /// </summary>
        public static void InitTray()
        {
            notifyIcon.DoubleClick +=
                delegate(object s, EventArgs e) { ChangeVisibility(); };

            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            notifyIcon.Visible = true;
            notifyIcon.Text = Application.ProductName;
            ContextMenuStrip strip = new ContextMenuStrip();

            strip.Items.Add("Show/Hide", null, (s, e) =>
                ChangeVisibility()
            );

            strip.Items.Add("Exit", null, (s, e) =>
            {
                Application.Exit();
            });
            notifyIcon.ContextMenuStrip = strip;
        }

        #endregion



        #region Path

        /// <summary>
        /// Config and log roots share the layout LocalApplicationData\Talmetia\Location Control
        /// System\ControlService\Config or Logs; only the log folder is created here.
        /// </summary>
        private static string BuildConfigRoot()
        {
            return Path.Combine(rootFolder, trademark, productName, componentName, "Config");
        }

        private static string BuildLogRoot()
        {
            var dir = Path.Combine(rootFolder, trademark, productName, componentName, "Logs");
            Directory.CreateDirectory(dir);
            return dir;
        }

        #endregion
        /// <summary>
        /// Sentry is set up first and disposed when Main leaves the using block, so reports from
        /// Run and its continuation must happen before the message loop ends.
        /// </summary>
        static void Main(string[] args)
        {
            using (SentrySdk.Init(options =>
                   {
                       // A Sentry Data Source Name (DSN) is required.
                       string dns = "https://SENTRY_PUBLIC_KEY@sentry.example/1";
                       options.Dsn = new Dsn(dns);
                       options.Debug = false; // Log debug infor
                   }))

            {
                try
                {
                    InitTray();
                    // The continuation runs only when Run throws; it reports the aggregate
                    // exception and exits the message loop. If Run finishes normally, the tray
                    // keeps running.
                    Task.Factory.StartNew(() => Run(args)).ContinueWith(t =>
                    {
                        SentrySdk.CaptureException(t.Exception);
                        Application.Exit();
                    }, TaskContinuationOptions.OnlyOnFaulted);
                    // Blocks the main thread, pumping tray events, until Application.Exit is
                    // called.
                    Application.Run();
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }
            }
        }

        static void Run(string[] args)
        {
            // Logging is set up before anything else logs; otherwise the first Log call would
            // create loggers that write to the current directory.
            Log.Init(BuildLogRoot());
            SetConsoleWindowVisibility(false);
            var version = typeof(Program).Assembly.GetName().Version;
            Log.Info("Location Control System");
            Log.Info($"Version: {version}");
            // ------------------------------------------------------------------------------------
            // Configuration
            // ------------------------------------------------------------------------------------
            ConfigService.Instance.ConfigRoot = BuildConfigRoot();
            // ------------------------------------------------------------------------------------


            _authInstance = Helper.NotNull(AuthService.Instance);
            //// <!-- Start web server -->
            var port = AppConfigService.Instance.Port;


            // The port comes from app configuration, read after the config root is set. A start
            // failure that survives the retry throws out of Run and closes the application.
            StartWebServer(port);
            _registryInstance = Helper.NotNull(RegistryService.Instance);

            _sessionService = Helper.NotNull(SessionService.Instance);
            _sessionService.AddMiddleware(new BuildSyncSessionMiddleware());
            _sessionService.AddMiddleware(new AccountingSessionMiddleware());
            // Handle restart
            Modules.Sessions.SessionService.Instance.RestartRequired += SessionService_RestartRequired;

            _locationInstance = Helper.NotNull(LocationService.Instance);

            Console.WriteLine("Press ENTER to exit..");
            // Blocks this background task until ENTER is pressed on the console, then stops the
            // web server; the tray and the message loop keep running.
            Console.ReadLine();
            WebUIServer.Stop().Wait();
            Log.Info("Service stoped");
        }

        private static void StartWebServer(uint port)
        {
            Log.Info("Starting web server...");
            try
            {
                WebUIServer.Start(port).Wait();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fail to start web server on port {port}");
                try
                {
                    var netshPath = Path.Combine(Environment.SystemDirectory, "netsh.exe");
                    StartSystemProcess(netshPath, $"http add urlacl url=http://+:{port}/ sddl=D:(A;;GX;;;S-1-1-0)");

                    Task.Delay(1000).Wait();
                    WebUIServer.Start(port).Wait();
                }
                catch (Exception ex2)
                {
                    Log.Error(ex2, $"Fail to bing port {port}");
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// On a restart request only the web server is stopped; nothing here starts it again.
        /// </summary>
        private static void SessionService_RestartRequired(object sender, System.EventArgs e)
        {
            WebUIServer.Stop().Wait();
            Log.Info("Service stoped");
        }

        /// <summary>
        /// Runs the executable by file name, with its own folder as the working directory, and
        /// reads all standard output, which waits until the process closes that output. Returns
        /// false and logs when starting throws.
        /// </summary>
        private static bool StartSystemProcess(string path, string args)
        {
            try
            {
                var filename = Path.GetFileName(path);
                var processInfo = new ProcessStartInfo(filename, args)
                {
                    WorkingDirectory = Path.GetDirectoryName(path),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };

                var process = Process.Start(processInfo);
                var output = process.StandardOutput.ReadToEnd();
                return process != null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                Log.Error(ex, $"error starting process {path}, args: {args}");
                return false;
            }
        }
    }

}
