using ControlService.Models;
using ControlService.Modules.Location;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using ControlService.Tests.Sessions;
using Newtonsoft.Json.Linq;
using Stubs.Agent;
using Stubs.MaMa;
using Xunit;

namespace ControlService.Tests.MaMa;

/// <summary>
/// Matchmaking in the running service: commands that the matchmaking stand-in (on <see cref="RunningService.MaMaPort"/>,
/// where the service's MaMa settings point) sends over the broker of .ci/run, the game states the service posts back to
/// it, and the local MM service's launch parameters. The service is a server location with the local MM service on.
/// </summary>
[Collection(nameof(RunningService))]
public class MaMaServiceTests
{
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

    private static async Task<List<string>> PostedStates(int sid) =>
        JArray.Parse(await mama.Value.GetStringAsync("commands"))
            .Where(c => (string)c["cmd"] == "gameState" && (int)c["sid"] == sid && (int)c["lid"] == Startup.CurrentLocationGid)
            .Select(c => (string)c["state"]).ToList();

    /// <summary>
    /// City Z's default build, with a server, a client and an admin.
    /// </summary>
    private static Application DefaultCityZ(int buildGid)
    {
        var app = SessionsTests.CityZ(buildGid, AgentRole.Server, AgentRole.Client, AgentRole.Admin);
        var build = RegistryService.ManifestList.Single(m => m.Description.Gid == buildGid);
        build.Description.IsDefault = true;
        ServiceHost.Get<RegistryService>().UpdateBuild(build);
        return app;
    }

    [Fact]
    public async Task A_start_game_command_starts_a_server_session_on_the_server_agent_and_game_finished_ends_it()
    {
        await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        var locations = ServiceHost.Get<LocationService>();
        var server = LocationService.Agents.Values.Single(a => a.Model.Name == "Server").Model;
        server.Port = port;
        locations.UpdateAgent(server);
        var sessions = ServiceHost.Get<SessionService>();
        try
        {
            var client = LocationService.Agents[server.Guid].Client;
            await Operator.WaitFor(() => client.Online);
            DefaultCityZ(9201);

            await Send(new { cmd = "startGame", sid = 7, game = "CityZ", players = 2 });
            await Operator.WaitFor(() => sessions.ServerSession?.Sid == 7 && sessions.ServerSession.State == SessionState.Started);
            Assert.Contains("Server", (await client.AgentInfo()).GameProcesses.Select(p => p.Name));
            await Operator.WaitFor(() => PostedStates(7).Result.Contains("starting"));
            Assert.Equal(new[] { "started", "starting", "tshot_game" }, (await PostedStates(7)).Order());

            await Send(new { cmd = "gameFinished", sid = 7 });
            await Operator.WaitFor(() => sessions.ServerSession.State == SessionState.Finished);
            Assert.Empty((await client.AgentInfo()).GameProcesses);
            await Operator.WaitFor(() => PostedStates(7).Result.Contains("finished"));
        }
        finally
        {
            server.Port = 8080;
            locations.UpdateAgent(server);
        }
    }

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
            Assert.Equal("", sessions.Launch(guid).Error);

            async Task<JObject> LaunchParams(string token)
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, $"mm/cli/api/get/{agent.Guid}");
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
        }
        finally
        {
            ServiceHost.Get<LocationService>().DeleteAgent(agent.Guid);
        }
    }
}
