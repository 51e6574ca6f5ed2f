/*
 * Defines one download rule in a manifest: a rule type, the name of the artifact it targets and an
 * integer value. Entity Framework stores it as an owned type. Value equality lets a HashSet of
 * rules drop duplicates.
 */
using ControlService.Models.Apps.Builds;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ControlService.Models.Builds
{
    [Owned]
    public class ManifestRule
    {
        /// <summary>
        ///     Uniq id
        /// </summary>
        [Key]
        [JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        ///     Rule type
        /// </summary>
        public ManifestRuleType Type { get; set; }

        /// <summary>
        ///     Name of target artifact 
        /// </summary>
        public string Artifact { get; set; }

        /// <summary>
        ///     Value for rule
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Id is excluded, so two stored rows with the same type, artifact and value count as
        /// equal; objects of different runtime types never match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ManifestRule other = (ManifestRule)obj;
            return Type == other.Type &&
                   Artifact == other.Artifact &&
                   Value == other.Value;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, Artifact, Value);
        }
    }
}
