/*
 * Tests sessions and agents of the running service against stub agent and headset programs on
 * loopback ports. AddAgent, CityZ and Configuration build the setup that the session tests share.
 * AddAgent registers an agent for a playground. CityZ writes a tracking ini and registers a build
 * manifest for the CityZ application, and Configuration assembles a session request from both. A
 * session test then waits for its agent to come online and calls Prepare, Launch and Finish on
 * SessionService in that order. Between those calls it inspects the agent stub's processes, the
 * cloud booking, the saved sessions and the session history. Each test deletes its agent in
 * finally, since the service is shared by the collection.
 */
using ControlService.Models;
using ControlService.Models.Apps.Builds;
using ControlService.Models.Builds;
using ControlService.Modules.Location;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using Newtonsoft.Json.Linq;
using Stubs.Agent;
using Stubs.Headset;
using Xunit;
using SessionType = Talmetia.Model.SessionType;

namespace ControlService.Tests.Sessions;

using Agent = ControlService.Models.Agent;

[Collection(nameof(RunningService))]
public class SessionsTests
{
    /// <summary>
    /// Creates an agent through LocationService and gives it the port where its stub listens, its
    /// roles and a single playground. It saves the agent with UpdateAgent and asserts that the
    /// update succeeded.
    /// </summary>
    internal static Agent AddAgent(int port, int playgroundGid, params string[] roles)
    {
        var locations = ServiceHost.Get<LocationService>();
        var agent = locations.CreateAgent();
        agent.Name = "PC " + port;
        agent.Port = port;
        agent.Roles = roles.ToList();
        agent.PlaygroundGids = new HashSet<int> { playgroundGid };
        Assert.True(locations.UpdateAgent(agent));
        return agent;
    }

    /// <summary>
    /// Writes a Tracking.ini for the app under the configured tracking ini folder. It then
    /// registers a manifest with one artifact per name, each launched as name.exe. Each artifact
    /// gets a Priority rule equal to its index and an AfterDelay rule of 0. For the names Server
    /// and Client, Server gets priority 0 and Client gets priority 1.
    /// </summary>
    internal static Application CityZ(int buildGid, params string[] artifacts)
    {
        using var db = Startup.dataContext;
        var app = db.Applications.Single(a => a.Path == "CityZ");
        var iniFolder = Path.Combine(db.SettingsItems.First().TrackingIniDirectory, app.Path);
        Directory.CreateDirectory(iniFolder);
        File.WriteAllText(Path.Combine(iniFolder, "Tracking.ini"), "[Tracking]\nHmd=1\n");
        ServiceHost.Get<RegistryService>().AddManifest(new ArtifactManifest
        {
            Description = new ManifestDescription { Gid = buildGid, Aid = app.Gid, Title = app.Title, BuildVersion = "1.0." + buildGid, ManifestVersion = 5 },
            Artifacts = artifacts.Select(a => new ArtifactDescription { Name = a, Path = a + ".exe", Args = "-session=($SessionGuid)" }).ToHashSet(),
            Rules = artifacts.SelectMany((a, i) => new[]
            {
                new ManifestRule { Type = ManifestRuleType.Priority, Artifact = a, Value = i },
                new ManifestRule { Type = ManifestRuleType.AfterDelay, Artifact = a, Value = 0 }
            }).ToHashSet()
        });
        return app;
    }

    /// <summary>
    /// Builds a show mode session on one agent with the first language and one headset with two
    /// controllers, tracking type Hmd_2Controller.
    /// </summary>
    internal static SessionConfiguration Configuration(int playgroundGid, int buildGid, Application app, Agent agent) => new()
    {
        PlaygroundId = playgroundGid,
        BuildId = buildGid,
        AppId = app.Id,
        Agents = new List<Agent> { agent },
        Type = SessionType.ShowMode,
        Language = Language.Languages[0],
        TType = TrackingType.Hmd_2Controller
    };

