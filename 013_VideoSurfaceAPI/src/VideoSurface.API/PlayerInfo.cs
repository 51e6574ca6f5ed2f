/*
 * Describes one running player as listed by the info request: process, kind of content and screen.
 */
namespace VideoSurface.API
{
    public class PlayerInfo
    {
        public int procId;
        public TypeOfContent typeOfContent;
        public int screenNumber;
    }

    public enum TypeOfContent {Video, Stream, Logo, SyncVideos, MultiScreen, MultiScreenLogo };
}
