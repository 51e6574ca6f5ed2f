/*
 * Brings an artifact manifest to version 2 by setting UseShellExecute to false and stamping
 * ManifestVersion with 2, changing the given instance in place.
 */
using System;
using System.Collections.Generic;
using Talmetia.API.Internal.Builds;
using ControlService.Models.Builds;
using Serilog;

namespace ControlService.Modules.Builds.Migrations
{
    public class MigrationV2 : IMigration
    {
        /// <summary>
        /// Written into the manifest as ManifestVersion after the flag is changed.
        /// </summary>
        public int Version => 2;
        private List<Talmetia.Model.Build> _builds = new List<Talmetia.Model.Build>();

        public MigrationV2()
        {
        }
        /// <summary>
        /// Change  UseShellExecute to false by default
        /// </summary>
        /// <param name="manifest">Manifest to migrate</param>
        /// <returns></returns>
        public ArtifactManifest MigrateManifest(ArtifactManifest manifest)
        {
            try
            {
                manifest.Description.UseShellExecute = false;
                manifest.Description.ManifestVersion = Version;            
            }
            catch(Exception ex)
            {
                // Any failure while setting the fields is rethrown as ManifestMigrationException,
                // naming the build version and the original message.
                throw new ManifestMigrationException($"Cannot migrate manifest {manifest.Description.BuildVersion} due to {ex.Message}");
            }
            return manifest;
        }
    }
}