    [Fact]
    public async Task An_agent_at_the_stand_in_goes_online_and_receives_its_settings()
    {
        await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        var agent = AddAgent(port, 11, AgentRole.Client);
        try
        {
            await Operator.WaitFor(() => LocationService.Agents[agent.Guid].Client.Online);
            // The agent stub serves at /settings the settings it received from the service.
            var given = JObject.Parse(await new HttpClient().GetStringAsync($"http://127.0.0.1:{port}/settings"));
            Assert.Equal("hall-a-token", (string)given["TalmetiaGlobalSettings"]!["token"]);
            Assert.Equal(agent.Guid.ToString(), (string)given["TalmetiaGlobalSettings"]!["hmd_uuid"]);
            Assert.NotNull(given["Settings"]!["BuildsPaths"]);
            Assert.True(ServiceHost.Get<LocationService>().LoadAllAgents().Single(a => a.Guid == agent.Guid).Online);
        }
        finally
        {
            ServiceHost.Get<LocationService>().DeleteAgent(agent.Guid);
        }
    }

    [Fact]
    public async Task A_launched_session_runs_on_the_agent_is_booked_in_the_cloud_and_finishing_it_stops_and_logs_it()
    {
        await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        var agent = AddAgent(port, 11, AgentRole.Server, AgentRole.Client);
        var sessions = ServiceHost.Get<SessionService>();
        try
        {
            var client = LocationService.Agents[agent.Guid].Client;
            await Operator.WaitFor(() => client.Online);
            var app = CityZ(9001, AgentRole.Server, AgentRole.Client);

            var prepared = sessions.Prepare(Configuration(11, 9001, app, agent));
            Assert.Null(prepared.Error);
            var guid = prepared.Session.Guid;
            // A prepared session becomes the current session of its playground.
            Assert.Same(sessions.GetSession(guid), sessions.GetCurrentSession(11));

            var launched = sessions.Launch(guid);
            // Launch reports success with an empty error, whereas Prepare reports it with a null
            // one.
            Assert.Equal("", launched.Error);
            var session = sessions.GetSession(guid);
            Assert.Equal(SessionState.Started, session.State);
            var processes = (await client.AgentInfo()).GameProcesses;
            // The names are sorted, so the check does not depend on which process started first.
            Assert.Equal(new[] { "Client", "Server" }, processes.Select(p => p.Name).Order());
            Assert.All(processes, p => Assert.Equal($"-session={guid}", p.Args));

            // Booking in the cloud and saving the session happen after Launch returns, so the test
            // polls until both are visible.
            await Operator.WaitFor(() =>
            {
                using var db = Startup.dataContext;
                return session.BookingSession != null && db.SavedSessions.Any(s => s.SessionGuid == guid);
            });
            Assert.Equal(guid, session.BookingSession.Id);
            Assert.Equal(1, session.BookingSession.PlayersCount);
            // The backup copy restores the session in its started state while it runs.
            Assert.Equal(SessionState.Started, BackupSessionService.RestoreSessions().Single(s => s.SessionGuid == guid).SessionState);

            var finished = sessions.Finish(guid);
            Assert.Equal("", finished.Error);
            Assert.Equal(SessionState.Finished, session.State);
            Assert.Empty((await client.AgentInfo()).GameProcesses);
            Assert.Null(sessions.GetCurrentSession(11));
            using (var db = Startup.dataContext)
            {
                // The history keeps the build version from the manifest, "1.0." followed by the
                // build gid 9001.
                Assert.Equal("1.0.9001", db.SessionHistory.Single(h => h.Guid == guid).BuildVersion);
                // After Finish, no saved copy of this session may remain in the Started state.
                Assert.DoesNotContain(db.SavedSessions, s => s.SessionGuid == guid && s.SessionState == SessionState.Started);
            }
        }
        finally
        {
            ServiceHost.Get<LocationService>().DeleteAgent(agent.Guid);
        }
    }

