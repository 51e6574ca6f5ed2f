/*
 * Fetches the full build list with a GET to builds, adding no query string.
 */
using System.Collections.Generic;
using Talmetia.Model;

namespace Talmetia.API.Internal.Builds
{
    /// <summary>
    /// All builds
    /// </summary>
    public class AllBuildsRequest : GetMethod<List<Build>>
    {
        protected override string Uri => "builds";
    }
}
