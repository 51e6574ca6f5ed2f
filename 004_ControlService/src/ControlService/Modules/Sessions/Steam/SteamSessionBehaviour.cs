/*
 * Launches a game session from a registry manifest and starts it on the client agents. Launch
 * finds the manifest matching the application and the session's build version. It records the
 * game's process name and wildcard path on the session, raises SessionStarted, launches the
 * clients and then starts the session timer. Launch stores its SessionLaunchingConfig in _conf,
 * which LaunchAgentClients reuses when called without a config, so a Launch must come first.
 * OnRestart uses the recorded name and path to restart the game on each session agent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Models.Apps.Builds;
using ControlService.Models.Builds;
using ControlService.Models.Settings;
using ControlService.Modules.Location;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions.Talmetia;
using ControlService.Web.Model;
using Serilog;
using Agent.Models;
using Session = ControlService.Models.Session;

namespace ControlService.Modules.Sessions.Steam
{
    public class SteamSessionBehaviour : TalmetiaSessionBehaviour
    {
        private readonly RegistryService _registryService;
        private readonly ILogger log = Serilog.Log.ForContext(typeof(SteamSessionBehaviour)).ForContext("Location", Startup.CurrentLocationGid);
        /// <summary>
        /// Launch sets this and LaunchAgentClients reads it, so each Launch replaces the config
        /// used by later calls that pass no config.
        /// </summary>
        private SessionLaunchingConfig _conf;
        public SteamSessionBehaviour(RegistryService registryService, AppConfigService appConfigService) : base(registryService, appConfigService)
        {
            _registryService = registryService;
        }

        public override event EventHandler<Session> SessionStarted;

        public override SessionResult Launch(Session session, Application application, CancellationToken token, bool stopPlayingAudio = false, bool runServer = true, bool runAdmin = true)
        {
            using var dataContext = Startup.dataContext;

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var ret = string.Empty;

            var clientAgentsWrappers =
                LocationService.Agents.Values.ToList();
            // A session agent that LocationService does not know becomes a null entry here, and
            // that null is passed on unchanged to LaunchAgentClient.
            var sessionClientAgents =
                session.Agents.Values.Select(a =>
                    LocationService.Agents.ContainsKey(a.Guid)
                        ? LocationService.Agents[a.Guid]
                        : null).ToList();

            // Takes the first settings row, or null when the table is empty.
            var settings = dataContext.SettingsItems.FirstOrDefault();

            try
            {
                var sessionStart = DateTime.Now;
                var applications = dataContext.Applications.ToList();
                // A manifest matches only when both the application Gid and the session's build
                // version match. If none matches, the method returns an error result with a null
                // Session, and SessionStarted is never raised.
                var manifest =
                    RegistryService.ManifestList.Where(m => m.Description.Aid == application.Gid 
                                                            && m.Description.BuildVersion == session.Build.Description.BuildVersion).FirstOrDefault();
                if(manifest == null)
                {
                    log.Error("Missing manifest " +session.Build.Description.BuildVersion );
                    return new SessionResult()
                    {
                        Session = null,
                        Error = "Missing manifest " + session.Build.Description.BuildVersion
                    };
                }
                log.Information("Manifest "+session.Build.Description.BuildVersion+" found");
                // Only the first artifact is used, and its Path gives the executable.
                var artifactDescription = manifest.Artifacts.FirstOrDefault();
                var exeFileName = artifactDescription.Path;
                // The asterisks are kept literally as wildcards. For example, Path "C:\Games\",
                // version "1.2" and artifact "Bin\Game.exe" give "C:\Games\*1.2*Bin\Game.exe".
                var processPath = application.Path +"*"+manifest.Description.BuildVersion+"*" +exeFileName;
                // From the same example, the process name becomes "Game", which OnRestart passes
                // to the agent along with the wildcard path.
                exeFileName = Path.GetFileNameWithoutExtension(exeFileName);
                session.ExecutedSteamGameProcess = exeFileName;
                session.ExecutedSteamGamePath = processPath;
                session.CanStream = manifest.Description.CanStream;
                log.Information(session.Build.Description.BuildVersion+" can be streamed");
                // Subscribers receive the session before any client process is started.
                SessionStarted.Invoke(this,session);
                _conf = new SessionLaunchingConfig()
                { 
                    Manifest = manifest,
                    Session = session,
                    Application = application,
                    Settings = settings,
                    SessionStart = sessionStart,
                    Error = null,
                    Token = token,
                    ClientAgents = sessionClientAgents,
                    StopPlayngAudio =stopPlayingAudio,
                    RunServer = runServer,
                    RunAdmin = runAdmin
                };
                try
                {
                    // This blocks until every client launch finishes. An exception from it becomes
                    // the error text, but the session is still marked started below.
                    ret = LaunchAgentClients(_conf).Result;
                }
                catch (Exception e)
                {
                    ret = e.ToString();
                    log.Error(ret);
                }

                // The session counts as started even when ret holds client errors.
                session.Started = sessionStart;
                session.State = SessionState.Started;
                StartSessionTimer(session);

                return new SessionResult()
                {
                    Session = new Web.Model.Session(session,clientAgentsWrappers),
                    Error = ret
                };

            }
            catch (Exception e)
            {
                // The outer catch reports only the exception message, with the session as it stood
                // at the failure.
                log.Error(e,"Starting session");
                return new SessionResult()
                {
                    Session = new Web.Model.Session(session, clientAgentsWrappers),
                    Error = e.Message
                };
            }
            finally
            {
                stopWatch.Stop();
            }
        }
        public override Models.Session OnRestart(Session session)
        {
            string error = string.Empty;
            var agentsList =
                LocationService.Agents.Values.ToList();
            if (session.Agents != null)
            {
                foreach (var agent in session.Agents.Values)
                {
                    try
                    {
                        // The indexer throws for an unknown Guid. That exception is caught per
                        // agent, so the remaining agents are still tried.
                        var agentWrapper = LocationService.Agents[agent.Guid];

                        // Uses the process name and wildcard path stored by Launch, so a restart
                        // without a prior Launch passes whatever those properties hold.
                        var startProcessResult = agentWrapper.Client.RestartProcessByName(session.ExecutedSteamGameProcess,session.ExecutedSteamGamePath).Result;
                        if (startProcessResult.Error != Agent.Models.StartProcessResult.Errors.None)
                        {
                            log.Information("error restarting client process, " + startProcessResult.ErrorText);
                            error = error + ("error restarting client process, " + startProcessResult.ErrorText + " \r\n");
                        }
                    }
                    catch (Exception e)
                    {
                        log.Information(("error restarting client process, "+ e.Message));
                        error = error +("error restarting client process, " + e.Message + " \r\n");
                    }
                }
            }

            return session;

        }

        /// <summary>
        /// When a config is given it replaces _conf; otherwise the config from the last Launch is
        /// used. LaunchAgentClient still receives the config argument itself, which may be null.
        /// </summary>
        public override async Task<string> LaunchAgentClients(SessionLaunchingConfig config = null, string serverIp = "")
        {
            var error = string.Empty;

            if (config != null) _conf = config;

            // In parallel mode each client launches in its own task, and WaitAll blocks until all
            // tasks finish.
            if (_conf.Manifest.Description.ParralelClientsLaunching)
            {
                var tasks = new List<Task>();

                foreach (var clientAgent in _conf.ClientAgents)
                {
                    tasks.Add(Task.Run
                        (async ()=>error = error + await LaunchAgentClient(clientAgent, config)));
                }

                Task.WaitAll(tasks.ToArray());
            }
            else
            {
                foreach (var clientAgent in _conf.ClientAgents)
                {
                    var err = error;
                    error = err + await LaunchAgentClient(clientAgent, config);
                    // In sequential mode the client-artifact AfterDelay rule sets the pause in
                    // seconds after each client, including the last. For example, Value 5 waits
                    // 5000 ms, and with no rule there is no wait.
                    var delay = _conf.Manifest.Rules.Where(r => r.Artifact == AgentRole.Client.ToString()
                    && r.Type == ManifestRuleType.AfterDelay).FirstOrDefault()?.Value ?? 0;
                    await Task.Delay(delay*1000);
                }
            }
            // Returns the concatenated client error texts.
            return error;
        }
    }
   

}
