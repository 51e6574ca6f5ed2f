using System.Collections.Generic;

namespace ControlService.Models.Builds
{
    /// <summary>
    /// Artifacts and Rules are sets, so duplicates are dropped by their element types' equality.
    /// Both stay null until assigned.
    /// </summary>
    public class ArtifactManifest
    {
        /// <summary>
        ///     Uniq
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///     Description
        /// </summary>
        public ManifestDescription Description { get; set; }

        /// <summary>
        ///     Files to be downloaded
        /// </summary>
        public HashSet<ArtifactDescription> Artifacts { get; set; }

        /// <summary>
        ///     Rules for downloading files
        /// </summary>
        public HashSet<ManifestRule> Rules { get; set; }

        public override string ToString()
        {
            return $@"Hello, world";
        }
    }
}
