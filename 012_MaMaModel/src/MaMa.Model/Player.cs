/*
 * Pairs a player uid with an lid, sent as "uid" and "lid".
 */
using Newtonsoft.Json;

namespace MaMa.Model
{
    public class Player
    {
        [JsonProperty("uid")]
        public int Uid { get; set; }
            
        [JsonProperty("lid")]
        public int Lid { get; set; }
    }
}
