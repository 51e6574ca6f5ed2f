/*
 * Connects this location's control service to the matchmaking ("MaMa") system over RabbitMQ and
 * HTTP. Init builds a RabbitMQ client on a queue named after the location, and
 * ClientMessageRecieved turns each JSON message into a command routed to a handler. Handlers
 * prepare and start server sessions, connect players, or finish games through SessionService,
 * reporting progress back by posting a GameStateCommand built by GetCurrentServerGameState. The
 * FAL overloads launch client sessions through the per-application behaviour, serialized by one
 * static lock. The static methods start and finish MM sessions through either the local
 * MMSessionsService or the remote API, chosen from the stored settings.
 */
using ControlService.Modules.RabbitMQ;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using ControlService.Models.Builds;
using ControlService.DataBaseContext;
using ControlService.Models;
using MaMa.API;
using MaMa.Model;
using MaMa.Model.Commands;
using MM.Talmetia.Tech.Api;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ControlService.Web.Model;
using Talmetia.Model;
using YamlDotNet.Core;
using System;
using System.Timers;

namespace ControlService.Modules.MaMa
{
    using Agent = ControlService.Models.Agent;
    using Language = ControlService.Models.Language;
    using Playground = ControlService.Models.Playground;
    using Session = ControlService.Models.Session;

    /// <summary>
    /// Init must be called after construction before any RabbitMQ messages arrive; Dispose releases
    /// the client that Init created.
    /// </summary>
    public class MaMaService: IDisposable
    {
        private readonly ILogger log = Log.ForContext<MaMaService>().ForContext("Location", Startup.CurrentLocationGid);

        /// <summary>
        /// Combined with the location gid to name the queue, e.g. gid 7 gives queue "lcs7".
        /// </summary>
        private const string QueueNamePrefix = "lcs";
        private RabbitMQClient _rabbitMQClient;
        private readonly SessionService _sessionService;
        private readonly RegistryService _registryService;

        /// <summary>
        /// Shared context taken from Startup at construction and reused by the instance methods
        /// that read settings and applications.
        /// </summary>
        private readonly DataContext _dataBaseContext; 

        /// <summary>
        /// Static, so every instance and every static MM method uses the service passed to the most
        /// recently constructed MaMaService.
        /// </summary>
        private static MMSessionService.MMSessionsService _localMMService;

        public MaMaService(SessionService sessionService, RegistryService registryService, MMSessionService.MMSessionsService localMmSessionService)
        {
            _dataBaseContext = Startup.dataContext;
            _sessionService = sessionService;
            _registryService = registryService;
            _localMMService = localMmSessionService;

            log.Information("MaMaService initialization");
        }

        public void Init()
        {
            try
            {
                // Re-running Init detaches and disposes the previous client first, so one client
                // and one handler subscription remain for the queue.
                if (_rabbitMQClient != null)
                {
                    _rabbitMQClient.MessageRecieved -= ClientMessageRecieved;
                    _rabbitMQClient.Dispose();
                }

                int location_gid = Startup.CurrentLocationGid;
                var mama_settings = _dataBaseContext.SettingsItems.FirstOrDefault()?.MaMaSettings;
                var rabbitMQsettings = mama_settings?.RabbitMQSettings;
                // Missing settings or a missing RabbitMQ section stop initialization with no
                // client created.
                if (rabbitMQsettings == null)
                {
                    log.Error(new Exception("Cannot get rabbitMQ matchmaking settings"), "Cannot get rabbitMQ matchmaking settings");
                    return;
                }

                // RabbitMQ disabled in settings also leaves the service with no client.
                if (!mama_settings.RabbitMQEnabled)
                {
                    log.Error(new Exception("Cannot get rabbitMQ matchmaking settings"), "Cannot get rabbitMQ matchmaking settings");
                    return;
                }

                _rabbitMQClient = new RabbitMQClient(
                    rabbitMQsettings.Host, rabbitMQsettings.Port,
                    rabbitMQsettings.Login, rabbitMQsettings.Password,
                    rabbitMQsettings.VirtualHost,
                    QueueNamePrefix + location_gid.ToString(),
                    rabbitMQsettings.Durable
                    );

                _rabbitMQClient.MessageRecieved += ClientMessageRecieved;
                log.Information($"Conneted to rabbitMQ {rabbitMQsettings.Host}:{rabbitMQsettings.Port} queue {QueueNamePrefix + location_gid.ToString()}");

                // Session service status changes are forwarded to MaMa through
                // _sessionService_OnServerStatus.
                _sessionService.OnServerStatus += _sessionService_OnServerStatus;

            }
            catch (Exception e)
            {
                log.Error(e, "Error initializing MaMa service");
            }
            log.Information("MaMaService init DONE");
        }

