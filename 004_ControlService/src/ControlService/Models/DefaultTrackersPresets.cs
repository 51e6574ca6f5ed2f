/*
 * Named, persisted preset of the same eight tracker string slots that Trackers has, plus an
 * IsActive flag.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace ControlService.Models
{
    public class DefaultTrackersPresets
    {
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public string PresetName { get; set; }
        public string HD { get; set; }
        public string RT { get; set; }
        public string RF { get; set; }
        public string LF { get; set; }
        public string RL { get; set; }
        public string LL { get; set; }
        public string RH { get; set; }
        public string LH { get; set; }
        /// <summary>
        /// True only when all eight slots are null or empty. Any one non-empty slot makes it false.
        /// </summary>
        [JsonIgnore, NotMapped]
        public bool IsEmpty => string.IsNullOrEmpty(HD) && string.IsNullOrEmpty(RT) && string.IsNullOrEmpty(RF) && string.IsNullOrEmpty(LF) && string.IsNullOrEmpty(RL) && string.IsNullOrEmpty(LL) && string.IsNullOrEmpty(RH) && string.IsNullOrEmpty(LH);
    }
}
