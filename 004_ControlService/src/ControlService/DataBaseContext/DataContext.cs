/*
 * Maps the control service's entities onto a SQLite database through Entity Framework Core. The
 * context exposes one set per stored entity type, and OnModelCreating shapes how each is laid out:
 * nested settings objects become owned types kept with their owner, lists become owned collections
 * or JSON text columns, and four tracker presets are seeded. OnConfiguring supplies the provider
 * and connection string on every construction, so the parameterless constructor works without
 * outside options. The build-path converter reads stored text leniently, falling back to an empty
 * list instead of throwing.
 */
using ControlService.Models.Anchor;
using ControlService.Models;
using ControlService.Models.Settings;
using MaMa.Model;
using VideoSurface.API;
using Microsoft.EntityFrameworkCore;
using MMSessionService.Interfaces;
using MMSessionService.Models;
using QRSS.API;
using Valve.VR.Model;
using ControlService.Models.Downloads;
using ControlService.Models.ADB;
using ControlService.Modules;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ControlService.Modules.Builds;
using Newtonsoft.Json;
using ControlService.Models.Applications;

namespace ControlService.DataBaseContext
{
    public class DataContext : DbContext, IDataContext
    {
        /// <summary>
        /// Used when no options are passed in; the database connection then comes entirely from
        /// OnConfiguring.
        /// </summary>
        public DataContext() : base()
        {
        }

        /// <summary>
        /// Options passed here are still combined with OnConfiguring, which runs for both
        /// constructors and sets the SQLite provider.
        /// </summary>
        public DataContext(DbContextOptions<DataContext> options) : base(options)
        {
        }

        #region Sets

        /// <summary>
        /// Sessions and HMDArgsBinds are auto-properties that the context fills in when it is
        /// created; the other sets are expression-bodied and call Set&lt;T&gt;() each time they are
        /// read.
        /// </summary>
        public DbSet<MaMaSessionDescription> Sessions { get; set; }
        public DbSet<SessionSaveModel> SavedSessions => Set<SessionSaveModel>();
        public DbSet<SessionSaveAgentsModel> SessionAgentsDescriptors => Set<SessionSaveAgentsModel>();
        public DbSet<Models.Settings.Settings> SettingsItems => Set<Models.Settings.Settings>();
        public DbSet<QRSSSettings> QRSSList => Set<QRSSSettings>();
        public DbSet<HMDtoAgentBind> HMDBindList => Set<HMDtoAgentBind>();
        public DbSet<HMDArgsBind> HMDArgsBinds { get; set; }
        public DbSet<Models.QRSS.QRSStoPlaygroundBind> QRSStoPlaygroundBindList => Set<Models.QRSS.QRSStoPlaygroundBind>();

        public DbSet<VideoSurfaceSettings> VideoSurfaceSettingsList => Set<VideoSurfaceSettings>();
        public DbSet<BuildServerInfo> BuildServerInfos => Set<BuildServerInfo>();
        public DbSet<Models.Agent> Agents => Set<Models.Agent>();
        public DbSet<ADBHMDInfo> ADBHMDsInfo => Set<Models.ADB.ADBHMDInfo>();

        public DbSet<Application> Applications => Set<Models.Application>();
        public DbSet<Location> Locations => Set<Models.Location>();
        public DbSet<Playground> Playgrounds => Set<Playground>();
        public DbSet<LocalPlaygroundSettings> LocalPlaygroundSettings => Set<LocalPlaygroundSettings>();
        public DbSet<MultiverseData> Multiverses => Set<MultiverseData>();
        public DbSet<SessionLog> SessionHistory => Set<SessionLog>();

        public DbSet<AppBuildBinding> AppBuildBindings => Set<AppBuildBinding>();

        public DbSet<AppDefaultConfigPathBinding> AppDefaultConfigPathBindings
            => Set<AppDefaultConfigPathBinding>();
        public DbSet<AnchorPresetBinding> AnchorPresetBindings => Set<AnchorPresetBinding>();
        public DbSet<DefaultTrackersPresets> DefaultTrackersPresets => Set<DefaultTrackersPresets>();

        #endregion

