/*
 * Holds an application path together with its artifact manifest, both plain settable strings.
 */
namespace HTTPProtocol.Models.Settings
{
    public class ManifestInfo
    {
        public string AppPath { get; set; }
        public string ArtifactManifest { get; set; }

        public ManifestInfo() { }
    }
}
