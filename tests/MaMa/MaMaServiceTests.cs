/*
 * Exercises matchmaking through the running service: a matchmaking stub sends commands to the
 * service, which starts or finishes sessions on an agent stub and posts game states back to the
 * stub. Most tests run inside WithServerAgent, which points the location's Server agent at a fresh
 * agent stub and waits for it to come online and for the registry's builds to reload. It then
 * restores the agent's port and roles afterwards. DefaultCityZ runs after that reload, marking the
 * test's build as default. The last test checks the local MM route's launch parameters and token
 * checks instead.
 */
using ControlService.Models;
using ControlService.Modules;
using ControlService.Modules.Location;
using ControlService.Modules.MaMa;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using ControlService.Tests.Sessions;
using MaMa.Model;
using Newtonsoft.Json.Linq;
using Stubs.Agent;
using Stubs.MaMa;
using Xunit;

namespace ControlService.Tests.MaMa;

using Agent = ControlService.Models.Agent;

/// <summary>
/// Matchmaking in the running service: commands that the matchmaking stand-in (on <see cref="RunningService.MaMaPort"/>,
/// where the service's MaMa settings point) sends over the broker of .ci/run, the game states the service posts back to
/// it, and the local MM service's launch parameters. The service is a server location with the local MM service on.
/// </summary>
[Collection(nameof(RunningService))]
public class MaMaServiceTests
{
    /// <summary>
    /// Touches RunningService.Http before starting the matchmaking stub, then returns a client for
    /// the stub's port; the Lazy starts the stub once for all tests.
    /// </summary>
    private static readonly Lazy<HttpClient> mama = new(() =>
    {
        _ = RunningService.Http;
        MaMaStub.Start(RunningService.MaMaPort);
        return new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{RunningService.MaMaPort}/") };
    });

    /// <summary>
    /// The matchmaking server sends a command to the queue of the location the service started with.
    /// </summary>
    private static async Task Send(object command) =>
        (await mama.Value.PostAsync($"send/{RunningService.LocationGidAtStart}", Operator.Json(command))).EnsureSuccessStatusCode();

    /// <summary>
    /// Reads every command the stub has received and keeps the states of gameState commands for
    /// this sid at the current location.
    /// </summary>
    private static async Task<List<string>> PostedStates(int sid) =>
        JArray.Parse(await mama.Value.GetStringAsync("commands"))
            .Where(c => (string)c["cmd"] == "gameState" && (int)c["sid"] == sid && (int)c["lid"] == Startup.CurrentLocationGid)
            .Select(c => (string)c["state"]).ToList();

    /// <summary>
    /// City Z's default build, with a server, a client and an admin.
    /// </summary>
    private static Application DefaultCityZ(int buildGid)
    {
        // Builds the application with server, client and admin roles, then marks its manifest as
        // default and saves it through UpdateBuild.
        var app = SessionsTests.CityZ(buildGid, AgentRole.Server, AgentRole.Client, AgentRole.Admin);
        var build = RegistryService.ManifestList.Single(m => m.Description.Gid == buildGid);
        build.Description.IsDefault = true;
        ServiceHost.Get<RegistryService>().UpdateBuild(build);
        return app;
    }

