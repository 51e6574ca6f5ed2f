/*
 * Keeps an in-memory map from playground Gid to schedule items for the current location, filled
 * from the remote schedule request. The constructor starts a repeating timer and a first refresh,
 * but only when the first settings row has a user. The timer tick and OnLocationChanged both
 * refresh, then raise ScheduleUpdated with a WebSocket message that holds the cached schedules of
 * the location's playgrounds. GetScheduleItemsFromCache serves one playground and refreshes on a
 * miss. The methods here read and write the map under _cacheLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talmetia.API.Internal;
using ControlService.DataBaseContext;
using ControlService.Modules.Location;
using ControlService.Modules.WebSocket;
using Serilog;
using ILogger = Serilog.ILogger;
using Timer = System.Timers.Timer;
using Microsoft.EntityFrameworkCore;


namespace ControlService.Modules.Cache
{
    public class ScheduleCacheService
    {
        private readonly ILogger log = Log.ForContext(typeof(ScheduleCacheService)).ForContext("Location", Startup.CurrentLocationGid, false);
        /// <summary>
        /// Keyed by playground Gid. This class replaces entries whole on refresh and does not
        /// remove them.
        /// </summary>
        public Dictionary<int, List<Talmetia.Model.ScheduleItem>> _scheduleItems;
        private readonly object _cacheLock = new object();
        /// <summary>
        /// Static, so it is shared by every instance, and each SetTimer call overwrites it.
        /// </summary>
        private static Timer aTimer;
        private readonly LocationService _locationService;
        /// <summary>
        /// Records the playground Gids requested through GetScheduleItemsFromCache.
        /// </summary>
        private List<int> _playgrounds;

        private const int MINUTE_IN_MILLISECONDS = 60000;

        public ScheduleCacheService(LocationService locationService)
        {
            _scheduleItems = new Dictionary<int, List<Talmetia.Model.ScheduleItem>>();
            _playgrounds = new List<int>();

            using DataContext dataContext = Startup.dataContext;

            _locationService = locationService;

            // Without a configured user no timer starts, and the cache stays empty until a later
            // refresh finds one.
            if (dataContext.SettingsItems.FirstOrDefault()?.User == null)
            {
                return;
            }

            SetTimer();
            // UpdateCache contains no await, so this call finishes the whole refresh before the
            // constructor returns.
            UpdateCache();
        }

        public event EventHandler ScheduleUpdated;

        public void OnLocationChanged(object sender, EventArgs e)
        {
            // Refreshing first makes the broadcast reflect the new location's playgrounds.
            UpdateCache();

            var message = new WebSocketMessage<Dictionary<int, List<Talmetia.Model.ScheduleItem>>>
                {
                    Body = GetAllSchedule(),
                    Type = MessageType.AllSchedule
                };

                ScheduleUpdated?.Invoke(this, message);
        }
        public Dictionary<int, List<Talmetia.Model.ScheduleItem>> GetAllSchedule()
        {

        using DataContext dataContext = Startup.dataContext; 
        var dict = new Dictionary<int, List<Talmetia.Model.ScheduleItem>>();

        // Only playgrounds of the current location are returned, even if the cache still holds
        // Gids from an earlier location.
        var playgrounds = dataContext.Playgrounds.Include(p=>p.LocationItem).Where(p => p.LocationItem.Gid == Startup.CurrentLocationGid).ToList();
        if (playgrounds == null) return new Dictionary<int, List<Talmetia.Model.ScheduleItem>>();
        // The lock covers the whole loop, so a concurrent refresh cannot change the map mid-copy.
        // The lists are added by reference, not copied.
        lock (_cacheLock)
        foreach (var p in playgrounds)
        {
            if (!_scheduleItems.ContainsKey(p.Gid))
            {
                continue;
            }
            dict.Add(p.Gid, _scheduleItems[p.Gid]);
        }
        return dict;

        }

        private void SetTimer()
        {

        using DataContext dataContext = Startup.dataContext;
            // TimeBtwScheduleUpdate is in minutes, so a value of 5 gives a 300000 ms interval.
            aTimer = new Timer(MINUTE_IN_MILLISECONDS * dataContext.SettingsItems.FirstOrDefault().TimeBtwScheduleUpdate);
            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += UpdateSchedule;
            // AutoReset keeps the timer firing every interval instead of once.
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        private void UpdateSchedule(Object source, System.Timers.ElapsedEventArgs e)
        {
            UpdateCache();

            var message = new WebSocketMessage<Dictionary<int, List<Talmetia.Model.ScheduleItem>>>
            {
                Body = GetAllSchedule(),
                Type = MessageType.AllSchedule
            };


            ScheduleUpdated?.Invoke(this, message);
        }
        #region методы
        public async Task<List<Talmetia.Model.ScheduleItem>> GetScheduleItemsFromCache(int playgroundGid)
        {

            lock (_cacheLock)
            {
                // On a hit the cached list reference is returned directly.
                if (_scheduleItems.ContainsKey(playgroundGid)) return _scheduleItems[playgroundGid];
            }

            if (!_playgrounds.Contains(playgroundGid))
            {
                _playgrounds.Add(playgroundGid);
            }

            bool cached;
            // Checked again under the lock, because a timer refresh may have filled the entry
            // since the first check.
            lock (_cacheLock) cached = _scheduleItems.ContainsKey(playgroundGid);
            if (!cached)
            {
                // The refresh covers only playgrounds of the current location, so any other Gid
                // stays missing and gets the empty list below.
                await UpdateCache();
            }

            lock (_cacheLock)
            {
                return _scheduleItems.TryGetValue(playgroundGid, out var items) ? items : new List<Talmetia.Model.ScheduleItem>();
            }
        }

        private async Task UpdateCache()
        {
            using DataContext dataContext = Startup.dataContext;

            if (dataContext.SettingsItems.FirstOrDefault()?.User == null) return;

            var currentLocationGid = Startup.CurrentLocationGid;
            if (currentLocationGid == -1) return;

            var playgrounds = dataContext.Playgrounds.Where(p => p.LocationItem.Gid == Startup.CurrentLocationGid);

            if (playgrounds == null) return;

            foreach (var playground in playgrounds)
            {
                try
                {
                    GetScheduleListByPlayground getScheduleListByPlayground =
                    new GetScheduleListByPlayground(playground.Gid, true);
                    var resultTask = getScheduleListByPlayground.GetAsync(needDispose: true, 1);
                    // Blocks until each request completes, so playgrounds are fetched one after
                    // another.
                    resultTask.Wait();

                    // A null reply keeps the previously cached list instead of clearing it.
                    if (resultTask.Result == null) continue;
                    lock (_cacheLock) _scheduleItems[playground.Gid] = resultTask.Result;
                }
                catch (Exception e)
                {
                    // A failure for one playground is logged, and the remaining playgrounds are
                    // still fetched.
                    log.Error(e, e.Message);
                    continue;
                }
            }
        }

        

        #endregion

    }
}
