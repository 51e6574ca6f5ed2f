/*
 * Message with player uids and a sid; Cmd is not preset.
 */
namespace MaMa.Model
{
    public class GameFinishedCommand : Command
    {
        public int[] uids { get; set; }
        public int sid { get; set; }
    }
}
