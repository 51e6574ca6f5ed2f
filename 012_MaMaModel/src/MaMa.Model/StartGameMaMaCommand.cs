/*
 * Start-game message, in MaMa.Model.Commands, whose constructor presets Cmd to StartGame and sends
 * players as uid/lid objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MaMa.Model.Commands
{
    public class StartGameMaMaCommand : Command
    {
        public StartGameMaMaCommand()
        {
            Cmd = CommandType.StartGame;
        }
        /// <summary>
        /// Same "players" key as StartGameCommand, but a list instead of a count.
        /// </summary>
        [JsonProperty("players")]
        public List<Player> Players { get; set; }

        [JsonProperty("game")]
        public string Game { get; set; }
    }
}
