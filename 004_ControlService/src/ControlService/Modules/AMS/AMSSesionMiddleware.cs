/*
 * Connects the session hooks of ISessionMiddleware to booking of cloud PCs through Service. Launch
 * and duration changes extend only the machines whose IP matches an agent of the session. Session
 * finish either unbooks all machines or extends every machine on the playground, depending on the
 * AMS settings in the first settings row. The pre-launch, end-of-duration and booking-update hooks
 * do nothing.
 */
using AMS.API;
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Modules.Sessions;
using Serilog;
using System;
using System.Linq;

namespace ControlService.Modules.AMS
{
    /// <summary>
    /// Middleware for ams sessions management
    /// </summary>
    public class AMSSesionMiddleware : ISessionMiddleware
    {
        private readonly DataContext _dataBaseContext;
        private readonly ConfigService _configService;
        private readonly Service _service;

        private readonly ILogger log = Log.ForContext(typeof(AMSSesionMiddleware))
            .ForContext("Location", Startup.CurrentLocationGid);

        public AMSSesionMiddleware(
            ConfigService configService,
            Service service)
        {
            // The context is taken from Startup once, at construction, and every later
            // PostFinishHook call reads settings through it.
            _dataBaseContext = Startup.dataContext;
            _service = service;
            _configService = configService;
        }

        public void OnChangeSessionDurationHook(Session session, int seconds)
        {
            // Seconds are logged as minutes rounded to two places, so 90 seconds is logged as 1.5
            // min.
            log.Information($"Prolongate cloud PC on {Math.Round((double)seconds / 60, 2)} min for session {session.Guid}");

            ProlongateMachinesInSession(session, seconds);
        }

        public void OnEndOfSessionDurationHook(Session session)
        {
            // empty method
        }

        public void PostFinishHook(Session session)
        {
            // When ProlongateAfterSession is off, UnbookAll is called with no playground argument.
            // Otherwise each machine of the playground is extended by ProlongateAfterSessionMin
            // converted to seconds (15 minutes gives 900), whether or not its IP belongs to a
            // session agent.
            if (! _dataBaseContext.SettingsItems.FirstOrDefault().AmsSettings.ProlongateAfterSession)
            {
                log.Information($"Unbook all cloud PC on playground {session.Playground.Gid}");
                _service.UnbookAll();
            }
            else
            {
                log.Information($"Prolongate all coud PC on playgroud {session.Playground.Gid} for {_dataBaseContext.SettingsItems.FirstOrDefault().AmsSettings.ProlongateAfterSessionMin} min");
                foreach (var m in _service.Get(session.Playground.Gid))
                {
                    _service.Prolongate(m.Id, _dataBaseContext.SettingsItems.FirstOrDefault().AmsSettings.ProlongateAfterSessionMin * 60);
                }
            }
        }

        public void PostLaunchHook(Session session)
        {
            // Extends by the planned duration plus two minutes, so a 30-minute session gives (30 +
            // 2) * 60 = 1920 seconds.
            ProlongateMachinesInSession(session, (session.DurationMinutes + 2) * 60);
        }

        /// <summary>
        /// Prolongate machines in specific session by specified time
        /// </summary>
        /// <param name="session"></param>
        /// <param name="seconds"></param>
        private void ProlongateMachinesInSession(Session session, int seconds)
        {
            // Agent addresses go into a set, so each machine's IP check is a lookup. Machines with
            // no matching agent are skipped.
            var agentsInSessions = session.Agents.Select(agent => agent.Value.Addr).ToHashSet();

            var machines = _service.Get(session.Playground.Gid);

            // Find comupter of one session and prolongate it
            foreach (var machine in machines)
            {
                if (!agentsInSessions.Contains(machine.IpAddress))
                {
                    continue;
                }

                _service.Prolongate(machine.Id, seconds);
            }
        }

        public void PreLaunchHook(SessionConfiguration conf)
        {
            // empty method
        }

        public void UpdateBookingSession(Session session)
        {
        }
    }
}
