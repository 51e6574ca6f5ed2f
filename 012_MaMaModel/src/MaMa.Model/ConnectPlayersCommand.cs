/*
 * Connect-players message; the lowercase property names serve directly as JSON keys.
 */
namespace MaMa.Model
{
    public class ConnectPlayersCommand : Command
    {
        public int[] uids { get; set; }
        public int sid { get; set; }
        public string ip { get; set; }
        public string game { get; set; }
    }
}
