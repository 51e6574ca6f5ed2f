/*
 * Describes one file of a manifest by name, path, arguments and delay. Entity Framework stores it
 * as an owned type, and Newtonsoft.Json leaves out its Id. Value equality lets a HashSet of these
 * drop duplicate entries.
 */
using ControlService.Models.Apps.Builds;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace ControlService.Models.Builds
{
    [Owned]
    public class ArtifactDescription
    {
        /// <summary>
        ///     Uniq id
        /// </summary>
        [Key]
        [JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        ///     Visual name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Path in manifest folder
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        ///     Executable arguments
        /// </summary>
        public string Args { get; set; }

        /// <summary>
        ///     Executable delay
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// Requirements is not mapped, so Entity Framework does not persist it with the other
        /// fields.
        /// </summary>
        [NotMapped]
        public ArtifactRequirement[] Requirements { get; set; }

        /// <summary>
        /// Compares Name, Path, Args, Delay and Requirements but ignores Id. Requirement arrays
        /// match when they are the same reference, both null, or hold equal elements in the same
        /// order. Objects of different runtime types never match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ArtifactDescription other = (ArtifactDescription)obj;
            return Name == other.Name &&
                   Path == other.Path &&
                   Args == other.Args &&
                   Delay == other.Delay &&
                   (Requirements == other.Requirements || (Requirements != null && other.Requirements != null && Requirements.SequenceEqual(other.Requirements)));
        }

        /// <summary>
        /// Hashes every field that Equals compares except Requirements, so equal objects hash
        /// alike, while objects that differ only in requirements share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Name, Args, Path, Delay);
        }
    }
}
