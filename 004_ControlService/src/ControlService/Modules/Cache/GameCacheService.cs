/*
 * Keeps one in-memory copy of the cloud's application list and serves it until it is older than
 * the configured minutes. After that, the cloud is asked again; a failed request is logged and the
 * last list is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talmetia.API.Internal.App;
using Talmetia.Model;
using Serilog;
using ILogger = Serilog.ILogger;

namespace ControlService.Modules.Cache
{
    /// <summary>
    /// The cloud's list of applications, asked for again once it is older than the settings' TimeBtwAppListUpdate minutes.
    /// </summary>
    public class GameCacheService
    {
        private readonly ILogger log = Log.ForContext(typeof(GameCacheService)).ForContext("Location", Startup.CurrentLocationGid, false);
        private List<AppInfo> _apps = new List<AppInfo>();
        private DateTime _updated = DateTime.MinValue;

        public async Task<List<AppInfo>> GetAllAppsFromCache()
        {
            using var dataContext = Startup.dataContext;
            // With no settings row the limit is 30 minutes; with 30 and a list fetched 12 minutes
            // ago, the cached list is returned untouched.
            var minutes = dataContext.SettingsItems.FirstOrDefault()?.TimeBtwAppListUpdate ?? 30;
            // An empty list never counts as fresh, so it is asked for again on every call.
            if (_apps.Count > 0 && (DateTime.Now - _updated).TotalMinutes < minutes)
                return _apps;

            try
            {
                // A null answer becomes an empty list, so the next call retries.
                _apps = await new GetAppList().GetAsync(true, 1) ?? new List<AppInfo>();
                _updated = DateTime.Now;
            }
            catch (Exception e)
            {
                log.Error(e, "Error getting the applications from the cloud");
            }
            return _apps;
        }
    }
}
