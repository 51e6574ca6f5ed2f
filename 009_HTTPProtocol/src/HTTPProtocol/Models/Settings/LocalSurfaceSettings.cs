namespace HTTPProtocol.Models.Settings
{
    /// <summary>
    /// The mpv player that shows video on an agent's own screen.
    /// </summary>
    public class LocalSurfaceSettings
    {
        public int ID { get; set; }
        public string MPVPath { get; set; }
        public string MPVPlaylistPath { get; set; }
        public string MPVstandartArguments { get; set; }
    }
}
