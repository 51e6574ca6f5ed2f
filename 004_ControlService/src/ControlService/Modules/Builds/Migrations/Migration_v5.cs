/*
 * Brings an artifact manifest to version 5 by setting UseSpatialAnchors to false and stamping
 * ManifestVersion with 5.
 */
using System;
using System.Collections.Generic;
using Talmetia.API.Internal.Builds;
using ControlService.Models.Builds;
using Serilog;

namespace ControlService.Modules.Builds.Migrations
{
    public class MigrationV5 : IMigration
    {
        public int Version => 5;
        private List<Talmetia.Model.Build> _builds = new List<Talmetia.Model.Build>();

        public MigrationV5()
        {
        }
        /// <summary>
        /// Changes and returns the given instance. Any failure is rethrown as
        /// ManifestMigrationException with the build version and the original message.
        /// </summary>
        public ArtifactManifest MigrateManifest(ArtifactManifest manifest)
        {
            try
            {
                manifest.Description.UseSpatialAnchors = false;
                manifest.Description.ManifestVersion = Version;
            }
            catch (Exception ex)
            {
                throw new ManifestMigrationException($"Cannot migrate manifest {manifest.Description.BuildVersion} due to {ex.Message}");
            }
            return manifest;
        }
    }
}
