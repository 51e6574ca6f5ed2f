/*
 * Pairs an application id with a build version string; the constructor leaves Id at its default.
 */
namespace ControlService.Modules.Builds
{
    public class AppBuildBinding
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public string BuildVersion { get; set; }
        
        public AppBuildBinding(int appId, string buildVersion)
        {
            AppId = appId;
            BuildVersion = buildVersion;
        }
        
    }
}
