/*
 * Defines the JSON base for every command message: one Cmd property sent as "cmd", whose enum
 * values travel as strings taken from their EnumMember names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace MaMa.Model
{
    public class Command
    {
        [JsonProperty("cmd")]
        public CommandType Cmd { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CommandType
    {
        [EnumMember(Value = "serverStatus")] ServerStatus,
        [EnumMember(Value = "startGame")] StartGame,
        [EnumMember(Value = "connectPlayers")] ConnectPlayer,
        [EnumMember(Value = "gameFinished")] GameFinished,
        /// <summary>
        /// PlaygroundReport is read and written as "error".
        /// </summary>
        [EnumMember(Value = "error")] PlaygroundReport,
        /// <summary>
        /// With no EnumMember value, this member serializes under its own name.
        /// </summary>
        gameState
    }
}
