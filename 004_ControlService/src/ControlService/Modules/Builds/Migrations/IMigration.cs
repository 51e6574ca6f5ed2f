using ControlService.Models.Builds;

namespace ControlService.Modules.Builds.Migrations
{
    /// <summary>
    /// One step of a build manifest's format: a manifest older than <see cref="Version"/> is brought to it.
    /// </summary>
    public interface IMigration
    {
        int Version { get; }

        ArtifactManifest MigrateManifest(ArtifactManifest manifest);
    }
}
