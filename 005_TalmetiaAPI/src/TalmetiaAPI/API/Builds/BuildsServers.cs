/*
 * Fetches the list of build sources with a GET to apps/sources/, adding no query string.
 */
using System.Collections.Generic;
using Talmetia.Model;

namespace Talmetia.API.Internal.Builds
{
    /// <summary>
    /// Build sources
    /// </summary>
    public class BuildsServers : GetMethod<List<BuildServerInfo>>
    {
        protected override string Uri => "apps/sources/";
    }
}
