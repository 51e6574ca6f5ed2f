/*
 * Holds the status of one headset as deserialized from JSON by property name. It covers
 * connection, wearer detection, battery and controller levels, the assigned player, volume and the
 * running game. Text fields start as empty strings rather than null, so they stay usable when the
 * JSON omits them.
 */
using System;

namespace RalreLio.API.Model
{
    public class HeadsetData
    {
        public string hostName { get; set; } = "";
        public bool isOnline { get; set; }
        public bool headsetDetectsUser { get; set; }
        public int headsetBatteryPercent { get; set; }
        public string headsetBatteryStatus { get; set; } = "";
        public string osVersion { get; set; } = "";
        public string serial { get; set; } = "";
        public string playerName { get; set; } = "";
        /// <summary>
        /// Stays -1 when the JSON carries no playerId.
        /// </summary>
        public int playerId { get; set; } = -1;
        public int volume { get; set; }
        public int leftControllerBattery { get; set; }
        public bool isLeftControllerPresent { get; set; }
        public int rightControllerBattery { get; set; }
        public bool isRightControllerPresent { get; set; }
        public string currentGame { get; set; } = "";
        public string currentGameAndroidId { get; set; } = "";
        public string currentVersion { get; set; } = "";
        public bool isIDSetted { get; set; }
        public DateTime lastPingTime { get; set; }
        public bool isSpectator { get; set; }
    }
}