        /// <summary>
        /// The connection string is read from Startup.ConnectionString when the context is
        /// configured, so it must be set before the first context is used.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder
                .UseSqlite(Startup.ConnectionString)
                .EnableSensitiveDataLogging(true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Removing TrackingVolumeInfo from the model keeps EF Core from mapping it as an
            // entity, including through any navigation that refers to it.
            builder.Ignore<Models.TrackingVolumeInfo>();

            #region Settings

            // Owned single objects are stored as extra columns in the owner's table, while
            // OwnsMany collections such as Callbacks get their own table keyed back to the owner.
            builder.Entity<Models.Settings.Settings>()
                .OwnsOne(s => s.GameStatisticsSettings, navB =>
                {
                    navB.OwnsMany(stat => stat.Callbacks);
                });

            builder.Entity<Models.Settings.Settings>().OwnsOne(s => s.ZeroPose);
            builder.Entity<Models.Settings.Settings>().OwnsOne(s => s.DownloadsSettings);

            // Surface entries live in their own table; Id is their key, and the nullable shadow
            // column VideoSurfaceSettingsId links each row to its parent settings row without a
            // matching property on the class.
            builder.Entity<VideoSurfaceSettings>()
                .OwnsMany(s => s.Surfaces, navB =>
                {
                    navB.HasKey(m => m.Id);
                    navB.Property<int?>("VideoSurfaceSettingsId");
                });

            #endregion

            #region Agent
            builder.Entity<Models.Agent>(ag =>
            {
                // RemoteMachine nests three levels of owned types, so the credentials end up as
                // columns in the Agent table alongside the other owned settings.
                ag.OwnsOne(a => a.RemoteMachine, rm =>
                    rm.OwnsOne(r => r.RemoteMachineCredentials, c => c.OwnsOne(r => r.Credentials)));
                ag.OwnsOne(a => a.Bhaptics);
                ag.OwnsOne(a => a.Oculus, o =>
                {
                    o.OwnsOne(h => h.Helmet1);
                    o.OwnsOne(h => h.Helmet2);
                });
                ag.OwnsOne(a => a.BuildSyncSettings);
                ag.OwnsOne(a => a.LocalSurfaceSettings);
                ag.OwnsOne(a => a.VNCSettings);
            });

            // Repeated Entity<Agent> calls add to the same entity configuration, so these ignores
            // behave as if written in the first block; Games and Trackers get no columns or
            // tables.
            builder.Entity<Models.Agent>(Ag =>
            {
                Ag.Ignore(e => e.Games);
            });


            builder.Entity<Models.Agent>(Ag =>
            {
                Ag.Ignore(e => e.Trackers);
            });
            builder.Entity<Models.Agent>(ag =>
            {
                // BuildsPaths is stored as a JSON array in one text column and read back through
                // DeserializeBuildsPaths, which tolerates bad stored text.
                ag.Property(a => a.BuildsPaths)
                  .HasConversion(
                      v => SerializeBuildsPaths(v),
                      v => DeserializeBuildsPaths(v)
                  );
                // The tracker map is saved as one JSON object keyed by tracking type and rebuilt
                // as a new dictionary when the agent is loaded.
                ag.Property(a => a.TrackersByTrackingType)
                  .HasConversion(
                      v => JsonConvert.SerializeObject(v),
                      v => JsonConvert.DeserializeObject<Dictionary<TrackingType, Trackers>>(v)
                  );
            });

            #endregion

            #region LocalSettings

            builder.Entity<LocalPlaygroundSettings>()
                .OwnsMany(s => s.Childs, navB =>
                {
                });

            // IsNative is not stored; it only exists on the loaded object.
            builder.Entity<LocalPlaygroundSettings>().Ignore(s => s.IsNative);

            #endregion

            #region Playground

            // Playground agents and children are owned collections, so they are loaded and saved
            // together with their playground and have no set of their own here.
            builder.Entity<Playground>(p =>
            {
                p.OwnsMany(e => e.Agents);
                p.OwnsMany(e => e.Childs);
            });

            #endregion

            #region Sessions

            builder.Entity<SessionLog>().OwnsOne(l => l.BookingSession);
            builder.Entity<SessionSaveAgentsModel>().OwnsOne(d => d.ProcessDescriptor);

            #endregion

            #region JSON fields

            // Example: a set {3, 5} is stored as the text [3,5] and read back into a HashSet<int>.
            builder.Entity<HMDtoAgentBind>()
                .Property(h => h.PlaygroundsGids)
                .HasConversion(
                    v => JsonConvert.SerializeObject(v),
                    v => JsonConvert.DeserializeObject<HashSet<int>>(v));

            // The whole Session object is stored as JSON text, so its inner fields cannot be
            // queried as columns.
            builder.Entity<SessionSaveModel>()
                .Property(s => s.Session)
                .HasConversion(
                    v => JsonConvert.SerializeObject(v),
                    v => JsonConvert.DeserializeObject<Session>(v));

            builder.Entity<MultiverseData>(m =>
            {
                m.Property(d => d.BaseStationCollection)
                    .HasConversion(
                        v => JsonConvert.SerializeObject(v),
                        v => JsonConvert.DeserializeObject<List<LighthouseDbBaseStation>>(v));
                m.Property(d => d.UniverseCollection)
                    .HasConversion(
                        v => JsonConvert.SerializeObject(v),
                        v => JsonConvert.DeserializeObject<List<UniverseData>>(v));
            });

            #endregion

            #region DefaultTrackersPresets

            // Seed rows are part of the migrations model; their Id values must stay fixed, since
            // changing or removing one makes the next migration update or delete that row. The
            // five remaining tracker roles are set to empty strings rather than left null.
            builder.Entity<DefaultTrackersPresets>().HasData(
                new DefaultTrackersPresets { Id = 1, IsActive = true, PresetName = "Steam Link Quest 2", HD = "VRLINKHMDQUEST2", LH = "VRLINKQ2_Controller_Left", RH = "VRLINKQ2_Controller_Right", RT = "", RF = "", LF = "", RL = "", LL = "" },
                new DefaultTrackersPresets { Id = 2, IsActive = true, PresetName = "Steam Link Quest 3", HD = "VRLINKHMDQUEST3", LH = "VRLINKQ3_Controller_Left", RH = "VRLINKQ3_Controller_Right", RT = "", RF = "", LF = "", RL = "", LL = "" },
                new DefaultTrackersPresets { Id = 3, IsActive = true, PresetName = "Pico", HD = "PICO_HMD", LH = "PICO_CONTROLLER_LEFT", RH = "PICO_CONTROLLER_RIGHT", RT = "", RF = "", LF = "", RL = "", LL = "" },
                new DefaultTrackersPresets { Id = 4, IsActive = true, PresetName = "Virtual Desktop Quest 2 / Quest 3", HD = "1PASH5D1P17365", LH = "1PASH5D1P17365_Controller_Left", RH = "1PASH5D1P17365_Controller_Right", RT = "", RF = "", LF = "", RL = "", LL = "" });

            #endregion
        }