    /// <summary>
    /// Runs a test with the location's "Server" agent at an agent stand-in (with more roles when given), online.
    /// </summary>
    private static async Task WithServerAgent(Func<Agent, Task> test, params string[] moreRoles)
    {
        await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        var locations = ServiceHost.Get<LocationService>();
        // Reuses the single existing agent named Server; Single throws if there is none or more
        // than one.
        var server = LocationService.Agents.Values.Single(a => a.Model.Name == "Server").Model;
        server.Port = port;
        server.Roles.AddRange(moreRoles);
        // The updated server agent's first installed versions reload the registry's builds: the test's build is added after that.
        var registry = ServiceHost.Get<RegistryService>();
        // The handler is attached before UpdateAgent, so a reload raised during that update is not
        // missed.
        var buildsReloaded = new TaskCompletionSource();
        EventHandler onBuildsInit = (_, _) => buildsReloaded.TrySetResult();
        registry.BuildsInit += onBuildsInit;
        locations.UpdateAgent(server);
        try
        {
            await Operator.WaitFor(() => LocationService.Agents[server.Guid].Client.Online);
            // Waits at most 30 seconds for the reload; WaitAsync throws a TimeoutException after
            // that.
            await buildsReloaded.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await test(server);
        }
        finally
        {
            registry.BuildsInit -= onBuildsInit;
            // Puts the agent back on port 8080, removes the added roles and saves it again.
            server.Port = 8080;
            server.Roles.RemoveAll(moreRoles.Contains);
            locations.UpdateAgent(server);
        }
    }

    [Fact]
    public Task A_start_game_command_starts_a_server_session_on_the_server_agent_and_game_finished_ends_it() => WithServerAgent(async server =>
    {
        var client = LocationService.Agents[server.Guid].Client;
        var sessions = ServiceHost.Get<SessionService>();
        DefaultCityZ(9201);

        await Send(new { cmd = "startGame", sid = 7, game = "CityZ", players = 2 });
        // ServerSession can be null until the command has been handled, so the null-conditional is
        // needed.
        await Operator.WaitFor(() => sessions.ServerSession?.Sid == 7 && sessions.ServerSession.State == SessionState.Started);
        Assert.Contains("Server", (await client.AgentInfo()).GameProcesses.Select(p => p.Name));
        await Operator.WaitFor(() => PostedStates(7).Result.Contains("starting"));
        // Sorts the states before comparing, so the order in which they were posted does not
        // matter.
        Assert.Equal(new[] { "started", "starting", "tshot_game" }, (await PostedStates(7)).Order());

        await Send(new { cmd = "gameFinished", sid = 7 });
        await Operator.WaitFor(() => sessions.ServerSession.State == SessionState.Finished);
        // Finishing stops the server's game process on the agent stub.
        Assert.Empty((await client.AgentInfo()).GameProcesses);
        await Operator.WaitFor(() => PostedStates(7).Result.Contains("finished"));
    });

    [Fact]
    public Task A_server_session_restored_at_a_new_start_is_still_the_matchmaking_servers_and_game_finished_ends_it() => WithServerAgent(async server =>
    {
        var sessions = ServiceHost.Get<SessionService>();
        DefaultCityZ(9203);
        await Send(new { cmd = "startGame", sid = 8, game = "CityZ", players = 2 });
        try
        {
            await Operator.WaitFor(() =>
            {
                using var db = Startup.dataContext;
                // Waits until the session is also saved, so a new SessionService can restore it.
                return sessions.ServerSession?.Sid == 8 && db.SavedSessions.Any(s => s.SessionGuid == sessions.ServerSession.Guid);
            });

            // The sessions as the next start restores them.
            var restarted = new SessionService(ServiceHost.Get<RegistryService>(), ServiceHost.Get<AppConfigService>(), ServiceHost.Get<SessionHistoryService>());
            // A second SessionService over the same registry, config and history services restores
            // the saved sessions, as the next start would.
            restarted.RestoreSessions();
            Assert.Equal(sessions.ServerSession.Guid, restarted.ServerSession?.Guid);
            // A MaMaService built on the restored sessions handles gameFinished for sid 8, which
            // must finish the restored server session.
            new MaMaService(restarted, ServiceHost.Get<RegistryService>(), ServiceHost.Get<MMSessionService.MMSessionsService>())
                .OnGameFinished(new GameFinishedCommand { sid = 8 });
            Assert.Equal(SessionState.Finished, restarted.ServerSession.State);
            Assert.Empty((await LocationService.Agents[server.Guid].Client.AgentInfo()).GameProcesses);
        }
        finally
        {
            // Finishes sid 8 on the shared service too, so its server session ends as well.
            sessions.OnGameFinished(8);
        }
    });

