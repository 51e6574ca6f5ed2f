/*
 * Copies Valve lighthouse tracking models into serializable service models. LighthouseUniverse
 * copies one universe's id, tilt and commit data, and wraps each base station together with that
 * tilt. MultiverseData keeps the raw base-station list and wraps each universe in a UniverseData.
 * The JsonProperty names fix the snake_case keys that a LighthouseUniverse is written with.
 */
using System;
using Valve.VR.Model;

namespace ControlService.Models.Multiverse
{
	[Serializable]
	public class LighthouseUniverse
	{
		[Newtonsoft.Json.JsonProperty("base_stations")]
		public List<UniverseBaseStation> BaseStations { get; set; }
		[Newtonsoft.Json.JsonProperty("id")]
		[Newtonsoft.Json.JsonConverter(typeof(Valve.VR.Model.Converters.UInt64StringConverter))]
		public UInt64 Id { get; set; }
		[Newtonsoft.Json.JsonProperty("tilt")]
		public Valve.VR.Model.Tilt Tilt { get; set; }
		[Newtonsoft.Json.JsonProperty("tilt_to_pose_method")]
		public UInt64 TiltToPoseMethod { get; set; }
		/// <summary>
		/// Null values are left out of the JSON rather than written as null, and PreviousId below
		/// follows the same rule.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("lastChaperoneCommit", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[Newtonsoft.Json.JsonConverter(typeof(Valve.VR.Model.Converters.UInt64StringConverter))]
		public UInt64? LastChaperoneCommit { get; set; }
		[Newtonsoft.Json.JsonProperty("previous_id", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[Newtonsoft.Json.JsonConverter(typeof(Valve.VR.Model.Converters.UInt64StringConverter))]
		public UInt64? PreviousId { get; set; }
		public LighthouseUniverse(Valve.VR.Model.LighthouseUniverse lighthouseUniverse)
		{
			this.Id = lighthouseUniverse.Id;
			this.Tilt = lighthouseUniverse.Tilt;
			this.TiltToPoseMethod = lighthouseUniverse.TiltToPoseMethod;
			this.LastChaperoneCommit = lighthouseUniverse.LastChaperoneCommit;
			this.PreviousId = lighthouseUniverse.PreviousId;
			// This runs after Tilt is copied, so each UniverseBaseStation is built with this
			// universe's tilt. A null source list leaves BaseStations null rather than empty.
			this.BaseStations = lighthouseUniverse.BaseStations?.Select(bs => new UniverseBaseStation(bs, this.Tilt))?.ToList();
		}
	}

	[Serializable]
	public class MultiverseData
	{
		public List<Valve.VR.Model.LighthouseDbBaseStation> BaseStationCollection { get; set; }
		public List<UniverseData> UniverseCollection { get; set; }
		public MultiverseData(Valve.VR.Model.MultiverseData multiverseData)
		{
			// A null multiverseData leaves both collections null instead of throwing, because
			// every step uses the null-conditional operator.
			this.BaseStationCollection = multiverseData?.BaseStationCollection;
			this.UniverseCollection = multiverseData?.UniverseCollection?.Select(u => new UniverseData(u))?.ToList();
		}
	}
}
