/*
 * Brings an artifact manifest to version 4 by setting UseSessionConfig to false and stamping
 * ManifestVersion with 4, returning the same instance it was given.
 */
using System;
using System.Collections.Generic;
using Talmetia.API.Internal.Builds;
using ControlService.Models.Builds;
using Serilog;

namespace ControlService.Modules.Builds.Migrations
{
    public class MigrationV4 : IMigration
    {
        /// <summary>
        /// Recorded as the manifest's ManifestVersion after UseSessionConfig is cleared.
        /// </summary>
        public int Version => 4;
        private List<Talmetia.Model.Build> _builds = new List<Talmetia.Model.Build>();

        public MigrationV4()
        {
        }
        /// <summary>
        /// Change  UseSessionConfig to false by default
        /// </summary>
        /// <param name="manifest">Manifest to migrate</param>
        /// <returns></returns>
        public ArtifactManifest MigrateManifest(ArtifactManifest manifest)
        {
            try
            {
                manifest.Description.UseSessionConfig = false;
                manifest.Description.ManifestVersion = Version;
            }
            catch (Exception ex)
            {
                // Failures while assigning are rethrown as ManifestMigrationException, which
                // carries the build version and the original exception message.
                throw new ManifestMigrationException($"Cannot migrate manifest {manifest.Description.BuildVersion} due to {ex.Message}");
            }
            return manifest;
        }
    }
}
