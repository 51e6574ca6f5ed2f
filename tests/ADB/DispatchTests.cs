using ControlService.Modules.ADB;
using ControlService.Modules.Location;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using HTTPProtorol.Models.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ControlService.Tests.ADB;

/// <summary>The device monitor registers the headset, api/Dispatch binds it to an agent, hands it its config and unbinds it.</summary>
[Collection(nameof(RunningService))]
public class DispatchTests
{
    /// <summary>
    /// Location on the headset where add writes the serialized TalmetiaGlobalSettings.
    /// </summary>
    private const string ConfigPath = "/sdcard/UE4Game/TalmetiaGlobalSettings.json";

    [Fact]
    public async Task The_monitor_registers_the_headset_and_add_binds_it_uploads_its_config_get_answers_its_agent_and_remove_unbinds()
    {
        using var http = await Operator.LogIn();
        var serial = TestHeadset.Device.Serial;
        using (var db = Startup.dataContext)
        {
            // Old binds of this serial are removed so that the bind found below comes from the
            // monitor's registration in this run.
            db.HMDBindList.RemoveRange(db.HMDBindList.Where(b => b.HMDSerial == serial));
            db.SaveChanges();
        }
        var locations = ServiceHost.Get<LocationService>();
        var agent = locations.CreateAgent();
        agent.Addr = "127.0.0.1";
        agent.Port = RunningService.FreePort();
        locations.UpdateAgent(agent);
        try
        {
            // a headset plugged in while the location is set is registered on its first playground
            Assert.True(ServiceHost.Get<ADBService>().StartADBServer());
            JToken bind = null;
            // WaitFor takes a synchronous predicate, so the request is blocked on with .Result.
            // The captured bind is kept for the assertions that follow.
            await Operator.WaitFor(() => (bind = JObject.Parse(http.GetStringAsync("api/Dispatch/list").Result)["result"]!
                .SingleOrDefault(b => (string)b["hmdSerial"] == serial)) != null);
            // The monitor registered the headset on playground 11 alone, and its generated hmd id
            // is reused in every URL below.
            Assert.Equal(new[] { 11 }, bind["playgroundsGids"]!.Values<int>());
            var hmd = (string)bind["hmd"];

            // The path carries the name "Helmet 1", the hmd id, the agent's Guid, the serial and
            // 2. The JSON body is the playground list [12].
            var added = await http.PostAsync($"api/Dispatch/add/Helmet 1/{hmd}/{agent.Guid}/{serial}/2", Operator.Json(new[] { 12 }));
            Assert.True((bool)JObject.Parse(await added.Content.ReadAsStringAsync())["success"]);
            byte[] uploaded;
            lock (TestHeadset.Device)
                uploaded = TestHeadset.Device.Files[ConfigPath];
            var config = JsonConvert.DeserializeObject<TalmetiaGlobalSettings>(System.Text.Encoding.UTF8.GetString(uploaded));
            // The uploaded settings carry the headset's hmd id and the token "hall-b-token".
            Assert.Equal((hmd, "hall-b-token"), (config.HmdUuid, config.Token));
            // After the upload, the service's device info counts the config on the headset as
            // current.
            Assert.True(ServiceHost.Get<ADBService>().GetDeviceInfo().ConfigIsActual);

            var dispatched = JObject.Parse(await http.GetStringAsync($"api/Dispatch/get/{hmd}"));
            Assert.Equal("127.0.0.1", (string)dispatched["result"]);

            (await http.GetAsync($"api/Dispatch/remove/{hmd}")).EnsureSuccessStatusCode();
            Assert.DoesNotContain(JObject.Parse(await http.GetStringAsync("api/Dispatch/list"))["result"]!, b => (string)b["hmd"] == hmd);
            // Once the bind is removed, get answers with success false.
            Assert.False((bool)JObject.Parse(await http.GetStringAsync($"api/Dispatch/get/{hmd}"))["success"]);
        }
        finally
        {
            locations.DeleteAgent(agent.Guid);
        }
    }
}
