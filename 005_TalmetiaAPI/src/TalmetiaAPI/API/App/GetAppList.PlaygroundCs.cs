/*
 * Lists the apps of one playground with a GET to playgrounds/{pg}/games. The id only forms the
 * path, so no query string is added.
 */
using System.Collections.Generic;
using Talmetia.Model;

namespace Talmetia.API.Internal.App
{
    /// <summary>
    /// Apps by the playground
    /// </summary>
    public class GetAppListPlayground : GetMethod<List<AppInfo>>
    {
        protected override string Uri { get; }

        public GetAppListPlayground(int pg)
        {
            Uri = $"playgrounds/{pg}/games";
        }
    }
}
