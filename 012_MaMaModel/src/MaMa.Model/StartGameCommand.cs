/*
 * Start-game message with a player count, game and sid; Cmd is not preset here.
 */
using Newtonsoft.Json;

namespace MaMa.Model
{
    public class StartGameCommand : Command
    {
        [JsonProperty("players")]
        public int Players { get; set; }

        [JsonProperty("game")]
        public string Game { get; set; }

        [JsonProperty("sid")]
        public int Sid { get; set; }
    }
}
