using ControlService.Models.Apps.Builds;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace ControlService.Models.Builds
{
    /// <summary>
    /// Owned type, stored within its owning entity. LaunchType is "TalmetiaGame" unless it is set.
    /// ConfigPath, InstalledPackageName and ObbFilePath are declared nullable and may be null. Ids
    /// such as Aid, Gid and Mid are plain integers with no foreign-key mapping here. Equality is by
    /// reference, unlike ArtifactDescription and ManifestRule, so two manifests with the same
    /// content compare unequal.
    /// </summary>
    [Owned]
    public class ManifestDescription
    {
        /// <summary>
        ///     Uniq
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        ///     Application ID
        /// </summary>
        public int Aid { get; set; }

        /// <summary>
        ///     Group ID
        /// </summary>
        public int Gid { get; set; }

        /// <summary>
        ///     Name
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     MID
        /// </summary>
        public int Mid { get; set; }

        /// <summary>
        ///     Firm
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        ///     Build version
        /// </summary>
        public string BuildVersion { get; set; }

        /// <summary>
        ///     Manifest version
        /// </summary>
        public int ManifestVersion { get; set; }

        /// <summary>
        ///     Is default
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        ///     Is available for all agents
        /// </summary>
        public bool InstalledOnAllAgents { get; set; }

        /// <summary>
        ///     Is platform global
        /// </summary>
        public bool IsGlobal { get; set; }

        /// <summary>
        ///     Allow parallel starting multiple clients
        /// </summary>
        public bool ParralelClientsLaunching { get; set; }

        /// <summary>
        ///     Is downloaded
        /// </summary>
        public bool IsDownloaded { get; set; }

        /// <summary>
        ///     Can stream
        /// </summary>
        public bool CanStream { get; set; }

        /// <summary>
        /// Is native application
        /// </summary>
        public bool IsNative { get; set; }

        /// <summary>
        ///     Launch type
        /// </summary>
        public string LaunchType { get; set; } = "TalmetiaGame";

        /// <summary>
        /// Use session config
        /// </summary>
        public bool UseSessionConfig { get; set; }

        /// <summary>
        /// Use Spatial Anchor
        /// </summary>
        public bool UseSpatialAnchors { get; set; }

        /// <summary>
        /// Config path
        /// </summary>
        public string? ConfigPath { get; set; }

        /// <summary>
        /// If app exist on HMD
        /// </summary>
        public string? InstalledPackageName { get; set; }

        /// <summary>
        /// Downloads to Service
        /// </summary>
        public string? ObbFilePath { get; set; }

        /// <summary>
        ///     Flag to use shell execute during app lunch on MainServer
        /// </summary>
        public bool UseShellExecute { get; set; }

        public bool CreateSession { get; set; }
    }
}
