using ControlService.Models.Apps;

namespace ControlService.Models.Applications
{
    /// <summary>
    /// The constructor leaves Id at zero. One binding ties a config path to an app on the single
    /// playground given by PlgGid.
    /// </summary>
    public class AppDefaultConfigPathBinding
    {
        /// <summary>
        ///     ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///     Application ID
        /// </summary>
        public int AppId { get; set; }

        /// <summary>
        /// Playground Id
        /// </summary>
        public int PlgGid { get; set; }

        /// <summary>
        ///     Application config's path
        /// </summary>
        public string DefaultConfigPath { get; set; }

        public AppDefaultConfigPathBinding(int appId, string defaultConfigPath, int plgGid)
        {
            this.AppId = appId;
            this.DefaultConfigPath = defaultConfigPath;
            this.PlgGid = plgGid;
        }
    }
}
