/*
 * JSON model of one tracked VR device, built from a TrackedDevice plus the slot it fills.
 * FromTrackedDevice copies the device fields one to one and converts the device class through
 * ToTrackedDeviceType. The snake-case JsonProperty names fix the wire format.
 */
using System;
using HTTPProtocol.Models.SteamVR;
using Newtonsoft.Json;
using Valve.VR;

namespace ControlService.Web.Model
{
    public class VrEquipItem
    {
        /// <summary>
        /// Unlike the dongle serial and item slot, a null battery value is still written, as
        /// "battery_value": null.
        /// </summary>
        [JsonProperty("battery_value")]
        public float? BatteryValue { get; set; }

        /// <summary>
        /// Left out of the JSON entirely when null.
        /// </summary>
        [JsonProperty("dongle_serial_number", NullValueHandling = NullValueHandling.Ignore)]
        public string DongleSerialNumber { get; set; }

        [JsonProperty("index")]
        public long Index { get; set; }

        [JsonProperty("is_charging")]
        public bool IsCharging { get; set; }

        [JsonProperty("is_tracked")]
        public bool IsTracked { get; set; }

        [JsonProperty("item_slot", NullValueHandling = NullValueHandling.Ignore)]
        public ItemSlot? ItemSlot { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        [JsonProperty("type")]
        public TrackedDeviceType Type { get; set; }

        /// <summary>
        /// If the device class has no mapping, the conversion throws and no item is built; the slot
        /// is stored exactly as given.
        /// </summary>
        public static VrEquipItem FromTrackedDevice(TrackedDevice td, ItemSlot itemSlot)
        {
            var item = new VrEquipItem
            {
                Index = td.Index,
                Type = ToTrackedDeviceType(td.Type),
                SerialNumber = td.SerialNumber,
                DongleSerialNumber = td.DongleSerialNumber,
                IsTracked = td.IsTracked,
                BatteryValue = td.BatteryValue,
                IsCharging = td.IsCharging,
                ItemSlot = itemSlot
            };

            return item;
        }

        private static TrackedDeviceType ToTrackedDeviceType(ETrackedDeviceClass type)
        {
            switch (type)
            {
                // Each listed device class maps to its same-named counterpart, except Invalid,
                // which becomes Unknown.
                case ETrackedDeviceClass.Invalid:
                    return TrackedDeviceType.Unknown;
                case ETrackedDeviceClass.HMD:
                    return TrackedDeviceType.Hmd;
                case ETrackedDeviceClass.Controller:
                    return TrackedDeviceType.Controller;
                case ETrackedDeviceClass.GenericTracker:
                    return TrackedDeviceType.GenericTracker;
                case ETrackedDeviceClass.TrackingReference:
                    return TrackedDeviceType.TrackingReference;
                case ETrackedDeviceClass.DisplayRedirect:
                    return TrackedDeviceType.DisplayRedirect;
                case ETrackedDeviceClass.Max:
                    return TrackedDeviceType.Max;
                // Any value outside the listed cases, such as a number cast to the enum, throws
                // ArgumentOutOfRangeException carrying that value.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
