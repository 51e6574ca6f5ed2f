using System;
using System.IO;
using ControlService.DataBaseContext;
using ControlService.Modules;
using ControlService.Modules.State;
using ControlService.Modules.WebSocket;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json.Serialization;
using Serilog;

namespace ControlService
{
    public class Startup
    {
        private static readonly string RootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        private const string Trademark = "Talmetia";
        private const string ProductName = "Location Control System";
        private const string ComponentName = "ControlService";

        /// <summary>
        /// The service's SQLite database, in its config folder.
        /// </summary>
        public static string ConnectionString { get; } = "Data Source=" + Path.Combine(BuildConfigRoot(), "ControlService.db");

        /// <summary>
        /// A new context on every access: the callers dispose it.
        /// </summary>
        public static DataContext dataContext => new DataContext();

        /// <summary>
        /// The Gid of the current location; -1 while there is none.
        /// </summary>
        public static int CurrentLocationGid { get; set; } = -1;

        public IConfiguration Configuration { get; }

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        #region Path

        private static string BuildConfigRoot()
        {
            var dir = Path.Combine(RootFolder, Trademark, ProductName, ComponentName, "Config");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string BuildLogRoot()
        {
            var dir = Path.Combine(RootFolder, Trademark, ProductName, ComponentName, "Logs");
            Directory.CreateDirectory(dir);
            return dir;
        }

        #endregion

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCors();
            services.AddControllers().AddNewtonsoftJson(options =>
            {
                options.SerializerSettings.PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.None;
                options.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            });

            services.AddSingleton(Configuration);
            services.AddSingleton<ConfigService>();
            services.AddSingleton<StateService>();
            services.AddSingleton<WebSocketService>();
        }

        public void Configure(WebApplication app, IWebHostEnvironment env)
        {
            PrepareDatabase();

            app.UseSerilogRequestLogging();
            app.UseCors(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod());
            using (var db = dataContext)
            {
                var settings = db.SettingsItems.First();
                ServeFolder(app, Path.Combine(AppContext.BaseDirectory, "newui"), "");
                ServeFolder(app, settings.BuildsToDownloadPath, "/builds");
                ServeFolder(app, settings.TrackingIniDirectory, "/downloadtrackingini");
            }
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());

            app.Services.GetRequiredService<WebSocketService>();
        }

        /// <summary>
        /// Brings the database to the last migration, makes sure it has its settings row and takes the current location from it.
        /// </summary>
        private static void PrepareDatabase()
        {
            using var db = dataContext;
            db.Database.Migrate();
            if (!db.SettingsItems.Any())
            {
                db.SettingsItems.Add(Models.Settings.Settings.Default);
                db.SaveChanges();
            }
            CurrentLocationGid = db.SettingsItems.First().CurrentlocationGid;
        }

        private static void ServeFolder(IApplicationBuilder app, string folder, string requestPath)
        {
            Directory.CreateDirectory(folder);
            app.UseFileServer(new FileServerOptions
            {
                FileProvider = new PhysicalFileProvider(folder),
                RequestPath = requestPath,
                EnableDirectoryBrowsing = true,
                EnableDefaultFiles = true,
                StaticFileOptions = { ServeUnknownFileTypes = true }
            });
        }
    }
}
