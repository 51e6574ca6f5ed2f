/*
 * Prepares, launches, tracks and shuts down playground game sessions by driving remote agent
 * processes through AgentWrapper clients. Prepare builds a Session from a SessionConfiguration and
 * keeps it in the in-memory _sessions map. Launch then syncs Tracking.ini on the client agents,
 * registers the session with MaMaService, and starts each manifest artifact in Priority-rule
 * order, with optional AfterDelay waits. Every command line comes from ProvideArgsValues, which
 * fills placeholder variables from a list of value providers. The process descriptors that agents
 * return are stored on the Session, so OnFinish, CancelSession and OnRestart can later stop or
 * restart those same processes by GUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Agent.Models;
using AgentClient;
using Talmetia.Model;
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Models.Apps.Builds;
using ControlService.Models.Builds;
using ControlService.Models.Settings;
using ControlService.Models.VariableValueProvider;
using ControlService.Modules.Location;
using ControlService.Modules.MaMa;
using ControlService.Modules.Registry;
using ControlService.Modules.WebSocket;
using ControlService.Web.Model;
using HTTPProtocol.Models;
using Microsoft.EntityFrameworkCore;
using MMSessionService.Models;
using Serilog;
using ILogger = Serilog.ILogger;
using Session = ControlService.Models.Session;
using SessionState = ControlService.Models.SessionState;

namespace ControlService.Modules.Sessions.Talmetia;

public class TalmetiaSessionBehaviour : ISessionBehaviour
{
    /// <summary>
    /// The Location property is filled from Startup.CurrentLocationGid once, when the instance is
    /// created, and is attached to every entry written through this logger.
    /// </summary>
    private readonly ILogger log = Serilog.Log
        .ForContext<TalmetiaSessionBehaviour>()
        .ForContext(
            "Location",
            Startup.CurrentLocationGid
        );

    private string _localhostIp = "127.0.0.1";
    /// <summary>
    /// Sessions keyed by their Guid. Prepare adds entries and SetCurrentSession overwrites them.
    /// Finished and canceled sessions stay in the map, which is why GetCurrentSession filters by
    /// state.
    /// </summary>
    private readonly Dictionary<Guid, Session> _sessions = new();

    private readonly RegistryService _registryService;

    /// <summary>
    /// Handed to StatisticsServiceUrlValueProvider when argument strings are built.
    /// </summary>
    private readonly AppConfigService _appConfigService;

    public TalmetiaSessionBehaviour(
        RegistryService registryService,
        AppConfigService appConfigService)
    {
        _registryService = registryService;
        _appConfigService = appConfigService;
    }

    /// <summary>
    /// Launch raises SessionStarted once the config-path check has passed and before any process is
    /// started. OnFinish raises SessionFinished after the session processes have been asked to
    /// stop.
    /// </summary>
    public virtual event EventHandler<Session> SessionStarted;
    public virtual event EventHandler<Session> SessionFinished;


    /// <summary>
    /// Runs a prepared session synchronously and blocks on every agent call. If the build needs a
    /// session config path that the server agent does not have, it cancels the session and returns
    /// a result whose Session is null. Any other exception also cancels the session, but the result
    /// still carries the session and the exception message. Per-artifact start failures do not
    /// abort the launch; they are collected into the returned Error text.
    /// </summary>
    public virtual SessionResult Launch(Session session,
        Application application,
        CancellationToken token,
        bool stopPlayingAudio = false,
        bool runServer = true,
        bool runAdmin = true)
    {
        using DataContext dataContext = Startup.dataContext;
        Stopwatch watch = new Stopwatch();
        watch.Start();
        string error = string.Empty;
        string crashError = null;
        var sessionConfig = new SessionLaunchingConfig();

        // Maps the session's client agents to the wrappers LocationService currently knows and
        // drops agents it does not know. This list is used for the ini sync, for client launching
        // and for the MaMa argument bindings.
        var agentWrappers = session.Agents.Values
            .Select(a => LocationService.Agents.ContainsKey(a.Guid) ? LocationService.Agents[a.Guid] : null)
            .Where(w => w != null)
            .ToList();

        // Read once here and passed to every later step through sessionConfig, so all artifacts
        // see the same settings row.
        Settings settings = dataContext.SettingsItems.FirstOrDefault();
        try
        {
            foreach (var wrapper in agentWrappers)
            {
                // Compares the agent's reported hash with the local file's hash as plain strings,
                // so the agent must report the same uppercase, dash-free hex format. The local
                // hash is recomputed on each pass, and a missing local Tracking.ini throws into
                // the outer catch.
                var currentIniMd5 = wrapper.Client.GetTrackingIniMD5(session.App.Path, session.Build.Description.BuildVersion).Result;
                var targetIniMd5 = GetTrackingIniHash(application);
                if (currentIniMd5 != targetIniMd5)
                {
                    // When no settings row exists, this is null, and null is what gets passed to
                    // the agent.
                    var servicePort = dataContext.SettingsItems.FirstOrDefault()?.ServicePort.ToString();
                    log.Information($"{wrapper.Model.Name} to download tracking ini");
                    // Each download is awaited before the next agent is checked, so the sync is
                    // sequential across agents.
                    wrapper.Client.DownloadTrackingIni(servicePort, session.App.Path, session.Build.Description.BuildVersion).Wait();
                }
            }

            // Taken after the ini sync. It becomes session.Started, and every process descriptor
            // stamps it as HH-mm-ss.
            DateTime startTime = DateTime.Now;

            //дата старта сессии открытие либо подключение клиентов к открытой сессии
            var applications = dataContext.Applications.ToList();
            AgentClient.AgentClient client = null;

            // Only an online agent whose model Guid matches session.Server qualifies. Otherwise
            // client stays null.
            var provider = LocationService.Agents.Values.FirstOrDefault(a =>
                a.Model.Guid == session?.Server?.Guid && a.Client.Online == true);

            client = provider?.Client;

            // If no online server agent was found, client is null and the CheckConfigPath call
            // throws. That lands in the outer catch, which cancels the session.
            if (session.Configuration.Build?.Description.UseSessionConfig == true)
            {
                bool directoryExists = client.CheckConfigPath(session.SessionConfigPath).Result;
                if (directoryExists == false)
                {
                    // CancelSession marks the session Canceled and stops any processes it has
                    // descriptors for. It is called before returning the null-session result.
                    CancelSession(session);
                    return new SessionResult
                    {
                        Session = null,
                        Error = $"Missing config path {session.SessionConfigPath}"
                    };
                }
            }

            //старт сессии

            var launchingManifest = session.Build!;
            // Copied from the manifest before SessionStarted fires, so handlers already see the
            // final CanStream value.
            session.CanStream = launchingManifest.Description.CanStream;
            SessionStarted?.Invoke(this, session);

            // Shared, mutable launch state. StartArtifact sets Artifact for each step, and the
            // launch methods append failures to Error, which starts as null. In C#, null += "x"
            // yields "x".
            sessionConfig = new SessionLaunchingConfig
            {
                Manifest = launchingManifest,
                Session = session,
                Application = application,
                Applications = applications,
                Settings = settings,
                SessionStart = startTime,
                Error = null,
                Token = token,
                ClientAgents = agentWrappers,
                StopPlayngAudio = stopPlayingAudio,
                RunServer = runServer,
                RunAdmin = runAdmin
            };
            // A failure to build or register the MaMa description is only logged, and the agent
            // launch continues.
            try
            {
                MaMaSessionDescription mmConfig = CreateNativeSessionDescription(sessionConfig);
                MaMaService.StartMMSession(mmConfig).Wait();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }

            // All applicable artifacts are started in priority order before this returns.
            // crashError is still null here, so the serverIp argument is null. Client launching
            // looks the server IP up on its own.
            StartAgentsByPriority(sessionConfig, crashError).Wait();
            crashError = sessionConfig.Error;

            // Started is set even when some artifacts failed. Callers learn about such failures
            // only through the Error text.
            session.Started = startTime;
            session.State = SessionState.Started;

            // Arms the auto-close timer only for show or test sessions when the AutoCloseSession
            // setting is on.
            StartSessionTimer(session);

            if (crashError != null)
            {
                error += crashError;
            }

            // Error is an empty string when nothing was appended, not null.
            return new SessionResult
            {
                Session = new Web.Model.Session(session, agentWrappers),
                Error = error
            };
        }
        catch (Exception e)
        {
            // Cancelling here tries to stop whatever processes had already started before the
            // exception.
            log.Error(e, "Starting session");
            CancelSession(session);
            return new SessionResult
            {
                Session = new Web.Model.Session(session, agentWrappers), Error = e.Message
            };
        }
        finally
        {
            watch.Stop();
        }
    }

    /// <summary>
    /// Запускает агентов согласно правилам из манифеста
    /// </summary>
    /// <param name="conf">Конфиг запуска сессии</param>
    /// <param name="serverIp"></param>
    private async Task StartAgentsByPriority(SessionLaunchingConfig conf, string serverIp)
    {
        // Each distinct artifact named by a Priority rule is considered once. The ones
        // IsApplicable rejects are dropped, and the rest start one after another. Each start,
        // including its AfterDelay wait, finishes before the next artifact begins.
        var sortedRules = GetSortedRules(conf.Manifest);
        List<ManifestRule> filteredRules = new List<ManifestRule>();

        foreach (var rule in sortedRules)
        {
            if (IsApplicable(rule, conf))
                filteredRules.Add(rule);
        }

        foreach (var priority in filteredRules)
        {
            log.Information("Launch " + priority.Artifact);
            await StartArtifact(priority.Artifact, conf, serverIp);
        }
    }

    /// <summary>
    /// Запускает агента
    /// </summary>
    /// <param name="agentToStart"></param>
    /// <param name="conf"></param>
    /// <param name="serverIp"></param>
    public async Task StartArtifact(
        string agentToStart,
        SessionLaunchingConfig conf,
        string serverIp)
    {
        // Setting conf.Artifact must happen first, because LaunchAgent reads it to choose the
        // artifact description and the agent. Exceptions are appended to conf.Error as full text
        // rather than rethrown, so the remaining artifacts still start.
        try
        {
            conf.Artifact = agentToStart;
            // Client artifacts fan out to every client agent, and their per-client delays are
            // handled inside LaunchAgentClients. All other artifacts run on a single agent.
            if (agentToStart == AgentRole.Client.ToString())
                await LaunchAgentClients(conf, serverIp);
            else
            {
                await LaunchAgent(conf);
                // The first AfterDelay rule for this artifact gives a wait in seconds; with no
                // rule the wait is 0. For example, Value 5 means 5000 ms before the next artifact
                // starts.
                var delay = conf.Manifest.Rules
                    .FirstOrDefault(r => r.Type == ManifestRuleType.AfterDelay && r.Artifact == agentToStart)?.Value ?? 0;
                await Task.Delay(delay * 1000);
            }

        }
        catch (Exception e)
        {
            conf.Error += e.ToString();
        }
    }

    /// <summary>
    /// Возвращает список отсортированных правил для запуска компонентов сессии
    /// </summary>
    /// <param name="manifest"></param>
    /// <returns></returns>
    private List<ManifestRule> GetSortedRules(ArtifactManifest manifest)
    {
        // Keeps only the first Priority rule per artifact, then sorts by Value. OrderBy is stable,
        // so ties keep manifest order. For example, Server 1, Client 2, Server 3, Admin 2 gives
        // Server, Client, Admin.
        List<ManifestRule> rules = new List<ManifestRule>();
        foreach (var rule in manifest.Rules.Where(r => r.Type == ManifestRuleType.Priority))
        {
            if (rules.Any(r => r.Artifact == rule.Artifact))
                continue;
            else rules.Add(rule);
        }

        rules = rules.OrderBy(r => r.Value).ToList();
        return rules;
    }

    /// <summary>
    /// Decides whether a rule's artifact should run for this session. Server and Admin can be
    /// switched off by the launch flags and also need an assigned agent. Client needs at least one
    /// client agent, and Observer and ClientServer need an assigned agent. Artifact names not
    /// listed here always pass.
    /// </summary>
    private bool IsApplicable(ManifestRule rule, SessionLaunchingConfig conf)
    {
        switch (rule.Artifact)
        {
            case "Server":
            {
                if (!conf.RunServer || conf.Session.Server == null) return false;
                break;
            }
            case "Admin":
            {
                if (!conf.RunAdmin || conf.Session.Admin == null) return false;
                break;
            }

            case "Client":
            {
                if (conf.Session.Agents.Count == 0)
                    return false;
                break;
            }

            case "Observer":
            {
                if (conf.Session.Observer == null)
                    return false;
                break;
            }

            case "ClientServer":
            {
                if (conf.Session.ClientServer == null)
                    return false;
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds the path TrackingIniDirectory/&lt;application.Path&gt;/Tracking.ini, trims
    /// surrounding whitespace, encodes the text as ASCII (non-ASCII characters become '?'), and
    /// takes its MD5. BitConverter gives dashed uppercase hex such as "0A-1B", and removing the
    /// dashes gives "0A1B".
    /// </summary>
    private string GetTrackingIniHash(Application application)
    {
        using DataContext dataContext = Startup.dataContext;
        // Throws if no settings row exists, because FirstOrDefault then returns null.
        var trackingIniFilesDirectory = dataContext.SettingsItems.FirstOrDefault().TrackingIniDirectory;
        var trackingIniPath = Path.Combine(trackingIniFilesDirectory, application.Path, "Tracking.ini");
        var trackingIni = File.ReadAllText(trackingIniPath);
        var trackingIniArray = trackingIni.Trim();
            
        using (var md5 = MD5.Create())
        {
            var trackingIniBytes = Encoding.ASCII.GetBytes(trackingIniArray);
            var trackingIniMd5 = md5.ComputeHash(trackingIniBytes);
            var trackingIniMd5String = BitConverter.ToString(trackingIniMd5).Replace("-", "");
            return trackingIniMd5String;
        }
    }

    /// <summary>
    /// Adds one agent to an already started session. The request is rejected only when the agent is
    /// both among the session's clients and already has a client descriptor. The loop returns on
    /// its first pass, so the result comes from the agent's first role, and an agent with no roles
    /// gets null.
    /// </summary>
    public Agent.Models.StartProcessResult ConnectAgentToSession(Session session, AgentWrapper agent)
    {
        if (session.Agents.Values.Contains(agent.Model) &&
            session.ClientProcessDescriptors.TryGetValue(agent.Model, out _))
        {
            return new Agent.Models.StartProcessResult {ErrorText = "Agent already added to session"};
        }

        try
        {
            using DataContext dataContext = Startup.dataContext;

            // session.Server must be set. Otherwise this throws, and the catch below turns the
            // exception into an error result.
            var provider = LocationService.Agents.Values.FirstOrDefault(a => a.Model.Guid == session.Server.Guid);
            var serverIp = provider?.Client.GetIpAddress().Result;

            foreach (var role in agent.Model.Roles)
            {
                // The artifact is matched by name to the role string. If the build has no artifact
                // for that role, art is null and art.Args throws into the catch.
                var art = session.Build.Artifacts.FirstOrDefault(a => a.Name == role.ToString());
                var clientArgs = ProvideArgsValues(art.Args,
                    dataContext.Applications.ToList(),
                    agent.Model,
                    session,
                    session.Configuration.Application,
                    dataContext.SettingsItems.FirstOrDefault(),
                    serverIp).Result;

                // LaunchAgentByRole reads session.Started.Value, so this path works only after
                // Launch has set the start time.
                var process = LaunchAgentByRole(agent, clientArgs, art, role.ToString(), session);
                if (process == null || process.Error != Agent.Models.StartProcessResult.Errors.None)
                    return new Agent.Models.StartProcessResult
                    {
                        ErrorText = $"Process not started. Role {art} {process?.ErrorText}",
                        ProcessDescriptor = null
                    };

                // Records the agent in the role slot first and then its descriptor. For clients,
                // both helpers add the agent to Agents if it is missing, so the second add is a
                // no-op.
                AddAgentToSession(role.ToString(), session, agent);
                AddDescriptorTosession(role.ToString(), session, agent, process);
                return process;
            }

            return null;
        }
        catch (Exception e)
        {
            return new Agent.Models.StartProcessResult {ErrorText = e.Message, ProcessDescriptor = null};
        }
    }


    /// <summary>
    /// Запускает агента заданной роли
    /// </summary>
    /// <param name="agent"></param>
    /// <param name="args"></param>
    /// <param name="art"></param>
    /// <param name="role"></param>
    /// <param name="session"></param>
    /// <returns></returns>
    private Agent.Models.StartProcessResult LaunchAgentByRole(AgentWrapper agent,
        string args,
        ArtifactDescription art,
        string role,
        Session session)
    {
        // Thin wrapper around StartProcessResult that pulls the build, application, start time and
        // settings from the session. Error results are logged and returned unchanged.
        log.Information("Launch " + agent.Model.Name + " as " + role);
        using DataContext dataContext = Startup.dataContext;

        var process = StartProcessResult(args,
            agent,
            session.Build,
            art,
            session.Configuration.Application,
            dataContext.Applications.ToList(),
            session,
            session.Started.Value,
            dataContext.SettingsItems.FirstOrDefault());

        if (process == null)
        {
            return null;
        }

        if (process.Error != Agent.Models.StartProcessResult.Errors.None)
        {
            log.Error(process.ErrorText);
            log.Error(process.Error.ToString());
        }

        return process;
    }

    /// <summary>
    /// Places the agent into the slot for its role. A new client gets the highest existing key plus
    /// one. Existing keys 1, 2, 5 give key 6, and an empty map gives key 1, because the default
    /// pair has key 0.
    /// </summary>
    private void AddAgentToSession(string role, Session session, AgentWrapper agent)
    {
        switch (role)
        {
            case "Server":
                session.Server = agent.Model;
                break;
            case "Admin":
                session.Admin = agent.Model;
                break;
            case "Observer":
                session.Observer = agent.Model;
                break;
            case "ClientServer":
                session.ClientServer = agent.Model;
                break;
            case "Client":
                if (!session.Agents.Values.Contains(agent.Model))
                    session.Agents.Add(session.Agents.OrderBy(m => m.Key).LastOrDefault().Key + 1, agent.Model);
                break;
        }
    }

    /// <summary>
    /// Stores the descriptor in the matching role slot. The client map is created on demand.
    /// </summary>
    private void AddDescriptorTosession(string role,
        Session session,
        AgentWrapper agent,
        Agent.Models.StartProcessResult process)
    {
        switch (role)
        {
            case "Server":
                session.ServerProcessDescriptor = process?.ProcessDescriptor;
                break;
            case "Admin":
                session.AdminProcessDescriptor = process?.ProcessDescriptor;
                break;
            case "Observer":
                session.ObserverProcessDescriptor = process?.ProcessDescriptor;
                break;
            case "ClientServer":
                session.ClientServerProcessDescriptor = process?.ProcessDescriptor;
                break;
            case "Client":
            {
                if (session.ClientProcessDescriptors == null)
                {
                    session.ClientProcessDescriptors = new Dictionary<Models.Agent, ProcessDescriptor>();
                }

                try
                {
                    // Dictionary.Add throws on a duplicate agent key. The catch then removes and
                    // re-adds the entry, so the net effect is an upsert.
                    session.ClientProcessDescriptors.Add(agent.Model, process?.ProcessDescriptor);
                }
                catch
                {
                    session.ClientProcessDescriptors.Remove(agent.Model);
                    session.ClientProcessDescriptors.Add(agent.Model, process?.ProcessDescriptor);
                }

                if (!session.Agents.Values.Contains(agent.Model))
                    session.Agents.Add(session.Agents.OrderBy(m => m.Key).LastOrDefault().Key + 1, agent.Model);
                break;
            }
        }
    }

    /// <summary>
    /// Launch desktop agent
    /// </summary>
    /// <param name="conf"></param>
    private async Task LaunchAgent(SessionLaunchingConfig conf)
    {
        // The artifact description and the target agent are both picked by conf.Artifact. The
        // agent is the last one in AllAgents that has a role whose name equals the artifact name.
        var art = conf.Manifest.Artifacts.FirstOrDefault(a => a.Name == conf.Artifact);

        Guid agentGid = new Guid();
        foreach (var agent in conf.Session.AllAgents)
        {
            foreach (var role in agent.Roles)
            {
                if (role.ToString() == conf.Artifact)
                    agentGid = agent.Guid;
            }
        }

        // This lookup and the server IP lookup below sit outside the try, so an unknown agent or a
        // missing session.Server throws out to StartArtifact, which appends the exception to
        // conf.Error.
        var agentWrapper = LocationService.Agents[agentGid];
        var serverIp = LocationService.Agents.Values
            .FirstOrDefault(a => a.Model.Guid == conf.Session.Server.Guid)?.Client.GetIpAddress().Result;

        try
        {
            var serverArgs = await ProvideArgsValues(art.Args,
                conf.Applications, agentWrapper.Model, conf.Session,
                conf.Application, conf.Settings, serverIp);

            log.Information("Launch " + agentWrapper.Model.Name + " as " + art.Name);
            var process = StartProcessResult(serverArgs, agentWrapper, conf.Manifest, art, conf.Application,
                conf.Applications, conf.Session, conf.SessionStart, conf.Settings);

            // A null result and an error result are both recorded in conf.Error and logged, and
            // the method does not throw.
            if (process == null)
            {
                conf.Error += $"Cannot start {agentWrapper.Model.Name} process, " +
                              $"Error: unknown, StartProcessResult is null";
                log.Error(conf.Error);
            }
            else if (process.Error != Agent.Models.StartProcessResult.Errors.None)
            {
                conf.Error += $"Cannot start {agentWrapper.Model.Name} process, " +
                              $"Error: {process.Error}, Message: {process.ErrorText}";
                log.Error(conf.Error);
                log.Error(process.ErrorText);
                log.Error(process.Error.ToString());
            }

            // The descriptor is kept whenever the agent returned one, even with an error code, so
            // that shutdown can still stop the process. Client roles are not stored here because
            // clients go through LaunchAgentClient.
            if (process?.ProcessDescriptor != null)
            {
                string role = conf.Artifact;
                switch (role)
                {
                    case "Server":
                        conf.Session.ServerProcessDescriptor = process.ProcessDescriptor;
                        break;
                    case "Admin":
                        conf.Session.AdminProcessDescriptor = process.ProcessDescriptor;
                        break;
                    case "Observer":
                        conf.Session.ObserverProcessDescriptor = process.ProcessDescriptor;
                        break;
                    case "ClientServer":
                        conf.Session.ClientServerProcessDescriptor = process.ProcessDescriptor;
                        break;
                }
            }
        }
        catch (Exception e)
        {
            log.Error(e, e.Message);
            conf.Error += $"Cannot start {conf.Artifact} process on {agentWrapper.Model.Name}";
        }
    }

    /// <summary>
    /// Запускает test клиентов
    /// </summary>
    /// <param name="conf"></param>
    /// <param name="serverIp"></param>
    /// <returns></returns>
    public virtual async Task<string> LaunchAgentClients(SessionLaunchingConfig conf, string serverIp)
    {
        {
            //конфиг манифеста одновременно запускает клиентов
            if (conf.Manifest.Description.ParralelClientsLaunching)
            {
                // In parallel mode every client start runs at once, with no AfterDelay wait. The
                // strings each LaunchAgentClient returns are not gathered, so per-client failures
                // reach only the log, and conf.Error keeps what earlier artifacts appended.
                List<Task> tasks = new List<Task>(); //список задач запуска клиентов
                foreach (var clientAgent in conf.ClientAgents)
                {
                    tasks.Add(LaunchAgentClient(clientAgent, conf)); //добавляем таск запуска клиента
                }

                await Task.WhenAll(tasks); //ждем завершения запуска всех процессов
            }
            //запускаем клиентов последовательно с ожиданием по правилам манифеста
            else
            {
                
                // In sequential mode each client is fully started and then followed by the Client
                // AfterDelay wait, including after the last client. Three clients with Value 2 add
                // 6 seconds of waiting.
                foreach (var clientAgent in conf.ClientAgents)
                {
                    await LaunchAgentClient(clientAgent, conf);
                    var delay = conf.Manifest.Rules
                        .Where(r => r.Artifact == AgentRole.Client.ToString() &&
                                    r.Type == ManifestRuleType.AfterDelay).FirstOrDefault()?.Value ?? 0;
                    await Task.Delay(delay * 1000);
                    
                }
            }

            return conf.Error;
        }
    }

    /// <summary>
    /// Запускает test клиента
    /// </summary>
    /// <param name="clientAgent"></param>
    /// <param name="config"></param>
    /// <returns></returns>
    public async Task<string> LaunchAgentClient(AgentWrapper clientAgent, SessionLaunchingConfig config)
    {
        // Starts the Client artifact on a single agent and returns that client's error text, which
        // is empty on success. The server IP is looked up again here, and the null-conditional
        // chain yields null when there is no server or it is unknown.
        string error = string.Empty;
        log.Information("Launch Agent " + clientAgent.Model.Name);
        
        var serverIp = LocationService.Agents.Values
            .FirstOrDefault(a => a.Model.Guid == config.Session?.Server?.Guid)?
            .Client?.GetIpAddress()?.Result;
        try
        {
            if (clientAgent != null)
            {
                var arts = config.Manifest.Artifacts.FirstOrDefault(a => a.Name == AgentRole.Client.ToString());
                // The argument string is built from the Client artifact template before the
                // initial-launch cleanup steps below run.
                var clientArgs = await ProvideArgsValues(arts.Args, config.Applications, clientAgent.Model, config.Session!,
                    config.Application!, config.Settings, serverIp);
                
                //удаляем старый файл калибровака в начале сессии
                if (config.Session.InitialLaunch)
                {
                    // Only on an initial launch is the agent's calibration file removed before the
                    // process starts.
                    await clientAgent.Client.DeleteCalibrationFile();

                    // Only for the application whose Gid is 17 is the hub skin file also deleted
                    // and the hub server IP from settings taken.
                    if (config.Application.Gid == 17)
                    {
                        serverIp = config.Settings.DefaultHubServerIp;
                        await clientAgent.Client.DeleteHubSkinFile();
                    }
                }

                // Requested through the Launch parameter stopPlayingAudio.
                if (config.StopPlayngAudio)
                    await clientAgent.Client.StopPlayingHubTransition();

                log.Information("Launch " + clientAgent.Model.Name + " as client");
                var clientProcess = StartProcessResult(clientArgs,
                    clientAgent,
                    config.Manifest,
                    arts,
                    config.Application,
                    config.Applications,
                    config.Session,
                    config.SessionStart,
                    config.Settings);
                
                if (clientProcess == null)
                {
                    log.Error("CLIENT PROCESS IS NULL " + clientAgent.Model.Name);
                }
                else if (clientProcess.Error != Agent.Models.StartProcessResult.Errors.None)
                {
                    error += $"Cannot start {clientAgent.Model.Name} process, {clientProcess.Error} {clientProcess.ErrorText}{Environment.NewLine}";
                    log.Error(clientProcess.Error.ToString());
                    log.Error(clientProcess.ErrorText);
                    log.Error(error);
                }
                
                log.Information("Client process result not null. Error is none");
                
                // The indexer overwrites any earlier descriptor for this agent, so a relaunch
                // keeps exactly one entry per client.
                if (clientProcess?.ProcessDescriptor != null)
                {
                    if (config.Session.ClientProcessDescriptors == null)
                    {
                        config.Session.ClientProcessDescriptors = new Dictionary<Models.Agent, ProcessDescriptor>();
                    }
                    
                    config.Session.ClientProcessDescriptors[clientAgent.Model] = clientProcess.ProcessDescriptor;
                }
                
            }

            return error;
        }
        catch (Exception e)
        {
            // The caught exception's full text becomes the return value, and nothing is rethrown.
            error = e.ToString();
            log.Error($"Cannot start process on client {clientAgent.Model.Name} {e}");
            log.Error(e.ToString());
            return error;
        }
    }

    /// <summary>
    /// Builds the MaMa registration: the session Guid, the location, the playground token, an
    /// expiry time, and a client-argument string for each HMD bound to the playground, each client
    /// agent and the admin slot.
    /// </summary>
    private MaMaSessionDescription CreateNativeSessionDescription(SessionLaunchingConfig config)
    {
        using DataContext dataContext = Startup.dataContext;
        //поиск хмд
        var totalHMDs = dataContext.HMDBindList.AsEnumerable().Where(h => h.PlaygroundsGids
            .Contains(config.Session.Playground.Gid)).ToList();
        // HMD bindings are filtered in memory after AsEnumerable, keeping those whose playground
        // list contains this session's playground.
        MaMaSessionDescription sessionConfig = new MaMaSessionDescription();
        sessionConfig.SessionGuid = config.Session.Guid;
        sessionConfig.LocationGid = Startup.CurrentLocationGid;
        sessionConfig.PlaygroundToken = config.Session.Playground.Token;
        // ValidUntil is UtcNow plus the default duration plus all end-notification prolongations,
        // in minutes. For example, 30 + 5 * 2 = 40 minutes.
        int endMessageDelay = config.Settings.SessionSettings.ProlongationTime *
                              config.Settings.SessionSettings.EndNotificationCount;
        int mmTime = config.Settings.SessionSettings.DefaultDuration + endMessageDelay;
        sessionConfig.ValidUntil = DateTime.UtcNow.AddMinutes(mmTime);
        var serverIp = LocationService.Agents.Values.FirstOrDefault(a => a.Model.Guid == config.Session.Server.Guid)
            ?.Client.GetIpAddress().Result;
        var argsTmpl = config.Manifest.Artifacts
            .FirstOrDefault(a => a.Name == AgentRole.Client.ToString())
            ?.Args;

        foreach (var h in totalHMDs)
        {
            // Passing the HMD id switches ProvideArgsValues to the native client providers, with a
            // null agent.
            var hmdArgs = ProvideArgsValues(argsTmpl, config.Applications, null, config.Session,
                    config.Application, config.Settings, serverIp, h.HMD)
                .Result;
            sessionConfig.ClientArgsBinding.Add(h.HMD, hmdArgs);
        }

        // client args binding
        foreach (var client in config.ClientAgents)
        {
            var x = ProvideArgsValues(argsTmpl, config.Applications, client.Model, config.Session,
                config.Application, config.Settings, serverIp);
            // Client entries are keyed by the agent Guid string, and HMD entries by the HMD id.
            sessionConfig.ClientArgsBinding.Add(client.Model.Guid.ToString(), x.Result);
        }

        // admin client args binding
        var adminUid = Guid.NewGuid();
        // Without an admin agent, a freshly generated Guid is used as the key, and the admin args
        // are built with a null agent.
        if (config.Session.Admin != null)
        {
            adminUid = config.Session.Admin.Guid;
        }

        // The null-forgiving operator only silences the compiler. A manifest without an Admin
        // artifact throws here, and Launch catches and logs that in its MaMa try block.
        var adminArgsTmpl = config.Manifest.Artifacts
            .FirstOrDefault(a => a.Name == AgentRole.Admin.ToString())!.Args;
        var adminArgs = ProvideArgsValues(adminArgsTmpl, config.Applications, config.Session.Admin,
            config.Session, config.Application, config.Settings, serverIp).Result;
        sessionConfig.ClientArgsBinding.Add(adminUid.ToString(), adminArgs);
        return sessionConfig;
    }

    /// <summary>
    /// Asks the agent to start the artifact and blocks until it answers. The executable path is the
    /// application path, then the build version, then the artifact path; "Game", "1.2" and
    /// "Bin/Client.exe" combine to Game/1.2/Bin/Client.exe. A start at 14:05:09 is sent as
    /// "14-05-09".
    /// </summary>
    private protected Agent.Models.StartProcessResult StartProcessResult(string args,
        AgentWrapper agent,
        ArtifactManifest manifest,
        ArtifactDescription arts,
        Application application,
        List<Application> applications,
        Session session,
        DateTime sessionStart,
        Settings settings)
    {
        var result = agent.Client.StartProcess(new ProcessDescriptor
        {
            Path = Path.Combine(application.Path, session.Build.Description.BuildVersion, arts.Path),
            Args = args,
            Name = arts.Name,
            AppName = manifest.Description.Title,
            AppVersion = manifest.Description.BuildVersion,
            PlaygroundId = session.Playground.Gid,
            PlaygroundName = session.Playground.Name,
            SessionStarted = sessionStart.ToString("HH-mm-ss"),
            SessionType = session.Type.ToString(),
            IsSessionInstance = true,
            UseShellExecute = manifest.Description.UseShellExecute
        }).Result;

        // A null reply is passed back as null. Each caller treats null as its own failure case.
        if (result == null)
        {
            log.Error($"START PROCESS RESULT IN NULL!!!!!!!!!!");
            return result;
        }

        // Errors carried in ErrorText are logged at Information level. The result goes back
        // unchanged, and the caller decides whether it is a failure.
        if (result.ErrorText != null)
        {
            log.Information(result.Error.ToString());
            log.Information(result.ErrorText);
        }

        return result;
    }

    /// <summary>
    /// Wraps the text in a widget message and sends it as a StringMessage through WebSocketService.
    /// </summary>
    private void SendMessage(MessageWidgetType widgetType, string text)
    {
        var message = new Modules.WebSocket.Message(widgetType, text);
        WebSocketService.SendMessage(
            new WebSocketMessage<Modules.WebSocket.Message>()
            {
                Type = MessageType.StringMessage,
                Body = message
            }
        );
    }
    

    /// <summary>
    /// The timer callback hands its work to the thread pool, so the blocking shutdown does not run
    /// on the timer's thread. PlayAudio is honoured only for sessions launched by the hub.
    /// </summary>
    private protected void Session_Timeout(object sender, EventArgs e)
    {
        if (sender is Session session)
        {
            Task.Run(() =>
            {
                using DataContext dataContext = Startup.dataContext;
                OnFinish(session,
                    session.LaunchedByHub,
                    session.LaunchedByHub && dataContext.SettingsItems.FirstOrDefault().Agents.PlayAudio);
                // Set after OnFinish has returned, so it replaces the Finished state OnFinish
                // wrote, and a timed-out session ends as TimeOut.
                session.State = SessionState.TimeOut;
            });
        }
    }

    /// <summary>
    /// Agent-level events are not handled by this behaviour, and calling this throws
    /// NotSupportedException.
    /// </summary>
    public Session OnCrash(Models.Agent agent)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Blocks until every session process has been asked to stop, then marks the session Finished.
    /// The returned view has an empty agent list. Stop failures come back as Error text and do not
    /// throw.
    /// </summary>
    public SessionResult OnFinish(Session session, bool launchHub = false, bool playAudio = false)
    {
        try
        {
            var error = TryCloseSessionProcesses(session, playAudio).Result;

            session.Stopped = DateTime.Now;
            session.State = SessionState.Finished;
            session.StopTimer();
            // Unsubscribing detaches the timeout handler, so a later timer tick cannot finish the
            // session a second time.
            session.Timeout -= Session_Timeout;

            SessionFinished?.Invoke(this, session);
            return new SessionResult
            {
                Session = new Web.Model.Session(session, new List<AgentWrapper>()),
                Error = error
            };
        }
        catch (Exception e)
        {
            log.Error(e.Message);
            return new SessionResult
            {
                Session = new Web.Model.Session(session, new List<AgentWrapper>()),
                Error = e.Message
            };
        }
    }

    /// <summary>
    /// Stops processes in a fixed order: observer, client-server, all clients at once, admin, and
    /// the server last. Each group has its own try, so a failure in one group does not skip the
    /// later ones; its message is appended to the returned text. Each stored descriptor is replaced
    /// by whatever StopProcess returned, which may be null.
    /// </summary>
    private protected virtual async Task<string> TryCloseSessionProcesses(Session session, bool playAudio = false)
    {
        string sessionSessionClosingException = "";

        if (session.Observer != null && session.ObserverProcessDescriptor != null)
        {
            try
            {
                var observer = LocationService.Agents[session.Observer.Guid];
                var observerLocalProcessResult =
                    await observer.Client.StopProcess(session.ObserverProcessDescriptor.GUID.ToString());
                session.ObserverProcessDescriptor = observerLocalProcessResult?.ProcessDescriptor;
                if (observerLocalProcessResult?.Error != Agent.Models.StartProcessResult.Errors.None)
                {
                    log.Information(
                        $"error stopping session observer process: {observerLocalProcessResult.ErrorText}");
                }

                // Refreshes the wrapper's cached game-process list from the agent once the process
                // has stopped.
                observer.Client.CurrentAgentInfo.GameProcesses = observer.Client.AgentInfo().Result.GameProcesses;
            }
            catch (Exception e)
            {
                log.Error(e, "error stopping session observer process");
                sessionSessionClosingException +=
                    e + Environment.NewLine + "error stopping session observer process";
            }
        }

        if (session.ClientServer != null && session.ClientServerProcessDescriptor != null)
        {
            try
            {
                var clientServer = LocationService.Agents[session.ClientServer.Guid];
                var clientServerLocalProcessResult =
                    await clientServer.Client.StopProcess(session.ClientServerProcessDescriptor.GUID.ToString());
                session.ClientServerProcessDescriptor = clientServerLocalProcessResult?.ProcessDescriptor;
                if (clientServerLocalProcessResult?.Error != Agent.Models.StartProcessResult.Errors.None)
                {
                    log.Information(
                        $"error stopping session clientserver process: {clientServerLocalProcessResult.ErrorText}");
                }

                clientServer.Client.CurrentAgentInfo.GameProcesses =
                    clientServer.Client.AgentInfo().Result.GameProcesses;
            }
            catch (Exception e)
            {
                log.Error(e, "error stopping session clientserver process");
                sessionSessionClosingException +=
                    e + Environment.NewLine + "error stopping session clientserver process";
            }
        }

        if (session.Agents?.Count > 0)
        {
            var newClientProcessDescriptors = new Dictionary<Models.Agent, ProcessDescriptor>();

            try
            {
                var tasks = new List<Task<Agent.Models.StartProcessResult>>();
                var stoppedAgents = new List<Models.Agent>();
                var localClientsProcessDescriptorsSink = new Dictionary<Models.Agent, ProcessDescriptor>();
                
                // Clients without a stored descriptor, and clients that are offline, are skipped.
                // The hub transition is still requested before the online check, and that call is
                // not awaited.
                foreach (var agent in session.Agents.Values)
                {
                    var clientAgent = LocationService.Agents[agent.Guid];

                    if (session.ClientProcessDescriptors is not null)
                    {
                        var processDescriptor = session.ClientProcessDescriptors
                            .FirstOrDefault(pd => pd.Key.Guid == agent.Guid).Value;

                        if (processDescriptor == null)
                        {
                            continue;
                        }

                        if (playAudio)
                        {
                            clientAgent.Client.PlayHubTransition();
                        }
                        
                        if (!clientAgent.Client.Online)
                            continue;

                        var clientTask = clientAgent.Client.StopProcess(processDescriptor.GUID.ToString());

                        tasks.Add(clientTask);
                        // stoppedAgents is filled in the same order as tasks, so result[i] from
                        // WhenAll belongs to stoppedAgents[i].
                        stoppedAgents.Add(agent);
                        localClientsProcessDescriptorsSink[agent] = processDescriptor;
                    }
                }

                // If any stop task throws, WhenAll rethrows. The catch below then leaves
                // ClientProcessDescriptors as it was.
                var result = await Task.WhenAll(tasks);

                for (int i = 0; i < result.Length; ++i)
                {
                    var processResult = result[i];
                    var disconectedAgent = stoppedAgents[i];
                    var clientAgentWrapper = LocationService.Agents[disconectedAgent.Guid];

                    if (clientAgentWrapper.Client.Online)
                    {
                        if (processResult != null)
                        {
                            // Only clients that are still online and returned a result are carried
                            // over. Every other client is dropped from the descriptor map assigned
                            // below.
                            newClientProcessDescriptors[clientAgentWrapper.Model] = processResult.ProcessDescriptor;

                            if (processResult.Error != Agent.Models.StartProcessResult.Errors.None)
                            {
                                log.Information($"Error stopping session client {disconectedAgent.Name} process: {processResult.ErrorText}");
                            }
                        }
                    }

                    if (clientAgentWrapper?.Client?.CurrentAgentInfo != null)
                    {
                        var localAgentInfo = await clientAgentWrapper.Client.AgentInfo();

                        if (localAgentInfo?.GameProcesses != null)
                        {
                            // The cached list is updated in place rather than replaced, so holders
                            // of the existing list see the new contents.
                            clientAgentWrapper.Client.CurrentAgentInfo.GameProcesses.Clear();
                            clientAgentWrapper.Client.CurrentAgentInfo.GameProcesses.AddRange(localAgentInfo.GameProcesses);
                        }
                    }
                }

                session.ClientProcessDescriptors = newClientProcessDescriptors;
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to stop one or more client processes");
                sessionSessionClosingException += e.Message + Environment.NewLine + "Error stopping session client processes";
            }
        }

        if (session.Admin != null && session.AdminProcessDescriptor != null)
        {
            try
            {
                var admin = LocationService.Agents[session.Admin.Guid];
                var adminProcessResult = await admin.Client.StopProcess(session.AdminProcessDescriptor.GUID.ToString());
                session.AdminProcessDescriptor = adminProcessResult?.ProcessDescriptor;
                if (adminProcessResult?.Error != Agent.Models.StartProcessResult.Errors.None)
                {
                    log.Information($"error stopping session admin process: {adminProcessResult?.ErrorText}");
                }

                admin.Client.CurrentAgentInfo.GameProcesses = admin.Client.AgentInfo().Result.GameProcesses;
            }
            catch (Exception e)
            {
                log.Error(e, "error stopping session admin process");
                sessionSessionClosingException += e + Environment.NewLine + "error stopping session admin process";
            }
        }

        // The server is stopped last, after its clients and the admin have been shut down.
        try
        {
            if (session.Server != null && session.ServerProcessDescriptor != null)
            {
                var server = LocationService.Agents[session.Server.Guid];
                var serverProcessResult =
                    await server.Client.StopProcess(session.ServerProcessDescriptor.GUID.ToString());
                session.ServerProcessDescriptor = serverProcessResult?.ProcessDescriptor;
                if (serverProcessResult?.Error != Agent.Models.StartProcessResult.Errors.None)
                {
                    log.Information($"error stopping session server process: {serverProcessResult?.ErrorText}");
                }

                server.Client.CurrentAgentInfo.GameProcesses = server.Client.AgentInfo().Result.GameProcesses;
            }
        }
        catch (Exception e)
        {
            log.Error(e, "error stopping session server process");
            sessionSessionClosingException += e + Environment.NewLine + "error stopping session server process";
        }

        return sessionSessionClosingException;
    }

    public Session OnLeave(Models.Agent agent)
    {
        throw new NotSupportedException();
    }

    public Session OnTimeout(Session session)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Allows only one live session per playground. An existing Ready session is canceled and
    /// replaced. An existing Started session that has not stopped is canceled, and then an
    /// exception is thrown. A configuration without an application also cancels the current session
    /// and throws.
    /// </summary>
    public SessionResult Prepare(SessionConfiguration conf)
    {
        var currentSession = GetCurrentSession(conf.PlaygroundId);
        if (currentSession != null)
        {
            if (currentSession?.State == SessionState.Ready)
            {
                CancelSession(currentSession);
            }

            // After a Ready session has been canceled above, its state is Canceled, so this branch
            // cannot also fire for it.
            if (currentSession?.State == SessionState.Started
                && currentSession?.Stopped == null)
            {
                CancelSession(currentSession);
                throw new InvalidOperationException("Session already started");
            }
        }

        if (conf.Application == null)
        {
            if (currentSession != null)
                CancelSession(currentSession);
            throw new Exception($"Cannot find application for build {conf.BuildId}");
        }

        var session = CreateSessionFromConf(conf);
        _sessions.Add(session.Guid, session);

        // The view includes every agent LocationService knows, not only the ones assigned to the
        // session.
        var localAgents = LocationService.Agents.Values.ToList();
        return new SessionResult
        {
            Session = new Web.Model.Session(session, localAgents),
            Error = null
        };
    }

    /// <summary>
    /// Each single-agent role takes the first agent in conf.Agents that has that role, so one agent
    /// can fill several slots. Client agents are numbered from 1 in conf order, so three clients
    /// get keys 1, 2, 3.
    /// </summary>
    private Session CreateSessionFromConf(SessionConfiguration conf)
    {
        using DataContext dataContext = Startup.dataContext;
        var server = conf.Agents.Where(a => a.Roles.Contains(AgentRole.Server)).FirstOrDefault();
        var admin = conf.Agents.Where(a => a.Roles.Contains(AgentRole.Admin)).FirstOrDefault();
        var observer = conf.Agents.Where(a => a.Roles.Contains(AgentRole.Observer)).FirstOrDefault();
        var clientServer = conf.Agents.Where(a => a.Roles.Contains(AgentRole.ClientServer)).FirstOrDefault();
        var clients = conf.Agents.Where(a => a.Roles.Contains(AgentRole.Client))
            .Select((a, i) => new KeyValuePair<int, Models.Agent>(i + 1, a))
            .ToDictionary(p => p.Key, p => p.Value);

        Session session = new Session
        {
            Gid = 0,
            Guid = System.Guid.NewGuid(),
            Id = 0,
            Playground = conf.Playground,
            Build = conf.Build,
            Server = server,
            App = conf.Application,
            Admin = admin,
            Observer = observer,
            ClientServer = clientServer,
            Agents = clients,
            Type = conf.Type,
            ScheduleItem = conf.ScheduleItem,
            InitialLaunch = conf.InitialLaunch,
            Language = conf.Language,
            TrackingType = conf.TType,
            EndNotificationCount = dataContext.SettingsItems.FirstOrDefault().SessionSettings.EndNotificationCount,
            Configuration = conf,
            AnchorPreset = conf.AnchorPreset,
            SessionConfigPath = conf.SessionConfigPath
        };

        return session;
    }

    public Session Start(Models.Agent agent)
    {
        throw new NotSupportedException();
    }

    public Session Stop(Models.Agent agent)
    {
        throw new NotSupportedException();
    }

    public Session Get(Guid guid)
    {
        // Returns null for an unknown Guid instead of throwing.
        return _sessions.ContainsKey(guid) ? _sessions[guid] : null;
    }

    public Session GetCurrentSession(int playgroundGid)
    {
        // Only Ready or Started sessions count. The first match in dictionary enumeration order is
        // returned.
        var session = _sessions
            .Values
            .FirstOrDefault(s => s.Playground.Gid == playgroundGid &&
                                 (s.State == SessionState.Ready || s.State == SessionState.Started));
        return session;
    }

    /// <summary>
    /// Arms the timer only when AutoCloseSession is on and the session is in show or test mode. The
    /// default duration is in minutes, so 30 becomes 1,800,000 ms. Session_Timeout then finishes
    /// the session.
    /// </summary>
    public void StartSessionTimer(Session session)
    {
        using DataContext dataContext = Startup.dataContext;
        var autoClose = dataContext.SettingsItems.AsNoTracking().FirstOrDefault().SessionSettings.AutoCloseSession;
        var gameMode = session.Type == SessionType.ShowMode || session.Type == SessionType.TestMode;
        if (autoClose && gameMode)
        {
            session.StartTimer(dataContext.SettingsItems.FirstOrDefault().SessionSettings.DefaultDuration * 60 * 1000);
            session.Timeout += Session_Timeout;
        }
    }

    public void SetCurrentSession(Session session)
    {
        // Inserts or overwrites by Guid, with no playground uniqueness check.
        _sessions[session.Guid] = session;
    }

    public List<Session> List()
    {
        return _sessions.Values.ToList();
    }

    /// <summary>
    /// Asks each agent to restart its process, in the order clients, admin, server, and stores the
    /// returned descriptor. Each restart has its own try, so one failure does not stop the others.
    /// The session is returned whatever happened.
    /// </summary>
    public virtual Session OnRestart(Session session)
    {
        string actionException = string.Empty;
        var localAgents = LocationService.Agents.Values.ToList();

        if (session.Agents is not null)
        {
            foreach (var agent in session.Agents.Values)
            {
                try
                {
                    var wrapper = LocationService.Agents[agent.Guid];
                    // The descriptor is looked up by the agent key. A client without a descriptor
                    // throws KeyNotFoundException, which is handled in this client's catch.
                    var processDescriptor = session.ClientProcessDescriptors[agent];
                    var startProcessResult = wrapper.Client.RestartProcess(processDescriptor.GUID.ToString()).Result;
                    session.ClientProcessDescriptors[wrapper.Model] = startProcessResult.ProcessDescriptor;
                    if (startProcessResult.Error != Agent.Models.StartProcessResult.Errors.None)
                    {
                        log.Information(
                            $"error restarting client {wrapper.Model.Name} process, {startProcessResult.ErrorText}");
                        actionException +=
                            $"error restarting client {wrapper.Model.Name} process, {startProcessResult.ErrorText} \r\n";
                    }
                }
                catch (Exception e)
                {
                    log.Information("error restarting client process, " + e.Message);
                    actionException += "error restarting client process, " + e.Message + " \r\n";
                }
            }
        }

        if (session.Admin != null)
        {
            try
            {
                var wrapper = LocationService.Agents[session.Admin.Guid];
                var startProcessResult = wrapper.Client.RestartProcess(session.AdminProcessDescriptor.GUID.ToString()).Result;
                session.AdminProcessDescriptor = startProcessResult.ProcessDescriptor;

                if (startProcessResult.Error != Agent.Models.StartProcessResult.Errors.None)
                {
                    actionException += $"Error restarting admin process: {startProcessResult.ErrorText} \r\n";
                    log.Information($"Error restarting admin process: {startProcessResult.ErrorText}");
                }
            }
            catch (Exception e)
            {
                log.Information("error restarting admin process, " + e.Message);
                actionException += "error restarting admin process, " + e.Message + " \r\n";
            }
        }

        try
        {
            if (session.Server != null)
            {
                var wrapper = LocationService.Agents[session.Server.Guid];
                var startProcess = wrapper.Client.RestartProcess(session.ServerProcessDescriptor.GUID.ToString()).Result;
                session.ServerProcessDescriptor = startProcess.ProcessDescriptor;
            }
        }
        catch (Exception e)
        {
            log.Information($"error restarting server process, {e.Message}");
            actionException += $"error restarting server process, {e.Message} \r\n";
        }

        return session;
    }

    /// <summary>
    /// Fills the placeholders in an artifact's argument template. A null or empty template is
    /// returned as it is.
    /// </summary>
    private async Task<string> ProvideArgsValues(
        string args,
        List<Application> apps,
        Models.Agent agent,
        Session session,
        Application application,
        Settings settings,
        string serverIp,
        string hmdUid = "")
    {
        if (string.IsNullOrEmpty(args))
            return args;

        var currentLocationGid = Startup.CurrentLocationGid;

        using DataContext dataContext = Startup.dataContext;
        
        // The shared providers read session, application, settings and location data.
        List<IVariableValueProvider> providerList = new List<IVariableValueProvider>
        {
            new AppLanguageValueProvider(session),
            new GamesListValueProvider(apps, session),
            new TrackingTypeValueProvider(session.TrackingType),
            new FalUrlValueProvider(session),
            new NewPlayersValueProvider(session),
            new MaxPlayersValueProvider(application),
            new PlaygroundTypeValueProvider(session.Playground),
            new StatisticsServiceUrlValueProvider(session, settings.GameStatisticsSettings, _appConfigService),
            new StatisticsServiceTokenValueProvider(settings.GameStatisticsSettings),
            new ZeroPoseValueProvider(session.TrackingType, settings),
            new PlayersCountValueProvider(session),
            new ServerIpValueProvider(session, serverIp, settings),
            new PlaygroundIdValueProvider(session),
            new SessionIdValueProvider(session),
            new SessionGUIDValueProvider(session),
            new LocationIdValueProvider(dataContext.Locations.FirstOrDefault(l => l.Gid == currentLocationGid)),
            new HubServerIpValueProvider(session, settings),
            new PlgTokenValueProvider(session),
            new GameIdValueProvider(session.App),
            new SessionAnchorPresetValueProvider(session),
            new SessionConfigPathValueProvider(session),
            new GameConfigDirectoryValueProvider(session)
        }; 

        // With an HMD id, the native client providers identify the client. Without one, the
        // agent-based providers are used, and agent may be null in that case, as for the admin
        // binding.
        if (hmdUid != string.Empty)
        {
            providerList.Add(new NativeClientIdValueProvider(hmdUid));
            providerList.Add(new NativeClientNameValueProvider(hmdUid));
            providerList.Add(new NativeTeamIdProvider(hmdUid));
        }
        else
        {
            providerList.Add(new LongClientIdValueProvider(session, agent));
            providerList.Add(new AgentTrackersValueProvider(agent, session));
            providerList.Add(new ClientIdValueProvider(session, agent));
            providerList.Add(new MaMaIdValueProvider(session, agent));
            providerList.Add(new ClientNameValueProvider(agent));
            providerList.Add(new TeamIdValueProvider(agent));
            providerList.Add(new TalmetiaGlobalConfigProvider(agent));
        }
            
        // Substitution runs in list order, and each provider replaces every occurrence of its
        // variable. If a provider's variable is V and its value is 10, each V in args becomes 10.
        // A value that contains a later provider's variable is replaced again by that provider.
        foreach (var provider in providerList)
        {
            var variable = provider.GetVariable();
            var value = await provider.GetValue();
            args = args.Replace(variable, value);
        }

        return args;
    }

    /// <summary>
    /// Отменяет сессию
    /// </summary>
    /// <returns>Сессия или null, если процессы сессии закрыть не удалось</returns>
    public Session CancelSession(Session session)
    {
        // State and stop time are set before any process is closed, so the session stops counting
        // as current even if closing fails.
        session.State = SessionState.Canceled;
        session.Stopped = DateTime.Now;

        try
        {
            TryCloseSessionProcesses(session).Wait();
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e.Message);
            // The documented null return happens only when closing throws out of
            // TryCloseSessionProcesses. Failures that it catches per group do not produce null.
            session = null;
        }

        return session;
    }
}
