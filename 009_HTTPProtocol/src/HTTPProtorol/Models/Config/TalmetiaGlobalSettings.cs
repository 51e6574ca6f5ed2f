/*
 * Settings record holding an HmdUuid, a token and a matchmaking URL, mapped to fixed JSON keys by
 * Newtonsoft attributes. Equality and hashing use only those three values. As a result,
 * BForceUseSettingsFile has no effect on comparisons or dictionary lookups.
 */
using Newtonsoft.Json;
using System;

namespace HTTPProtorol.Models.Config
{
    public class TalmetiaGlobalSettings
    {
        [JsonProperty("hmd_uuid")]
        public string HmdUuid { get; set; } = string.Empty;

        [JsonProperty("token")]
        public string Token { get; set; } = string.Empty;

        [JsonProperty("mmServer")]
        public string MatchMakingLocalUrl { get; set; } = string.Empty;
        [JsonProperty("bForceUseSettingsFile")]
        public bool BForceUseSettingsFile { get; set; } = false;

        /// <summary>
        /// The only constructor takes the three compared values, and BForceUseSettingsFile keeps
        /// its false default.
        /// </summary>
        public TalmetiaGlobalSettings(string uuid, string token, string mmUrl)
        {
            HmdUuid = uuid;
            Token = token;
            MatchMakingLocalUrl = mmUrl;
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as TalmetiaGlobalSettings);
        }

        /// <summary>
        /// Strings are compared ordinally. A null argument, or an object of another type passed
        /// through Equals(object), yields false.
        /// </summary>
        public bool Equals(TalmetiaGlobalSettings hMDConfig)
        {
            return hMDConfig != null &&
                   Token == hMDConfig.Token &&
                   HmdUuid == hMDConfig.HmdUuid &&
                   MatchMakingLocalUrl == hMDConfig.MatchMakingLocalUrl;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Token, HmdUuid, MatchMakingLocalUrl);
        }
    }
}
