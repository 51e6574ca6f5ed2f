/*
 * Brings an artifact manifest to version 3 by setting CreateSession to true and stamping
 * ManifestVersion with 3 on the same instance it returns.
 */
using System;
using System.Collections.Generic;
using Talmetia.API.Internal.Builds;
using ControlService.Models.Builds;
using Serilog;

namespace ControlService.Modules.Builds.Migrations
{
    public class MigrationV3 : IMigration
    {
        /// <summary>
        /// Copied into ManifestVersion once CreateSession has been set.
        /// </summary>
        public int Version => 3;
        private List<Talmetia.Model.Build> _builds = new List<Talmetia.Model.Build>();

        public MigrationV3()
        {
        }
        /// <summary>
        /// Change  CreateSession to true by default
        /// </summary>
        /// <param name="manifest">Manifest to migrate</param>
        /// <returns></returns>
        public ArtifactManifest MigrateManifest(ArtifactManifest manifest)
        {
            try
            {
                manifest.Description.CreateSession = true;
                manifest.Description.ManifestVersion = Version;
            }
            catch (Exception ex)
            {
                // A failure in either assignment becomes a ManifestMigrationException carrying the
                // build version and the original message.
                throw new ManifestMigrationException($"Cannot migrate manifest {manifest.Description.BuildVersion} due to {ex.Message}");
            }
            return manifest;
        }
    }
}
