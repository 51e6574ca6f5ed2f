using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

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
        serverStatus, startGame, connectPlayers, gameFinished, error, gameState
    }
}