    [Fact]
    public async Task A_build_whose_manifest_has_no_after_delay_rules_launches_its_server_and_clients()
    {
        await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        var agent = AddAgent(port, 12, AgentRole.Server, AgentRole.Client);
        var sessions = ServiceHost.Get<SessionService>();
        try
        {
            await Operator.WaitFor(() => LocationService.Agents[agent.Guid].Client.Online);
            var app = CityZ(9003, AgentRole.Server, AgentRole.Client);
            // The rules are removed from the manifest already held in
            // RegistryService.ManifestList, so this launch sees no AfterDelay rules.
            RegistryService.ManifestList.Single(m => m.Description.Gid == 9003).Rules.RemoveWhere(r => r.Type == ManifestRuleType.AfterDelay);
            var prepared = sessions.Prepare(Configuration(12, 9003, app, agent));

            var launched = sessions.Launch(prepared.Session.Guid);
            Assert.Equal("", launched.Error);
            Assert.Equal(new[] { "Client", "Server" }, (await LocationService.Agents[agent.Guid].Client.AgentInfo()).GameProcesses.Select(p => p.Name).Order());
            sessions.Finish(prepared.Session.Guid);
        }
        finally
        {
            ServiceHost.Get<LocationService>().DeleteAgent(agent.Guid);
        }
    }

    [Fact]
    public async Task A_launch_on_an_offline_agent_fails_with_the_behaviours_error()
    {
        await Operator.LogIn();
        // With zero retries and zero seconds between them, requests to the agent, which has no
        // stub running, fail at once.
        AgentClient.AgentClient.SetRequestOptions(0, 0);
        var agent = AddAgent(RunningService.FreePort(), 12, AgentRole.Server);
        var sessions = ServiceHost.Get<SessionService>();
        try
        {
            var app = CityZ(9002, AgentRole.Server);
            var prepared = sessions.Prepare(Configuration(12, 9002, app, agent));

            var launched = sessions.Launch(prepared.Session.Guid);
            // The expected text is the exact error that the launch reports for an agent that gave
            // no StartProcessResult.
            Assert.Equal($"Cannot start {agent.Name} process, Error: unknown, StartProcessResult is null", launched.Error);
            // Finishing the failed session keeps it from staying the current session of playground
            // 12.
            sessions.Finish(prepared.Session.Guid);
        }
        finally
        {
            ServiceHost.Get<LocationService>().DeleteAgent(agent.Guid);
            using var db = Startup.dataContext;
            var settings = db.SettingsItems.First();
            // Restores the retry settings from the database, so later tests talk to agents with
            // their usual retries.
            AgentClient.AgentClient.SetRequestOptions(settings.AgentClientRequestRetryCount, settings.AgentClientSecondsBtwRequestRetry);
        }
    }

    /// <summary>
    /// This test does not log in; it only needs the agent's headset settings to point at the
    /// headset stub on loopback.
    /// </summary>
    [Fact]
    public async Task An_agents_headset_reports_its_battery_and_packages_and_starts_a_package()
    {
        var port = RunningService.FreePort();
        var headsetService = HeadsetService.Start(port, new HeadsetDevice());
        var locations = ServiceHost.Get<LocationService>();
        var agent = locations.CreateAgent();
        agent.Oculus.UseOculusQuest = true;
        agent.Oculus.Helmet1.OculusQuestIp = "127.0.0.1";
        agent.Oculus.Helmet1.OculusQuestPort = port;
        locations.UpdateAgent(agent);
        try
        {
            var wrapper = LocationService.Agents[agent.Guid];
            // Battery and package details arrive once the service has read the headset, so the
            // test waits for the software info first.
            await Operator.WaitFor(() => wrapper.CurrentOculus.OculusSoftwareInfo != null);
            var state = wrapper.ToAgentState();
            Assert.Equal(87f, state.OculusBattery);
            Assert.Contains(state.OculusSoftwareInfo.InstalledPackages, p => p.Name == "com.talmetia.arena" && p.Version == "2.3");

            // The package is inactive until StartPackageOculus is called, which makes the later
            // true result come from that call.
            Assert.False(await wrapper.IsPackageActive("com.talmetia.arena"));
            Assert.NotNull(await wrapper.StartPackageOculus("com.talmetia.arena"));
            Assert.True(await wrapper.IsPackageActive("com.talmetia.arena"));
        }
        finally
        {
            locations.DeleteAgent(agent.Guid);
            await headsetService.ShutdownAsync();
        }
    }
}
