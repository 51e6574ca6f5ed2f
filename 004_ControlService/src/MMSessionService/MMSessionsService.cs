/*
 * Keeps matchmaking sessions and their per-headset arguments in the service database.
 * LaunchSession writes a session and one active bind per key of ClientArgsBinding. GetLaunchParams
 * finds a headset's arguments, and FinishSession switches a playground's session and its binds
 * off. Each call opens and disposes its own context, and a missing session comes back as a failed
 * RequestResult rather than an exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ControlService;
using Microsoft.EntityFrameworkCore;
using MMSessionService.Models;
using Serilog;

namespace MMSessionService
{
    /// <summary>
    /// The local MM service: it keeps the sessions that the location launches with the launch arguments of each
    /// headset, client and admin, and gives a headset its arguments while its session is active and valid.
    /// </summary>
    public class MMSessionsService
    {
        private readonly ILogger log = Log.ForContext<MMSessionsService>();

        public async Task<RequestResult<string>> GetLaunchParams(string hmdUID)
        {
            using var db = Startup.dataContext;
            var now = DateTime.UtcNow;
            // The newest active bind whose session is active and not expired wins: with active
            // binds 3 and 8, where bind 8's session has expired and bind 3's is still valid, bind
            // 3 is returned.
            var bind = await db.HMDArgsBinds
                .Where(b => b.HMDUID == hmdUID && b.Active)
                .OrderByDescending(b => b.Id)
                .FirstOrDefaultAsync(b => db.Sessions.Any(s => s.SessionGuid == b.SessionGuid && s.Active && s.ValidUntil > now));
            if (bind == null)
            {
                log.Information($"No active session for HMD {hmdUID}");
                return new RequestResult<string>(string.Empty, false, $"No active session for HMD {hmdUID}");
            }

            return new RequestResult<string>(bind.Arguments, true, string.Empty);
        }

        public async Task<RequestResult<Guid>> LaunchSession(MaMaSessionDescription session)
        {
            using var db = Startup.dataContext;
            session.Active = true;
            // HMDs lists the binding keys joined by commas, such as A,B.
            session.HMDs = string.Join(",", session.ClientArgsBinding.Keys);
            db.Sessions.Add(session);
            // Earlier binds of the same headset stay as they are; GetLaunchParams prefers the
            // newest.
            db.HMDArgsBinds.AddRange(session.ClientArgsBinding.Select(b => new HMDArgsBind
            {
                SessionGuid = session.SessionGuid,
                HMDUID = b.Key,
                Arguments = b.Value,
                Active = true
            }));
            await db.SaveChangesAsync();
            log.Information($"MM session {session.SessionGuid} launched until {session.ValidUntil}");
            return new RequestResult<Guid>(session.SessionGuid, true, string.Empty);
        }

        public async Task<RequestResult<Guid>> FinishSession(string plgToken, Guid sessionGuid)
        {
            using var db = Startup.dataContext;
            // Both the guid and the playground token must match, while the binds below are
            // switched off by guid alone.
            var sessions = await db.Sessions
                .Where(s => s.SessionGuid == sessionGuid && s.PlaygroundToken == plgToken && s.Active).ToListAsync();
            if (sessions.Count == 0)
                return new RequestResult<Guid>(sessionGuid, false, $"No active session {sessionGuid} for this playground");

            sessions.ForEach(s => s.Active = false);
            await db.HMDArgsBinds.Where(b => b.SessionGuid == sessionGuid).ForEachAsync(b => b.Active = false);
            await db.SaveChangesAsync();
            log.Information($"MM session {sessionGuid} finished");
            return new RequestResult<Guid>(sessionGuid, true, string.Empty);
        }
    }
}
