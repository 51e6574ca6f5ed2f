using System;

namespace Talmetia.Model
{
    /// <summary>
    /// A build of a game known to the cloud.
    /// </summary>
    public class Build
    {
        public int Id { get; set; }
        public int Game { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// A build server (SFTP) the builds are downloaded from.
    /// </summary>
    public class BuildServerInfo
    {
        public Guid Uuid { get; set; }
        public string Url { get; set; }
        public string Path { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// An app build or launcher build record (nothing reads its fields).
    /// </summary>
    public class BuildInfo
    {
    }

    /// <summary>
    /// The release channel of an added build (its values are not shown by the callers).
    /// </summary>
    public enum Release
    {
    }

    /// <summary>
    /// A page of a paged answer (nothing reads it).
    /// </summary>
    public class PageContainer<T>
    {
    }
}
