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
        public DataContext() : base()
        {
        }

        public DataContext(DbContextOptions<DataContext> options) : base(options)
        {
        }

        #region Sets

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
        public DbSet<Agent> Agents => Set<Agent>();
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

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder
                .UseSqlite(Startup.ConnectionString)
                .EnableSensitiveDataLogging(enabled: true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            builder.Ignore<Models.TrackingVolumeInfo>();

            #region Settings

            builder.Entity<Models.Settings.Settings>()
                .OwnsOne(s => s.GameStatisticsSettings, navB =>
                {
                    navB.OwnsMany(stat => stat.Callbacks);
                });

            builder.Entity<VideoSurfaceSettings>()
                .OwnsOne(s => s.MplayerSettings, navB =>
                {
                });

            #endregion

            #region Agent
            builder.Entity<Agent>(Ag =>
            {
                Ag.Ignore(e => e.Games);
            });


            builder.Entity<Agent>(Ag =>
            {
                Ag.Ignore(e => e.Trackers);
            });
            builder.Entity<Agent>(ag =>
            {
                ag.Property(a => a.BuildsPaths)
                  .HasConversion(
                      v => SerializeBuildsPaths(v),
                      v => DeserializeBuildsPaths(v)
                  );
            });

            #endregion

            #region LocalSettings

            builder.Entity<LocalPlaygroundSettings>()
                .OwnsMany(s => s.ChildObjects, navB =>
                {
                });

            builder.Entity<LocalPlaygroundSettings>().HasData(Models.LocalPlaygroundSettings.Value);

            #endregion
        }

        #region JSON field logic

        private static string SerializeBuildsPaths(List<string> paths)
        {
            return JsonConvert.SerializeObject(paths);
        }

        private static List<string> DeserializeBuildsPaths(string json)
        {
            if (string.IsNullOrWhiteSpace(json) || json.Trim() == "BuildsPaths")
            {
                return new List<string>();
            }

            json = json.Trim();

            // Ensure it's actually a JSON array
            if (!json.StartsWith("[") || !json.EndsWith("]"))
            {
                Console.WriteLine($"Invalid JSON format in BuildsPaths: {json}. Using empty list.");
                return new List<string>();
            }

            try
            {
                return JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
            }
            catch (JsonReaderException ex)
            {
                Console.WriteLine($"JsonReaderException in BuildsPaths: {json}. Error: {ex.Message}. Using empty list.");
                return new List<string>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unexpected error deserializing BuildsPaths: {json}. Error: {ex.Message}. Using empty list.");
                return new List<string>();
            }
        }
        #endregion
    }
}
