namespace HTTPProtocol.Models.Settings
{
    /// <summary>
    /// Where an agent keeps the builds it syncs, and how often it reports.
    /// </summary>
    public class BuildSyncSettings
    {
        public int Id { get; set; }
        public string DownPath { get; set; }
        public int TimeBtwStatusMessages { get; set; }
    }
}