        public void InitServerStat()
        {
            log.Information("Calling OnServerStatus on service start");
            // The null argument binds to the ServerStatusCommand overload, which ignores its
            // argument and posts the state computed from the current server session; the returned
            // task is not awaited.
            OnServerStatus(null);
        }

        /// <summary>
        /// The message is deserialized twice: first into the base Command to read Cmd, then into
        /// the concrete command type for that case. The tasks from OnServerStatus and OnStartGame
        /// are not awaited, so this method returns before they finish, and the catch below only
        /// covers failures that occur before each handler's first await.
        /// </summary>
        private void ClientMessageRecieved(object? sender, string e)
        {
            try
            {
                using( var _dataBaseContext = Startup.dataContext)
                {
                    log.Information("RabbitMQ matcmaking command recieved " + e);

                    global::MaMa.Model.Command command = JsonConvert.DeserializeObject<global::MaMa.Model.Command>(e);
                    if(command == null)
                    {
                        // A payload that deserializes to null, such as the JSON literal null, is
                        // logged and dropped.
                        log.Error(new Exception(""), "processing mama messgae, command == null");
                        return;
                    }
                    switch (command.Cmd)
                    {
                        case CommandType.ServerStatus:
                            var status = JsonConvert.DeserializeObject<ServerStatusCommand>(e);
                            var task = OnServerStatus(status);
                            break;
                        case CommandType.StartGame:
                            var game = JsonConvert.DeserializeObject<StartGameCommand>(e);
                            var st = OnStartGame(game);
                            break;
                        case CommandType.ConnectPlayer:
                            var player = JsonConvert.DeserializeObject<ConnectPlayersCommand>(e);
                            OnConnectPlayer(player);
                            break;
                        case CommandType.GameFinished:
                            var finish = JsonConvert.DeserializeObject<GameFinishedCommand>(e);
                            OnGameFinished(finish);
                            break;
                        // PlaygroundReport messages carry an error text and are only logged
                        // through OnError.
                        case CommandType.PlaygroundReport:
                            var error = JsonConvert.DeserializeObject<ErrorCommand>(e);
                            OnError(error);
                            break;
                        default:
                            this.OnUnknownCommand(e);
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error(ex, "Error processing mama messgae");
            }
        }

        /// <summary>
        /// Reports progress to MaMa in order: tshot_game once the server session is prepared, then
        /// starting if it launches, or undefined if either step returns an error. On a location
        /// that is not ServerLCS, undefined is posted first, but preparation still runs.
        /// </summary>
        public async Task OnStartGame(StartGameCommand command)
        {
            using var _dataBaseContext = Startup.dataContext;
            // The first settings row is assumed to exist here; its LocationType decides the extra
            // status post.
            if (_dataBaseContext.SettingsItems.FirstOrDefault().LocationType != Models.Settings.LocationType.ServerLCS)
            {
                await OnServerStatus(GameState.undefined);
            }

            // prepare
            SessionResult result = _sessionService.PrepareServerSession(command.Sid, command.Game);
            // An empty or null Error means the prepare step succeeded.
            if (string.IsNullOrEmpty(result.Error))
            {
                await OnServerStatus(GameState.tshot_game);
                var start = _sessionService.StartServerSession(command.Sid);
                if (string.IsNullOrEmpty(start.Error))
                {
                    await OnServerStatus(GameState.starting);
                }
                else
                {
                    await OnServerStatus(GameState.undefined);
                }
            }
            else
            {
                await OnServerStatus(GameState.undefined);
            }
        }
        /// <summary>
        /// Thin wrapper kept for the message dispatch; the work is in OnConnectPlayers.
        /// </summary>
        public void OnConnectPlayer(ConnectPlayersCommand command)
        {
            OnConnectPlayers(command);
        }

        public void OnError(ErrorCommand command)
        {
            // The null-conditional lets a null command still be logged, with an empty error text.
            log.Error(new Exception("Error message from MaMa"), "Error message from MaMa: " + command?.error);
        }

        public void OnGameFinished(GameFinishedCommand command)
        {
            _sessionService.OnGameFinished(command.sid);
        }

        /// <summary>
        /// The incoming command is not read; the reply always reflects this location's current
        /// server session. Failures while posting are logged, not rethrown.
        /// </summary>
        public async Task OnServerStatus(ServerStatusCommand command)
        {
            var reply = GetCurrentServerGameState();
            try
            {
                Models.Settings.Settings settings = _dataBaseContext.SettingsItems.FirstOrDefault();
                PostCommand request = new PostCommand(settings.MaMaSettings.Secret, settings.MaMaSettings.Domain, reply);
                await request.PostAsync();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error sending server status data");
            }
        }

        /// <summary>
        /// Same as the other overload, but the computed state is overwritten with the given one
        /// before posting, so callers can announce transitions such as starting.
        /// </summary>
        public async Task OnServerStatus(GameState state)
        {
            var reply = GetCurrentServerGameState();
            reply.state = state;
            try
            {
                Models.Settings.Settings settings = _dataBaseContext.SettingsItems.FirstOrDefault();
                PostCommand request = new PostCommand(settings.MaMaSettings.Secret, settings.MaMaSettings.Domain, reply);
                await request.PostAsync();
                log.Information("MaMaService get server status DONE");
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error sending server status data");
            }
        }

        /// <summary>
        /// async void event handler, so every exception must be caught inside; the try covers
        /// building the reply as well as posting it.
        /// </summary>
        private async void _sessionService_OnServerStatus(object? sender, GameState state)
        {
            try
            {
                var reply = GetCurrentServerGameState();
                reply.state = state;
                Models.Settings.Settings settings = _dataBaseContext.SettingsItems.FirstOrDefault();
                PostCommand request = new PostCommand(settings.MaMaSettings.Secret, settings.MaMaSettings.Domain, reply);
                await request.PostAsync();
                log.Information("MaMaService get server status DONE");
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error sending server status data");
            }
        }

        /// <summary>
        /// Builds the status reply from local state only. Locations that are not ServerLCS return
        /// undefined without lid, ip or sid. Otherwise, a server session with a Sid contributes
        /// that sid, and its state maps Started to started and Ready to tshot_game. Any other
        /// session state leaves reply.state as created by the GameStateCommand constructor.
        /// </summary>
        public GameStateCommand GetCurrentServerGameState()
        {
            GameStateCommand reply = new GameStateCommand();

            if(_dataBaseContext.SettingsItems.FirstOrDefault().LocationType != Models.Settings.LocationType.ServerLCS)
            {
                reply.state = GameState.undefined;
                return reply;
            }

            // LocationGid
            int location_gid = Startup.CurrentLocationGid;
            reply.lid = location_gid;
            // ServerLcsSettings may be absent, in which case ip stays null.
            reply.ip = _dataBaseContext.SettingsItems.FirstOrDefault().MaMaSettings.ServerLcsSettings?.ServerIp;

            // if current session is server
            var current_session = _sessionService.ServerSession;
            if ((current_session != null) && (current_session.Sid != null))
            {
                // put sid
                reply.sid = (int)current_session.Sid;

                // if playing put state
                if (current_session.State == SessionState.Started)
                    reply.state = GameState.started;

                // if exist and ready put state
                else if (current_session.State == SessionState.Ready)
                    reply.state = GameState.tshot_game;
            }

            return reply;
        }

        public void OnUnknownCommand(string command)
        {
            log.Information("Unknown mama command " + command);
        }

        /// <summary>
        /// Asks MaMa to start a game for a hub request. The game must match an Applications row by
        /// Path; otherwise the ArgumentException is caught below and only logged, so callers see no
        /// failure.
        /// </summary>
        public async Task StartGameAsync(HubSessionData data)
        {
            try
            {
                // The whole Applications table is loaded before filtering by Path.
                var haveGame = _dataBaseContext.Applications.ToList().Where(game => game.Path == data.Game);
                if (haveGame.Count() == 0)
                {
                    throw new ArgumentException($"Game {data.Game} are not exists");
                }

                // Each hub player maps to a MaMa Player whose Uid is the player's Id; a null
                // player list yields a null Players list.
                StartGameMaMaCommand command = new StartGameMaMaCommand()
                {
                    Game = data.Game
                    , Players = data.Players?.Select(p => new Player() { Lid = p.Lid, Uid = p.Id }).ToList()
                };

                Models.Settings.Settings settings = _dataBaseContext.SettingsItems.FirstOrDefault();
                PostCommand request = new PostCommand(settings.MaMaSettings.Secret, settings.MaMaSettings.Domain, command);

                var task = await request.PostAsync();

            }
            catch (Exception ex)
            {
                log.Error(ex, "Error sending start game command");
            }

        }

        /// <summary>
        /// Launches a client session: the playground's current session, or old_session when given,
        /// is finished first. A new configuration is then prepared through the behaviour for
        /// app.Type, the session is marked as hub-launched, and it is launched. Returns null when
        /// Prepare returns null, and Prepare's result when it carries an error.
        /// </summary>
        public SessionResult FAL(Playground playgroud, ArtifactManifest build, Application app, IEnumerable<Agent> agents, Talmetia.Model.SessionType type, Language lang, TrackingType tracking_type, bool run_server = true, bool run_admin = true, Session old_session = null, string serverIP = null, bool isClientMatchMakingSession = false, int sid = 0)
        {
            // Indexing Behaviours requires a behaviour registered for this application type.
            var behaviour = _sessionService.Behaviours[app.Type];
            if(old_session == null)
            {
                old_session = _sessionService.GetCurrentSession(playgroud.Gid);
            }
            if (old_session != null)
                behaviour.OnFinish(old_session, false, _dataBaseContext.SettingsItems.FirstOrDefault().Agents.PlayAudio);

            SessionConfiguration configuration = new()
            {
                PlaygroundId = playgroud.Id,
                BuildId = build.Id,
                AppId = app.Id,
                Agents = agents.ToList(),
                Type = type,
                InitialLaunch = false,
                Language = lang,
                TType = tracking_type
            };

            SessionResult configurationResult = behaviour.Prepare(configuration);
            if (configurationResult == null)
                return null;

            if (!string.IsNullOrEmpty(configurationResult.Error))
                return configurationResult;

            Session session = behaviour.Get(configurationResult.Session.Guid);
            // A sid of 0 means none was supplied, so the session keeps its prepared Sid.
            if (sid != 0)
            {
                session.Sid = sid;
            }
            session.LaunchedByHub = true;
            session.IsClientMatchmakingSession = isClientMatchMakingSession;
            // A null serverIP keeps the prepared session's ServerIp.
            if (serverIP != null)
            {
                session.ServerIp = serverIP;
            }

            // The lock is static, so launches from all instances run one at a time.
            lock (_sessionLock)
            {
                // The returned SessionResult comes straight from the behaviour's Launch.
                var task = behaviour.Launch(session, app, new CancellationTokenSource().Token, _dataBaseContext.SettingsItems.FirstOrDefault().Agents.PlayAudio, run_server, run_admin);
                return task;
            }
        }

        private static readonly object _sessionLock = new object();

        /// <summary>
        /// Relaunches a running session with another application, found by Path equal to id, using
        /// its default build. Returns null for an unparseable guid, a session that is not Started,
        /// or a build whose Aid is not 17. The running session is passed as old_session, so it is
        /// finished before the new one launches with the same playground, agents, type, language
        /// and tracking.
        /// </summary>
        public SessionResult FAL(string guid, string id, bool runServer = true, bool runAdmin = true)
        {
            if (!Guid.TryParse(guid, out Guid gid))
                return null;

            Session session = _sessionService.GetSession(gid).NotNull();

            if (session.State != SessionState.Started)
                return null;

            if (session.Build.Description.Aid != 17)
                return null;

            Application app = _dataBaseContext.Applications.FirstOrDefault(a => a.Path == id).NotNull();
            ArtifactManifest build = _registryService.GetDefaultBuild(app).NotNull();

            return FAL(session.Playground, build, app, session.AllAgents, session.Type, session.Language, session.TrackingType, runServer, runAdmin, session);
        }

        /// <summary>
        /// Fire-and-forget start; StartGameAsync logs its own failures, so the discarded task does
        /// not surface errors here.
        /// </summary>
        public void FAL(HubSessionData data)
        {
            _ = StartGameAsync(data);
        }


        /// <summary>
        /// Splits the matched players by playground and launches the game on each playground with
        /// only those players' agents. Each launch is a client matchmaking session joined to the
        /// given server ip and sid, without starting its own server or admin.
        /// </summary>
        public void OnConnectPlayers(ConnectPlayersCommand command)
        {
            log.Debug("OnConnectPlayers");

            Dictionary<int, HashSet<int>> players_data = new Dictionary<int, HashSet<int>>();

            foreach (int uid in command.uids)
            {
                //Uid == Lid * 10 + Id
                int plg_gid = uid / 10;
                int uid_in_plg = uid % 10;

                // The HashSet per playground drops repeated uids, so each agent is selected once.
                if (!players_data.ContainsKey(plg_gid))
                {
                    players_data[plg_gid] = new HashSet<int>();
                }
                players_data[plg_gid].Add(uid_in_plg);
            }

            Application app = _dataBaseContext.Applications.FirstOrDefault(a => a.Path == command.game).NotNull();
            ArtifactManifest build = _registryService.GetDefaultBuild(app).NotNull();

            foreach (var playgroundGid in players_data.Keys)
            {
                log.Information($"Prepare to start game {app.Title} on {playgroundGid}");
                int currentLocationGid = Startup.CurrentLocationGid;
                // The playground must belong to the current location; locations are loaded with
                // their playgrounds so the nested lookup can find it.
                Playground playground = (_dataBaseContext.Locations.Include(l => l.Playgrounds).FirstOrDefault(l => l.Gid == currentLocationGid)?.Playgrounds?.FirstOrDefault(p => p.Gid == playgroundGid)).NotNull();
                Session session = _sessionService.GetCurrentSession(playgroundGid).NotNull();
                // Only agents of the playground's current session whose Id is in this playground's
                // set are passed on; the session's type, language and tracking type are reused.
                var agents = session.Agents.Values.Where(x => players_data[playgroundGid].Contains(x.Id));
                Talmetia.Model.SessionType type = session.Type;
                Language lang = session.Language;
                TrackingType tracking_type = session.TrackingType;

                // The launch result is not checked, so the log below runs whether or not the
                // launch reported an error.
                var result = FAL(playground, build, app, agents.ToList(), type, lang, tracking_type, false, false, null, serverIP: command.ip, isClientMatchMakingSession: true, sid: command.sid);
                log.Information("Game starting is over succesfully!");
            }
        }

        /// <summary>
        /// Configures the MM request API with the stored MMServiceUrl; a null or empty URL is
        /// logged and leaves RequestMethod uninitialized.
        /// </summary>
        public static void InitMMApi()
        {
            using var _dataBaseContext = Startup.dataContext;
            string? unreal_url = _dataBaseContext.SettingsItems.FirstOrDefault().MaMaSettings.MMServiceUrl;
            if (unreal_url == null || unreal_url == string.Empty)
            {
                Log.Error("MaMa MMServiceURL error");
                return;
            }
            RequestMethod.Init(unreal_url);
        }

        /// <summary>
        /// Routes to the local MM service when EnableLocalMM is set, otherwise to the remote API;
        /// returns false when no MaMa settings exist.
        /// </summary>
        public static async Task<bool> StartMMSession(MMSessionService.Models.MaMaSessionDescription sessionDescription)
        {
            using var _dataBaseContext = Startup.dataContext;
            var settings = _dataBaseContext.SettingsItems.FirstOrDefault()?.MaMaSettings;
            
            if (settings == null)
            {
                Log.Error("MaMaSettings not found in DataContext.");
                return false;
            }

            if (settings.EnableLocalMM)
            {
                Log.Information("Using local MM service to start session.");
                return await SendStartMMSessionLocal(sessionDescription);
            }
            else
            {
                Log.Information("Using remote MM service to start session.");
                return await SendStartMMSession(sessionDescription);
            }
        }

        /// <summary>
        /// Same routing as StartMMSession, for finishing the session identified by sessionGuid.
        /// </summary>
        public static async Task<bool> FinishMMSession(string plgtoken, Guid sessionGuid)
        {
            using var _dataBaseContext = Startup.dataContext;
            var settings = _dataBaseContext.SettingsItems.FirstOrDefault()?.MaMaSettings;

            if (settings == null)
            {
                Log.Error("MaMaSettings not found in DataContext.");
                return false;
            }

            if (settings.EnableLocalMM)
            {
                Log.Information("Using local MM service to finish session.");
                return await SendFinishMMSessionLocal(plgtoken, sessionGuid);
            }
            else
            {
                Log.Information("Using remote MM service to finish session.");
                return await SendFinishMMSession(plgtoken, sessionGuid);
            }
        }

        /// <summary>
        /// Posts the launch request with the playground token as a "token" cookie and blocks on the
        /// result; any exception is logged and reported as false.
        /// </summary>
        public static async Task<bool> SendStartMMSession(MMSessionService.Models.MaMaSessionDescription sessionDescription)
        {
            using var _dataBaseContext = Startup.dataContext;
            LaunchSessionRequest request = new LaunchSessionRequest(sessionDescription);
            try
            {
                Cookie cookie = new Cookie("token", sessionDescription.PlaygroundToken);
                RequestResult<Guid> result = request.PostAsync(5, cookie).Result;
                if (!result.Success)
                {
                    Serilog.Log.Warning("Send native sesion result false " + result.Message);
                }
                return result.Success;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Finishes a remote session with a GET carrying the playground token cookie; a failed
        /// result is logged as a warning and returned as false.
        /// </summary>
        public static async Task<bool> SendFinishMMSession(string plgtoken, Guid sessionGuid)
        {
            FinishSessionRequest request = new FinishSessionRequest(sessionGuid);
            try
            {
                Cookie cookie = new Cookie("token", plgtoken);
                RequestResult<Guid> result = request.GetAsync(true, 5, cookie).Result;
                if (!result.Success)
                {
                    Serilog.Log.Warning("Finish native sesion result false " + result.Message);
                }
                return result.Success;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Uses the static local service set by the constructor, so an instance must have been
        /// created before this is called.
        /// </summary>
        public static async Task<bool> SendStartMMSessionLocal(MMSessionService.Models.MaMaSessionDescription sessionDescription)
        {
            try
            {
                var res = await _localMMService.LaunchSession(sessionDescription);
                return res.Success;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.ToString());
                return false;
            }
        }

        public static async Task<bool> SendFinishMMSessionLocal(string plgtoken, Guid sessionGuid)
        {
            try
            {
                var res = await _localMMService.FinishSession(plgtoken, sessionGuid);
                return res.Success;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Detaches the message handler before disposing, so no further queue messages reach this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            if (_rabbitMQClient != null)
            {
                _rabbitMQClient.MessageRecieved -= ClientMessageRecieved;
                _rabbitMQClient.Dispose();
            }
        }
    }
}
