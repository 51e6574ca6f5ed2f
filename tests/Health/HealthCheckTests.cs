/*
 * Checks end to end that a health check report can be requested for an agent and then rendered as
 * HTML. The test starts an agent stub on a free port and registers a new agent pointing at it.
 * Once the service sees the agent online, the test asks for a report and polls until the report is
 * Ready, then checks the HTML and the full state against that same report. The agent is deleted in
 * finally so later tests in the shared collection do not see it.
 */
using ControlService.Modules.HealthCheck;
using ControlService.Modules.Location;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using Newtonsoft.Json.Linq;
using Stubs.Agent;
using Xunit;

namespace ControlService.Tests.Health;

[Collection(nameof(RunningService))]
public class HealthCheckTests
{
    [Fact]
    public async Task CreateReport_on_an_agent_polls_its_report_until_ready_and_GenerateHtml_renders_it()
    {
        using var http = await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        var locations = ServiceHost.Get<LocationService>();
        var agent = locations.CreateAgent();
        agent.Port = port;
        locations.UpdateAgent(agent);
        try
        {
            // Asks for the report only once the service's client for this agent reports it online.
            await Operator.WaitFor(() => LocationService.Agents[agent.Guid].Client.Online);
            Assert.Equal("true", await http.GetStringAsync($"api/HealthCheck/CreateReport/{agent.Guid}"));

            var reports = ServiceHost.Get<HealthCheckService>().GetHealthCheckReports();
            // Polls every 200 ms, for at most 40 seconds, until the stored report reaches Ready.
            await Operator.WaitFor(() => reports[agent.Guid].Status == "Ready");
            var html = await http.GetStringAsync($"api/HealthCheck/GenerateHtml/{agent.Guid}");
            Assert.Contains("<h1>Computer Model Information</h1>", html);
            // The expected disk row uses the first disk of the stored report, so the HTML must
            // show that same name.
            Assert.Contains($"<tr><td>Disk</td><td>Name: {reports[agent.Guid].HealthCheckReport.Disks[0].Name}<br/>", html);
            var state = JObject.Parse(await http.GetStringAsync("api/Locations/getfullstate"));
            Assert.Equal("Ready", (string)state["healthCheckReports"]![agent.Guid.ToString()]!["status"]);
        }
        finally
        {
            locations.DeleteAgent(agent.Guid);
        }
    }
}
