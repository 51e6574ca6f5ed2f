/*
 * Game-state message whose constructor presets Cmd to gameState, so callers fill only lid, sid,
 * state and ip.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MaMa.Model
{
    public class GameStateCommand : Command
    {
        public GameStateCommand()
        {
            Cmd = CommandType.gameState;
        }
        public int lid { get; set; }
        public int sid { get; set; }
        /// <summary>
        /// GameState has no converter of its own, so this one writes state by name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public GameState state { get; set; }
        public string ip { get; set; }
    }

    public enum GameState
    {
        empty, starting, fail, started, running, finished, undefined, tshot_game
    }
}
