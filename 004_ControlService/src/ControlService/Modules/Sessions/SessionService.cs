/*
 * Each call is sent to the behaviour registered for the session's application type, and the
 * middlewares' hooks run around prepare, launch, finish and timeout. One behaviour serves two
 * types, so anything that visits every behaviour uses the distinct set. The behaviours' start and
 * finish events drive the hooks, the backup, the history and the finish of the MaMa session. After
 * most changes the current session per playground is broadcast through SessionChanged. The
 * matchmaking server's session is kept in ServerSession and found again by its sid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ControlService.Models;
using ControlService.Modules.Location;
using ControlService.Modules.MaMa;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions.Steam;
using ControlService.Modules.Sessions.Talmetia;
using ControlService.Modules.WebSocket;
using ControlService.Web.Model;
using MaMa.Model;
using Serilog;
using Session = ControlService.Models.Session;
using SessionType = global::Talmetia.Model.SessionType;

namespace ControlService.Modules.Sessions
{
    /// <summary>
    /// The sessions of the location: each one prepared, launched and finished by the behaviour of its application's
    /// type, with the middlewares' hooks around it, kept in the backup while it runs and logged in the history when it ends.
    /// </summary>
    public class SessionService
    {
        private readonly ILogger log = Log.ForContext<SessionService>().ForContext("Location", Startup.CurrentLocationGid);
        /// <summary>
        /// Hooks run in the order the middlewares were added.
        /// </summary>
        private readonly List<ISessionMiddleware> _middlewares = new();
        private readonly RegistryService _registryService;
        private readonly SessionHistoryService _sessionHistoryService;

        /// <summary>
        /// The behaviours by <see cref="Application.Type"/>.
        /// </summary>
        public IDictionary<string, ISessionBehaviour> Behaviours { get; }

        /// <summary>
        /// Each behaviour once: one serves several application types.
        /// </summary>
        private IEnumerable<ISessionBehaviour> AllBehaviours => Behaviours.Values.Distinct();

        /// <summary>
        /// The session this server location runs for the matchmaking server.
        /// </summary>
        public Session ServerSession { get; private set; }

        public event EventHandler SessionChanged;
        public event EventHandler<GameState> OnServerStatus;

        public SessionService(RegistryService registryService, AppConfigService appConfigService, SessionHistoryService sessionHistoryService)
        {
            _registryService = registryService;
            _sessionHistoryService = sessionHistoryService;

            var talmetia = new TalmetiaSessionBehaviour(registryService, appConfigService);
            // Two game types point to the same behaviour instance, which keeps the sessions of
            // both; the third type has its own.
            Behaviours = new Dictionary<string, ISessionBehaviour>
            {
                [RegistryService.TalmetiaGameType] = talmetia,
                [RegistryService.HubClientOnlyGameType] = talmetia,
                [RegistryService.SteamGameType] = new SteamSessionBehaviour(registryService, appConfigService)
            };
            // Subscribing through the distinct set keeps the shared behaviour from firing each
            // handler twice.
            foreach (var behaviour in AllBehaviours)
            {
                behaviour.SessionStarted += Behaviour_SessionStarted;
                behaviour.SessionFinished += Behaviour_SessionFinished;
            }
        }

        public void AddMiddleware(ISessionMiddleware middleware)
        {
            _middlewares.Add(middleware);
        }

        #region sessions

        public IEnumerable<Session> List()
        {
            return AllBehaviours.SelectMany(b => b.List()).ToList();
        }

        public IEnumerable<Session> GetSessions() => List();

        /// <summary>
        /// The session that is ready or runs on each playground.
        /// </summary>
        public Dictionary<int, Session> CurrentSessions()
        {
            // Only Ready and Started sessions count; if a playground has several, the first one
            // listed wins.
            return List().Where(s => s.State == SessionState.Ready || s.State == SessionState.Started)
                .GroupBy(s => s.Playground.Gid).ToDictionary(g => g.Key, g => g.First());
        }

        public Session GetSession(Guid guid)
        {
            // Each session is held by exactly one behaviour, so the first non-null answer is the
            // session.
            return AllBehaviours.Select(b => b.Get(guid)).FirstOrDefault(s => s != null);
        }

        public Session GetCurrentSession(int playgroundGid)
        {
            return AllBehaviours.Select(b => b.GetCurrentSession(playgroundGid)).FirstOrDefault(s => s != null);
        }

        /// <summary>
        /// Prepares a session of the configuration's application: it is then ready to launch.
        /// </summary>
        public SessionResult Prepare(SessionConfiguration conf)
        {
            var application = conf.Application;
            // An unknown type returns an error before any hook runs.
            if (!Behaviours.TryGetValue(application.Type, out var behaviour))
                return new SessionResult { Error = $"No session behaviour for {application.Type} applications" };

            // Pre-launch hooks run before the behaviour prepares, even if preparing then fails.
            RunHooks(m => m.PreLaunchHook(conf));
            var result = behaviour.Prepare(conf);
            // The behaviour's own stored session is marked Ready, not a copy from the result.
            if (string.IsNullOrEmpty(result.Error))
                behaviour.Get(result.Session.Guid).State = SessionState.Ready;
            // Broadcast whether or not preparing succeeded.
            RaiseSessionChanged();
            return result;
        }

        public SessionResult Launch(Guid guid, bool runServer = true, bool runAdmin = true)
        {
            var session = GetSession(guid);
            if (session == null)
                return new SessionResult { Error = $"Session {guid} not found" };

            using var dataContext = Startup.dataContext;
            // This setting is passed as the behaviour's stopPlayingAudio argument.
            var playAudio = dataContext.SettingsItems.FirstOrDefault().Agents.PlayAudio;
            var result = Behaviours[session.App.Type].Launch(session, session.App, CancellationToken.None, playAudio, runServer, runAdmin);
            // Post-launch hooks run only if the behaviour left the session Started, not on a
            // failed launch.
            if (session.State == SessionState.Started)
                RunHooks(m => m.PostLaunchHook(session));
            RaiseSessionChanged();
            return result;
        }

        public SessionResult Finish(Guid guid)
        {
            var session = GetSession(guid);
            if (session == null)
                return new SessionResult { Error = $"Session {guid} not found" };

            using var dataContext = Startup.dataContext;
            // Audio plays only for a hub-launched session with the setting on. LaunchedByHub is
            // also passed as launchHub. No SessionChanged is raised here;
            // Behaviour_SessionFinished raises it when the behaviour reports the end.
            var playAudio = session.LaunchedByHub && dataContext.SettingsItems.FirstOrDefault().Agents.PlayAudio;
            return Behaviours[session.App.Type].OnFinish(session, session.LaunchedByHub, playAudio);
        }

        public Session Cancel(Guid guid)
        {
            var session = GetSession(guid);
            if (session == null)
                return null;

            var result = Behaviours[session.App.Type].CancelSession(session);
            // The backup records the state the cancel left, so a restart does not restore the
            // session.
            BackupSessionService.ChangeSavedSessionState(session, session.State);
            RaiseSessionChanged();
            return result;
        }

        /// <summary>
        /// Gives the sessions that ran when the service stopped back to their behaviours.
        /// </summary>
        public void RestoreSessions()
        {
            // A saved session whose application is missing or of an unknown type is skipped. Each
            // restored session gets its timer started again.
            foreach (var saved in BackupSessionService.RestoreSessions())
            {
                if (saved.Session.App == null || !Behaviours.TryGetValue(saved.Session.App.Type, out var behaviour))
                    continue;
                behaviour.SetCurrentSession(saved.Session);
                behaviour.StartSessionTimer(saved.Session);
                // Restoring a matchmaking session makes it the server session again, so its sid
                // still matches.
                if (saved.Session.IsServerMatchmakingSession == true)
                    ServerSession = saved.Session;
                log.Information($"Session {saved.SessionGuid} restored");
            }
        }

        #endregion

        #region matchmaking server sessions

        public SessionResult PrepareServerSession(int sid, string game)
        {
            using var dataContext = Startup.dataContext;
            // The application is found by its path matching the game name; the playground is the
            // first one of this location.
            var application = dataContext.Applications.FirstOrDefault(a => a.Path == game);
            var build = application == null ? null : _registryService.GetDefaultBuild(application);
            var playground = dataContext.Playgrounds.FirstOrDefault(p => p.LocationItem.Gid == Startup.CurrentLocationGid);
            if (build == null || playground == null)
                return new SessionResult { Error = $"Cannot prepare a server session of {game}" };

            // The session uses show mode, the first language and the default tracking type, parsed
            // case-insensitively; Enum.Parse throws on an unknown name. Only Server-role agents of
            // that playground take part.
            var result = Prepare(new SessionConfiguration
            {
                PlaygroundId = playground.Gid,
                BuildId = build.Id,
                AppId = application.Id,
                Type = SessionType.ShowMode,
                Language = Language.Languages.First(),
                TType = Enum.Parse<TrackingType>(dataContext.SettingsItems.First().DefaultTrackingType, true),
                Agents = LocationService.Agents.Values
                    .Where(a => a.Model.Roles.Contains(AgentRole.Server) && a.IsBelongToPlayground(playground.Gid))
                    .Select(a => a.Model).ToList()
            });
            if (string.IsNullOrEmpty(result.Error))
            {
                // The stored session is marked, so StartServerSession and OnGameFinished can find
                // it by sid.
                ServerSession = GetSession(result.Session.Guid);
                ServerSession.Sid = sid;
                ServerSession.IsServerMatchmakingSession = true;
            }
            return result;
        }

        public SessionResult StartServerSession(int sid)
        {
            // A different or missing sid gives an error; the launch runs the server but not the
            // admin.
            if (ServerSession?.Sid != sid)
                return new SessionResult { Error = $"No server session {sid}" };
            return Launch(ServerSession.Guid, true, false);
        }

        public void OnGameFinished(int sid)
        {
            // Finishes for other sids are ignored.
            if (ServerSession?.Sid == sid)
                Finish(ServerSession.Guid);
        }

        #endregion

        #region behaviours' events

        private void Behaviour_SessionStarted(object sender, Session session)
        {
            // The timeout handler is added each time a start is reported; on timeout, the
            // end-of-duration hooks run.
            session.Timeout += (_, _) => RunHooks(m => m.OnEndOfSessionDurationHook(session));
            // Compared by reference with the stored server session.
            if (session == ServerSession)
                OnServerStatus?.Invoke(this, GameState.started);
            RaiseSessionChanged();
        }

        private void Behaviour_SessionFinished(object sender, Session session)
        {
            // Hooks run before saving. If the backup, the history or the MaMa finish throws, the
            // error is logged and the steps after it are skipped, but the status and broadcast
            // still go out.
            RunHooks(m => m.PostFinishHook(session));
            try
            {
                BackupSessionService.ChangeSavedSessionState(session, session.State);
                _sessionHistoryService.LogSession(session);
                // Blocks until the MaMa session is finished.
                MaMaService.FinishMMSession(session.Playground.Token, session.Guid).Wait();
            }
            catch (Exception e)
            {
                log.Error(e, $"Error saving the end of session {session.Guid}");
            }
            if (session == ServerSession)
                OnServerStatus?.Invoke(this, GameState.finished);
            RaiseSessionChanged();
        }

        private void RaiseSessionChanged()
        {
            SessionChanged?.Invoke(this, new WebSocketMessage<Dictionary<int, Session>>
            {
                Body = CurrentSessions(),
                Type = MessageType.CurrentSessions
            });
        }

        private void RunHooks(Action<ISessionMiddleware> hook)
        {
            // A throwing middleware is logged and the remaining ones still run.
            foreach (var middleware in _middlewares)
            {
                try
                {
                    hook(middleware);
                }
                catch (Exception e)
                {
                    log.Error(e, $"Error in {middleware.GetType().Name}");
                }
            }
        }

        #endregion
    }
}
