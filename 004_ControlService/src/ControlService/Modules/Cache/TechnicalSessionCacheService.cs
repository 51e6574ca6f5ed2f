/*
 * Caches, for each playground of the current location, whether a technical session is allowed, as
 * reported by the remote TechnicalSessionAllowed request. The constructor starts a repeating timer
 * when a settings row exists, then runs a first refresh. Timer ticks and OnLocationChanged refresh
 * again. GetScheduleItemsFromCache answers from the map, and the map itself serves as the lock
 * object.
 */
using Talmetia.API.Internal.Session;
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Modules.Location;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ILogger = Serilog.ILogger;
using Timer = System.Timers.Timer;

namespace ControlService.Modules.Cache
{
    public class TechnicalSessionCacheService
    {
        private readonly ILogger log = Log.ForContext(typeof(TechnicalSessionCacheService)).ForContext("Location", Startup.CurrentLocationGid, false);

        /// <summary>
        /// A null reply or a missing Access value is stored as false. An exception leaves the
        /// previous value in place.
        /// </summary>
        public Dictionary<int, bool> _techPermissions = new Dictionary<int, bool>();
        private static Timer aTimer;
        private readonly LocationService _locationService;
        private const int MINUTE_IN_MILLISECONDS = 60000;

        public TechnicalSessionCacheService(LocationService locationService)
        {
            _locationService = locationService;

            SetTimer();
            // Runs even when no timer was set, because UpdateCache returns early on its own when
            // there is no user or location.
            UpdateCache();
        }

        public void OnLocationChanged(object sender, EventArgs e)
        {
            UpdateCache();
        }

        private void SetTimer()
        {
            DataContext dataContext = Startup.dataContext;

            var settings = dataContext.SettingsItems.FirstOrDefault();
            if (settings == null) return;

            // TimeBtwTechAccessUpdate is in minutes; 10 gives 600000 ms.
            aTimer = new Timer(MINUTE_IN_MILLISECONDS * settings.TimeBtwTechAccessUpdate);
            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += UpdatePermissions;
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        private void UpdatePermissions(Object source, System.Timers.ElapsedEventArgs e)
        {
            UpdateCache();
        }

        #region методы
        public async Task<bool> GetScheduleItemsFromCache(int playgroundGid)
        {
            lock (_techPermissions)
            {
                // A hit returns the cached flag directly.
                if (_techPermissions.ContainsKey(playgroundGid)) return _techPermissions[playgroundGid];
            }

            bool missing;
            lock (_techPermissions) missing = !_techPermissions.ContainsKey(playgroundGid);

            // A miss starts a refresh but this call still answers false, so the fresh value is
            // seen only on a later call.
            if (missing)
            {
                await UpdateCache();
            }

            return false;
        }
        private async Task UpdateCache()
        {
            using DataContext dataContext = Startup.dataContext;

            if (dataContext.SettingsItems.FirstOrDefault()?.User == null || dataContext.SettingsItems.FirstOrDefault()?.User == null || Startup.CurrentLocationGid == -1)
            {
                return;
            }

            var playgrounds = dataContext.Playgrounds.Where(p => p.LocationItem.Gid == Startup.CurrentLocationGid);

            if (playgrounds == null) return;

            foreach (var playground in playgrounds)
            {
                try
                {
                    var technicalSessionAllowed = new TechnicalSessionAllowed(playground.Gid);
                    // Awaited inside the loop, so playgrounds are queried one at a time.
                    var reply = await technicalSessionAllowed.GetAsync(true, 1);

                    lock (_techPermissions) _techPermissions[playground.Gid] = reply?.Access ?? false;
                }
                catch (Exception e)
                {
                    // Logged per playground, and the loop moves on to the next one.
                    log.Error(e, "Error getting technical session allowed");
                }

            }
        }
        #endregion
    }
}
