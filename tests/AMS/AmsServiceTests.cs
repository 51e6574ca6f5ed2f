using AMSprotocol.Tasks;
using ControlService.Models;
using ControlService.Modules.Location;
using ControlService.Modules.Sessions;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using ControlService.Tests.Sessions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.AMS;
using Stubs.Agent;
using Xunit;

namespace ControlService.Tests.AMS;

using Agent = ControlService.Models.Agent;
using AmsService = ControlService.Modules.AMS.Service;

/// <summary>
/// api/Ams of the running service against the AMS stand-in on <see cref="RunningService.AmsPort"/>, where the service's
/// AMS settings point, with the task results over the broker of .ci/run. The stand-in's machines run the agent program:
/// each is an agent stand-in, all on one port.
/// </summary>
[Collection(nameof(RunningService))]
public class AmsServiceTests
{
    private static readonly Lazy<int> machinesPort = new(StartStandIns);

    /// <summary>
    /// The service started before the login chose its location; its AMS listened to no location's queue (-1 is also
    /// the AMS's mark of a free machine). Init, as the service's next start would, joins it to the chosen location.
    /// </summary>
    private static int StartStandIns()
    {
        // The Lazy factory is synchronous, so the login is waited on here.
        Operator.LogIn().GetAwaiter().GetResult();
        ServiceHost.Get<AmsService>().Init();
        var port = RunningService.FreePort();
        AgentStub.Start(port);
        var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ams.json")));
        foreach (var rm in data["RemoteMachines"]!)
            rm["Port"] = port;
        var file = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, "ams.json");
        File.WriteAllText(file, data.ToString());
        AmsStub.Start(RunningService.AmsPort, Startup.CurrentLocationGid, file);
        return port;
    }

    public AmsServiceTests()
    {
        _ = machinesPort.Value;
        // 002's client is one static that AmsRequestTests point elsewhere: back at the service's AMS, as its start does.
        global::AMS.API.RequestMethod.Init("ams-token", "127.0.0.1", RunningService.AmsPort, "http");
    }

    private static Agent Model(Agent agent) => LocationService.Agents[agent.Guid].Model;

    /// <summary>
    /// An AMS agent (a cloud PC's slot) of playground 11, without a machine yet.
    /// </summary>
    private static Agent AddAmsAgent()
    {
        var locations = ServiceHost.Get<LocationService>();
        var agent = locations.CreateAgent();
        agent.Name = "Cloud PC";
        agent.IsAmsAgent = true;
        // "0" is the address of an AMS agent with no machine; the tests expect it back after
        // unbinding.
        agent.Addr = "0";
        agent.Roles = new List<string> { AgentRole.Server, AgentRole.Client };
        agent.PlaygroundGids = new HashSet<int> { 11 };
        Assert.True(locations.UpdateAgent(agent));
        return agent;
    }

    private static async Task<JObject> BookForAgent(HttpClient http, Agent agent) =>
        JObject.Parse(await http.GetStringAsync($"api/Ams/BookForAgent/{agent.Guid}"));

    /// <summary>
    /// Books a machine for the agent and waits for the AMS's result to bind it.
    /// </summary>
    private static async Task<int> Book(HttpClient http, Agent agent)
    {
        var answer = await BookForAgent(http, agent);
        // The answer only says the book task was queued, hence success false. The machine binds
        // when the task result comes over the broker.
        Assert.False((bool)answer["success"]);
        Assert.StartsWith("Book task", (string)answer["result"]);
        await Operator.WaitFor(() => Model(agent).RemoteMachine != null);
        return Model(agent).RemoteMachine.Id;
    }

    private static async Task<LocationStatus> AmsStatus()
    {
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Add("Authorization", "Token ams-token");
        return JsonConvert.DeserializeObject<LocationStatus>(
            await http.GetStringAsync($"http://127.0.0.1:{RunningService.AmsPort}/api/location/status"));
    }

    /// <summary>
    /// The agent leaves the location, then its machine is given back to the AMS.
    /// </summary>
    private static void Remove(Agent agent, int rmId)
    {
        ServiceHost.Get<LocationService>().DeleteAgent(agent.Guid);
        ServiceHost.Get<AmsService>().UnbookRM(rmId);
    }

    [Fact]
    public async Task BookForAgent_binds_the_machine_that_the_AMS_books_and_refuses_an_agent_that_has_one()
    {
        using var http = await Operator.LogIn();
        var agent = AddAmsAgent();
        // If booking fails, rmId stays 0 and the finally block still removes the agent.
        var rmId = 0;
        try
        {
            rmId = await Book(http, agent);
            var bound = Model(agent);
            Assert.Equal(("127.0.0.1", machinesPort.Value, rmId), (bound.Addr, bound.Port, bound.AmsId));
            Assert.Contains((await AmsStatus()).RemoteMachines, m => m.Id == rmId);
            // The database write comes after the in-memory bind, so it is polled.
            await Operator.WaitFor(() =>
            {
                using var db = Startup.dataContext;
                return db.Agents.Single(a => a.Guid == agent.Guid).RemoteMachine?.Id == rmId;
            });
            Assert.Equal(2, int.Parse(await http.GetStringAsync("api/Ams/GetMaxCount")));

            var again = await BookForAgent(http, agent);
            Assert.False((bool)again["success"]);
            Assert.Contains("already have RemoteMachine", (string)again["result"]);
            // The refused second book leaves the first machine bound.
            Assert.Equal(rmId, Model(agent).RemoteMachine.Id);
        }
        finally
        {
            Remove(agent, rmId);
        }
    }

    [Fact]
    public async Task UnbookMachine_gives_the_machine_back_to_the_AMS_and_its_result_frees_the_agent()
    {
        using var http = await Operator.LogIn();
        var agent = AddAmsAgent();
        var rmId = 0;
        try
        {
            rmId = await Book(http, agent);

            Assert.True(bool.Parse(await http.GetStringAsync($"api/Ams/UnbookMachine/{rmId}")));
            Assert.DoesNotContain((await AmsStatus()).RemoteMachines, m => m.Id == rmId);
            // The unbook request answers at once. The agent is freed only when the unbook result
            // arrives over the queue.
            await Operator.WaitFor(() => Model(agent).RemoteMachine == null);
            Assert.Equal("0", Model(agent).Addr);
            Assert.DoesNotContain(ServiceHost.Get<AmsService>().GetBookedRMs(), m => m.Id == rmId);
        }
        finally
        {
            Remove(agent, rmId);
        }
    }

    [Fact]
    public async Task A_finished_session_unbinds_the_machines_of_the_AMS_agents_when_the_settings_do_not_prolong_them()
    {
        using var http = await Operator.LogIn();
        var agent = AddAmsAgent();
        var rmId = 0;
        var sessions = ServiceHost.Get<SessionService>();
        try
        {
            rmId = await Book(http, agent);
            await Operator.WaitFor(() => LocationService.Agents[agent.Guid].Client.Online);
            var app = SessionsTests.CityZ(9101, AgentRole.Server, AgentRole.Client);
            var guid = sessions.Prepare(SessionsTests.Configuration(11, 9101, app, Model(agent))).Session.Guid;
            Assert.Equal("", sessions.Launch(guid).Error);

            Assert.Equal("", sessions.Finish(guid).Error);
            Assert.Null(Model(agent).RemoteMachine);
            Assert.Equal("0", Model(agent).Addr);
            // Finishing drops only the agent's binding. The machine stays booked at the AMS and in
            // the service, and Remove gives it back.
            Assert.Contains(ServiceHost.Get<AmsService>().GetBookedRMs(), m => m.Id == rmId);
            Assert.Contains((await AmsStatus()).RemoteMachines, m => m.Id == rmId);
        }
        finally
        {
            Remove(agent, rmId);
        }
    }
}
