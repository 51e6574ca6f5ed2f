/*
 * GET request for the latest launcher build, read back as BuildInfo.
 */
using Talmetia.Model;

namespace Talmetia.API.External
{
    public class GetLatestLauncherBuildRequest : GetMethod<BuildInfo>
    {
        protected override string Uri => $"launcher/latest";
    }
}
