/*
 * Holds the session snapshot that GetUpdate returns: lobby and loading flags, the game list with
 * player counts, the chosen index, elapsed time and the headsets. No member has a default, so
 * arrays and strings missing from the JSON stay null.
 */
namespace RalreLio.API.Model
{
    public class UpdateData
    {
        public bool isLoading { get; set; }
        public bool isInLobby { get; set; }
        public bool isInEndLobby { get; set; }
        public bool isGameSessionOpened { get; set; }
        public bool isNeedRefresh { get; set; }
        public string gameInfo { get; set; }
        public string[] gamesList { get; set; }
        public int[] gamesPlayerCount { get; set; }
        public int gameIndex { get; set; }
        public string gameVersion { get; set; }
        public int elapsedTime { get; set; }
        public HeadsetData[] headsets { get; set; }
        public string[] playersColors { get; set; }
        public bool useVoiceChat { get; set; }
    }
}