        #region JSON field logic

        /// <summary>
        /// A null list serializes to the text null, which DeserializeBuildsPaths maps back to an
        /// empty list because it does not start with a bracket.
        /// </summary>
        private static string SerializeBuildsPaths(List<string> paths)
        {
            return JsonConvert.SerializeObject(paths);
        }

        private static List<string> DeserializeBuildsPaths(string json)
        {
            // Blank text or the literal text BuildsPaths both read as an empty list.
            if (string.IsNullOrWhiteSpace(json) || json.Trim() == "BuildsPaths")
            {
                return new List<string>();
            }

            // Example: text with spaces around ["a"] trims to ["a"] and passes the bracket check,
            // while {"a":1} fails it and yields an empty list.
            json = json.Trim();

            // Ensure it's actually a JSON array
            if (!json.StartsWith("[") || !json.EndsWith("]"))
            {
                Console.WriteLine($"Invalid JSON format in BuildsPaths: {json}. Using empty list.");
                return new List<string>();
            }

            try
            {
                // A body that parses to null still gives an empty list, so every path out of this
                // method returns a non-null list.
                return JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
            }
            catch (JsonReaderException ex)
            {
                // Text that looks like an array but is malformed inside the brackets is logged and
                // replaced by an empty list.
                Console.WriteLine($"JsonReaderException in BuildsPaths: {json}. Error: {ex.Message}. Using empty list.");
                return new List<string>();
            }
            catch (Exception ex)
            {
                // Any other failure is also logged and replaced by an empty list, so this
                // converter does not throw while a row is read.
                Console.WriteLine($"Unexpected error deserializing BuildsPaths: {json}. Error: {ex.Message}. Using empty list.");
                return new List<string>();
            }
        }
        #endregion
    }
}
