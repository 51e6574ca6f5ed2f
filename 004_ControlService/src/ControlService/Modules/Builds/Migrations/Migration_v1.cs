using System;
using System.Collections.Generic;
using System.Linq;
using Talmetia.API.Internal.Builds;
using ControlService.Models.Builds;
using Serilog;

namespace ControlService.Modules.Builds.Migrations
{
    public class MigrationV1 : IMigration
    {
        public int Version => 1;
        private List<Talmetia.Model.Build> _builds = new List<Talmetia.Model.Build>();

        public MigrationV1()
        {
        }

        /// <summary>
        /// Gets builds from the Talmetia site
        /// </summary>
        private void InitBuilds()
        {
            _builds = new AllBuildsRequest().GetAsync(true).Result;
        }

        /// <summary>
        /// Finds a build with exactly the same version as the manifest's and return its guid
        /// </summary>
        /// <param name="manifest">Manifest to migrate</param>
        /// <returns></returns>
        public ArtifactManifest MigrateManifest(ArtifactManifest manifest)
        {
            manifest.Description.Aid = manifest.Description.Gid;
            manifest.Description.ManifestVersion = Version;

            //for some reason on server migration _builds had null value and this part of code threw an exception
            if (_builds == null || _builds.Count() == 0)
            {
                InitBuilds();
            }
            Log.Warning($"manifest.Description.Gid {manifest.Description.Gid}");
            Log.Warning("manifest.Description.Gid "+manifest.Description.BuildVersion);
            var result = _builds.FirstOrDefault(b => b.Game == manifest.Description.Gid &&
                                                     b.Version == manifest.Description.BuildVersion);
            if (result != null)
            {
                manifest.Description.Gid = result.Id;
            }
            else
            {
                throw new ManifestMigrationException($"Cannot migrate manifest {manifest.Description.BuildVersion} due to the lack of its build on the site");
            }
            return manifest;
        }
    }
}
