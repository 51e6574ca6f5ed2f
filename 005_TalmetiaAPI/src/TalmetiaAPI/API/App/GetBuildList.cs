/*
 * Lists an app's builds with a GET to apps/{id}/builds. The AppInfo constructor passes app.Id on,
 * so a null app throws.
 */
using System.Collections.Generic;
using Talmetia.Model;

namespace Talmetia.API.Internal.App
{
    public class GetBuildList : GetMethod<List<BuildInfo>>
    {
        public GetBuildList(AppInfo app) : this(app.Id)
        {
        }

        public GetBuildList(long appId)
        {
            Uri = $"apps/{appId}/builds";
        }

        protected override string Uri { get; }
    }
}
