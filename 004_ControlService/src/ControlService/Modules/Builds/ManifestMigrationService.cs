/*
 * Brings an artifact manifest up to the newest version the migration list knows, then writes it
 * back through an agent. IsMigrationRequired compares the manifest version with the highest
 * migration version. UpdateOldManifestModel can fill a missing build version from the raw JSON.
 * MigrateManifest resolves the installed build path from the database and applies each newer
 * migration in list order. It then asks the agent to back up the existing manifest and uploads the
 * serialized result. It returns null when no application matches or the upload reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControlService.Models;
using ControlService.Models.Builds;
using Newtonsoft.Json;
using System.IO;
using ControlService;
using ControlService.Modules.Builds.Migrations;
using Serilog;
using HTTPProtocol.Controllers;
using ControlService.Modules.Location;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;
using ControlService.DataBaseContext;
using System.Security.Cryptography;
using HTTPProtocol.Models.Connector;
using HTTPProtocol.Models.Settings;

namespace ControlService.Modules.Builds
{
    public class ManifestMigrationService
    {

        private readonly ILogger log = Log.ForContext(typeof(ManifestMigrationService)).ForContext("Location", Startup.CurrentLocationGid, false);

        /// <summary>
        /// MigrateManifest applies these in list order, and the highest Version here counts as the
        /// current manifest version.
        /// </summary>
        private List<IMigration> _migrations = new List<IMigration>()
        {
            new MigrationV1(),
            new MigrationV2(),
            new MigrationV3(),
            new MigrationV4(),
            new MigrationV5(),
        };


        public bool IsMigrationRequired(ArtifactManifest artifactManifest)
        {
            return artifactManifest.Description.ManifestVersion <
                   _migrations.Max(m => m.Version);
        }

        public ArtifactManifest UpdateOldManifestModel(ArtifactManifest artifactManifest,string manifest)
        {
            // Only outdated manifests without a build version are patched. The value comes from
            // Description.Version in the raw JSON, so {"Description":{"Version":"1.2"}} yields
            // BuildVersion "1.2".
            if (artifactManifest.Description.BuildVersion == null &&
                artifactManifest.Description.ManifestVersion <
                   _migrations.Max(m => m.Version))
            {
                var json = JObject.Parse(manifest);

                artifactManifest.Description.BuildVersion = (string)json["Description"]["Version"]; 
            }

            return artifactManifest;
        }

        public ArtifactManifest MigrateManifest(ArtifactManifest artifactManifest, AgentWrapper agentWrapper)
        {
            //получаем путь к установленному билду
            var path = GetManifestPath(artifactManifest);
            // Without a matching application there is nowhere to back up or upload, so nothing is
            // migrated.
            if (path == null) return null;

            //мигрируем
            foreach (var migration in _migrations)
            {
                // The check reads the manifest as left by the previous step. A manifest at version
                // 3 runs only the migrations whose Version exceeds 3.
                if (artifactManifest.Description.ManifestVersion < migration.Version)
                {
                    try
                    {
                        artifactManifest = migration.MigrateManifest(artifactManifest);

                    }
                    catch (Exception e)
                    {
                        // Only the message of the caught exception reaches the caller; its type
                        // and stack trace are not carried over.
                        throw new ManifestMigrationException(e.Message);
                    }
                }
            }

            // The backup is requested after the in-memory migration but before the new manifest is
            // sent to the agent.
            log.Information(agentWrapper.Model.Name + " to backup manifest " + path);

            //делаем бекап
            BackupManifest(path, agentWrapper);

            log.Information(agentWrapper.Model.Name + " to Upload manifest " + path);

            //загружаем в SP
            var success = UploadManifest(artifactManifest, agentWrapper,path);

            if (!success)
            {
                log.Error(agentWrapper.Model.Name+" error uploading " + artifactManifest.Description.BuildVersion);
                return null;
            }

            return artifactManifest;
        }

        private void BackupManifest(string path, AgentWrapper agentWrapper)
        {
            agentWrapper.Client.BackupManifest(path);
            
        }

        private bool UploadManifest(ArtifactManifest artifactManifest, AgentWrapper agentWrapper,string path)
        {
            var manifestInfo = new ManifestInfo
            {
                AppPath = path,
                ArtifactManifest = JsonConvert.SerializeObject(artifactManifest, Formatting.Indented)
            };
            // Blocks on the agent's asynchronous upload and returns its boolean outcome.
            return agentWrapper.Client.UploadManifest(manifestInfo).Result;
        }

        private string GetManifestPath(ArtifactManifest artifactManifest)
        {
            var buildVersion = artifactManifest.Description.BuildVersion;
            var appPath = "";
            using DataContext dataContext = Startup.dataContext;
            // Version 0 manifests identify the application by Gid, while newer ones use Aid. Both
            // are matched against Applications.Gid.
            if (artifactManifest.Description.ManifestVersion == 0) //старая версия, ищем по глобальному ид
            {
                var application =
                    dataContext.Applications.FirstOrDefault(a => a.Gid == artifactManifest.Description.Gid);
                if (application == null) return null;
                appPath = application.Path;
            }
            else
            {
                var application =
                    dataContext.Applications.FirstOrDefault(a => a.Gid == artifactManifest.Description.Aid);
                if (application == null) return null;
                appPath = application.Path;

            }

            // The build folder sits under the application path, so app path /apps/game and build
            // 1.4 give /apps/game/1.4. A null BuildVersion makes Path.Combine throw.
            var path = Path.Combine(appPath, artifactManifest.Description.BuildVersion);
            return path;
        }
    }
}