    [Fact]
    public Task Connect_players_launches_the_players_playground_session_on_its_client_agent_with_the_servers_ip() => WithServerAgent(async server =>
    {
        var sessions = ServiceHost.Get<SessionService>();
        var app = DefaultCityZ(9204);
        // The client artifact's arguments carry a ($ServerIp) placeholder, which the launch must
        // fill from the command's ip.
        RegistryService.ManifestList.Single(m => m.Description.Gid == 9204).Artifacts.Single(a => a.Name == AgentRole.Client).Args = "-server=($ServerIp)";
        // Prepares a lobby session on playground 11 first. Its guid lets the wait below tell when
        // connectPlayers has replaced it.
        var lobby = sessions.Prepare(SessionsTests.Configuration(11, 9204, app, server)).Session.Guid;

        // A player's uid is its playground's gid * 10 + its agent's id.
        Assert.InRange(server.Id, 1, 9);
        await Send(new { cmd = "connectPlayers", uids = new[] { 110 + server.Id }, sid = 9, ip = "10.20.30.40", game = "CityZ" });
        // The `is { } current` pattern skips a null current session while waiting.
        await Operator.WaitFor(() => sessions.GetCurrentSession(11) is { } current && current.Guid != lobby);
        var session = sessions.GetCurrentSession(11);
        Assert.Equal(SessionState.Started, session.State);
        Assert.True(session.Sid == 9 && session.IsClientMatchmakingSession == true);
        var processes = (await LocationService.Agents[server.Guid].Client.AgentInfo()).GameProcesses;
        Assert.Contains(processes, p => (p.Name, p.Args) == ("Client", "-server=10.20.30.40"));
        // Finishes the matchmaking session before the server agent is restored.
        sessions.Finish(session.Guid);
    }, AgentRole.Client);

    [Fact]
    public async Task A_launched_session_gives_its_launch_parameters_at_the_local_MM_route_for_a_valid_playground_token_only()
    {
        using var http = await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        var agent = SessionsTests.AddAgent(port, 11, AgentRole.Server, AgentRole.Client);
        var sessions = ServiceHost.Get<SessionService>();
        try
        {
            await Operator.WaitFor(() => LocationService.Agents[agent.Guid].Client.Online);
            var app = SessionsTests.CityZ(9202, AgentRole.Server, AgentRole.Client, AgentRole.Admin);
            var guid = sessions.Prepare(SessionsTests.Configuration(11, 9202, app, agent)).Session.Guid;
            // Launch reports no error as an empty string.
            Assert.Equal("", sessions.Launch(guid).Error);

            async Task<JObject> LaunchParams(string token)
            {
                // The agent's guid serves as the HMD id in the route.
                using var request = new HttpRequestMessage(HttpMethod.Get, $"mm/cli/api/get/{agent.Guid}");
                // A null token sends no Cookie header, which produces the authorization error
                // case.
                if (token != null)
                    request.Headers.Add("Cookie", "token=" + token);
                return JObject.Parse(await (await http.SendAsync(request)).Content.ReadAsStringAsync());
            }

            var given = await LaunchParams("hall-a-token");
            Assert.True((bool)given["success"]);
            Assert.Equal($"-session={guid}", (string)given["value"]);
            Assert.Equal("Authorization error", (string)(await LaunchParams(null))["message"]);
            Assert.Equal("Validation error", (string)(await LaunchParams("wrong-token"))["message"]);
            sessions.Finish(guid);
            // After Finish, the same token still passes validation, but no session is active for
            // the agent's guid.
            Assert.Equal($"No active session for HMD {agent.Guid}", (string)(await LaunchParams("hall-a-token"))["message"]);
        }
        finally
        {
            // Deletes the added agent even when an assertion fails.
            ServiceHost.Get<LocationService>().DeleteAgent(agent.Guid);
        }
    }
}
