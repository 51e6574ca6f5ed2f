using System.Collections.Generic;

namespace MM.Talmetia.Tech.Api
{
    /// <summary>
    /// A game the hub asks to start, with its players.
    /// </summary>
    public class HubSessionData
    {
        public string Game { get; set; }
        public List<HubPlayer> Players { get; set; }
    }

    public class HubPlayer
    {
        public int Lid { get; set; }
        public int Id { get; set; }
    }
}
