/*
 * Fetches the app list through a fixed path whose query sets show_hidden_apps=true.
 */
using System.Collections.Generic;
using Talmetia.Model;

namespace Talmetia.API.Internal.App
{
    public class GetAppList : GetMethod<List<AppInfo>>
    {
        protected override string Uri => "apps/?show_hidden_apps=true";
    }
}
