/*
 * Persisted local copy of per-playground settings keyed by Gid, filled from a Playground. The
 * constructor copies Gid and eight other values. UpdateLocal later refreshes those same eight
 * values on an existing record and leaves its Gid as it is.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ControlService.Models
{
    public class LocalPlaygroundSettings: IPlayground
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Gid { get; set; }
        public List<Child> Childs { get; set; } = new List<Child>();
        public string CustomName { get; set; } = "";
        public bool IsChild { get; set; } = false;
        public bool UseCustomIcon { get; set; } = false;
        public bool UseCustomName { get; set; } = false;
        public bool IsPromoAvaliable { get; set; } = false;
        /// <summary>
        /// Stored as the enum name string, here "Hmd_2Controller_1Tracker".
        /// </summary>
        public string DefaultTrackingType { get; set; } = TrackingType.Hmd_2Controller_1Tracker.ToString();
        /// <summary>
        /// Neither the constructor nor UpdateLocal copies this value, so it keeps its own value.
        /// </summary>
        public bool IsNative { get; set; } = false;
        public int AnchorPresetID { get; set; } = 0;

        public LocalPlaygroundSettings() { }
        public LocalPlaygroundSettings(Playground playground) 
        {
            Gid = playground.Gid;
            Childs = playground.Childs;
            CustomName = playground.CustomName;
            IsChild = playground.IsChild;
            UseCustomIcon = playground.UseCustomIcon;
            UseCustomName = playground.UseCustomName;
            IsPromoAvaliable = playground.IsPromoAvaliable;
            DefaultTrackingType = playground.DefaultTrackingType;
            AnchorPresetID = playground.AnchorPresetID;
        }

        /// <summary>
        /// Gid is not touched, so the record keeps its key.
        /// </summary>
        public void UpdateLocal(Playground playground)
        {
            Childs = playground.Childs;
            CustomName = playground.CustomName;
            IsChild = playground.IsChild;
            UseCustomIcon = playground.UseCustomIcon;
            UseCustomName = playground.UseCustomName;
            IsPromoAvaliable = playground.IsPromoAvaliable;
            DefaultTrackingType = playground.DefaultTrackingType;
            AnchorPresetID = playground.AnchorPresetID;
        }
    }
}
