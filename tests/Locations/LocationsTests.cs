/*
 * Covers login, locations, older config import, anchor preset bindings and playground images
 * against the running service. Operator logs an HttpClient in through the service's own login
 * route and offers WaitFor, a polling wait the other test collections use as well. Each test
 * drives the HTTP API, then checks the result through the API's answers or by opening
 * Startup.dataContext directly. Each test restores the database rows, current location or files it
 * changed, so the next test in the shared collection starts from the same state.
 */
using System.Net;
using System.Text;
using ControlService.Modules.Cache;
using ControlService.Tests.Service;
using ControlService.Tests.TalmetiaApi;
using HTTPProtocol.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace ControlService.Tests.Locations;

/// <summary>
/// The operator of the arena, signed in to the cloud stand-in through the service's own route.
/// </summary>
internal static class Operator
{
    /// <summary>
    /// Returns a client with a 3-minute timeout that is already logged in; EnsureSuccessStatusCode
    /// throws if the login is refused. The caller owns and disposes the client.
    /// </summary>
    public static async Task<HttpClient> LogIn()
    {
        var http = new HttpClient { BaseAddress = RunningService.Http, Timeout = TimeSpan.FromMinutes(3) };
        (await LogInWith(http, TalmetiaCloud.Password)).EnsureSuccessStatusCode();
        return http;
    }

    /// <summary>
    /// Posts the account's email with the given password and returns the raw response, so callers
    /// can check a refusal without an exception.
    /// </summary>
    public static Task<HttpResponseMessage> LogInWith(HttpClient http, string password) =>
        http.PostAsync("api/Auth/Login", Json(new { TalmetiaCloud.Email, Password = password }));

    /// <summary>
    /// Serializes the body with Newtonsoft and labels it as UTF-8 application/json.
    /// </summary>
    public static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

    /// <summary>
    /// Checks the condition before any delay, so a condition that is already true returns at once;
    /// otherwise it re-checks every 200 ms and fails with "timed out" after 40 seconds. Example: a
    /// condition that turns true after 1 second passes on about the sixth check.
    /// </summary>
    public static async Task WaitFor(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(40);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(200);
        }
    }
}

/// <summary>
/// Joined to the RunningService collection, so these tests run one after another against the same
/// service instance.
/// </summary>
[Collection(nameof(RunningService))]
public class LocationsTests
{
    [Fact]
    public async Task Login_gives_the_current_user_a_wrong_password_is_refused_and_a_login_older_than_a_week_ends()
    {
        using var http = await Operator.LogIn();
        var user = JObject.Parse(await http.GetStringAsync("api/Auth/GetCurrentUser"));
        Assert.Equal(TalmetiaCloud.Email, (string)user["email"]);
        Assert.Equal("Admin", (string)user["role"]!["name"]);
        // The current user comes back without its token.
        Assert.Null((string)user["token"]);

        var refused = await Operator.LogInWith(http, "wrong");
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        // The refusal reason arrives in an "error" response header, and the earlier login stays in
        // effect, as the next line checks.
        Assert.Contains("Unable to log in", refused.Headers.GetValues("error").Single());
        Assert.Equal(TalmetiaCloud.Email, (string)JObject.Parse(await http.GetStringAsync("api/Auth/GetCurrentUser"))["email"]);

        using (var db = Startup.dataContext)
        {
            // Moves the stored login date eight days back, encrypted in the form the service keeps
            // it, so the next request sees a login older than a week.
            db.SettingsItems.First().LoginDate = CryptoHelper.Encrypt(DateTime.Now.AddDays(-8).ToString("yyyy-MM-dd HH:mm:ss"), "test");
            db.SaveChanges();
        }
        // An expired login makes GetCurrentUser answer 204 No Content, and the stored user is
        // cleared.
        Assert.Equal(HttpStatusCode.NoContent, (await http.GetAsync("api/Auth/GetCurrentUser")).StatusCode);
        using (var db = Startup.dataContext)
            Assert.Null(db.SettingsItems.First().User);
        // Logs in again so the shared service stays signed in for the tests that follow.
        await Operator.LogIn();
    }

    [Fact]
    public async Task Set_makes_a_location_current_and_the_schedule_cache_holds_its_playgrounds()
    {
        using var http = await Operator.LogIn();
        // The service starts with location gid 101 as current; its schedule cache holds
        // playgrounds 11 and 12, with booking sessions 5001 and 5002.
        Assert.Equal(101, (int)JObject.Parse(await http.GetStringAsync("api/Locations/Current"))["gid"]);
        var schedule = await ServiceHost.Get<ScheduleCacheService>().GetScheduleItemsFromCache(11);
        Assert.Equal(new ulong?[] { 5001, 5002 }, schedule.Select(i => i.BookingSessionId));
        Assert.Equal(new[] { "11", "12" }, JObject.Parse(await http.GetStringAsync("api/Locations/getfullstate"))["schedule"]!
            .Children<JProperty>().Select(p => p.Name));

        using (var db = Startup.dataContext)
        {
            // Adds a second location so that Set has one to switch to.
            db.Locations.Add(new Models.Location { Id = 102, Gid = 102, Name = "Arena Two", Playgrounds = new() });
            db.SaveChanges();
        }
        try
        {
            (await http.PostAsync("api/Locations/Set", Operator.Json(new { Id = 102, Gid = 102, Name = "Arena Two" }))).EnsureSuccessStatusCode();
            Assert.Equal("Arena Two", (string)JObject.Parse(await http.GetStringAsync("api/Locations/Current"))["name"]);
            // Set updates the service's static current gid as well, not only what Current returns.
            Assert.Equal(102, Startup.CurrentLocationGid);
        }
        finally
        {
            (await http.PostAsync("api/Locations/Set", Operator.Json(new { Id = 101, Gid = 101, Name = "Arena One" }))).EnsureSuccessStatusCode();
        }
        // Confirms the switch back took effect, so later tests see location 101 again.
        Assert.Equal(101, (int)JObject.Parse(await http.GetStringAsync("api/Locations/Current"))["gid"]);
    }

    [Fact]
    public async Task Parsejson_to_DB_imports_the_older_versions_config_of_agents_playgrounds_settings_and_video_surfaces()
    {
        using var http = await Operator.LogIn();
        // ConfigRoot is the folder where parsejsonToDB looks for settings.json, agents.json and
        // location.json.
        var config = ServiceHost.Get<Modules.ConfigService>().ConfigRoot;
        var agentGuid = Guid.NewGuid();
        using (var db = Startup.dataContext)
        {
            // The older version kept the settings, its HMD binds and video surfaces among them, in settings.json.
            var settings = JObject.FromObject(db.SettingsItems.First());
            // Writes the current settings row back out as JSON, with an HMD binding list and video
            // surface settings added for the import to read.
            settings["HMDBindList"] = JArray.FromObject(new[] { new { Name = "Quest 7", HMD = "hmd-imported", PlaygroundsGids = new[] { 11 } } });
            settings["VideoSurfaceSettings"] = JObject.FromObject(new { EnableVideoSurfaceStreaming = true });
            File.WriteAllText(Path.Combine(config, "settings.json"), settings.ToString());
        }
        File.WriteAllText(Path.Combine(config, "agents.json"), JsonConvert.SerializeObject(new[] { new { Id = 5, Guid = agentGuid, Name = "PC imported" } }));
        // Two playgrounds: 11 has a custom name and the imported agent, and 12 is of type 1 with
        // no agents.
        File.WriteAllText(Path.Combine(config, "location.json"), JsonConvert.SerializeObject(new
        {
            Id = 101,
            Gid = 101,
            Name = "Arena One",
            Playgrounds = new object[]
            {
                new { Id = 11, Gid = 11, Name = "Hall A", CustomName = "Main hall", UseCustomName = true, Agents = new[] { agentGuid } },
                new { Id = 12, Gid = 12, Name = "Hall B", Type = 1, Agents = Array.Empty<Guid>() }
            }
        }));
        try
        {
            (await http.GetAsync("api/Locations/parsejsonToDB")).EnsureSuccessStatusCode();
            using var db = Startup.dataContext;
            Assert.Single(db.Agents, a => a.Guid == agentGuid);
            // Sorted by gid, so halls[0] is playground 11 and halls[1] is playground 12.
            var halls = db.Playgrounds.Where(p => p.LocationItem.Gid == 101).OrderBy(p => p.Gid).ToList();
            Assert.Equal(("Main hall", true), (halls[0].CustomName, halls[0].UseCustomName));
            Assert.Equal(agentGuid, Assert.Single(halls[0].Agents).Guid);
            Assert.Empty(halls[1].Agents);
            // The import creates local settings with a default tracking type for each playground,
            // even though location.json gave none.
            Assert.All(halls, p => Assert.NotNull(db.LocalPlaygroundSettings.Single(l => l.Gid == p.Gid).DefaultTrackingType));
            Assert.Single(db.HMDBindList, h => h.HMD == "hmd-imported");
            Assert.True(db.VideoSurfaceSettingsList.Single().EnableVideoSurfaceStreaming);
        }
        finally
        {
            // Removes only the rows this test imported and turns video streaming off again. It
            // then deletes the three files so a later import does not find them.
            using var db = Startup.dataContext;
            db.Agents.RemoveRange(db.Agents.Where(a => a.Guid == agentGuid));
            db.HMDBindList.RemoveRange(db.HMDBindList.Where(h => h.HMD == "hmd-imported"));
            db.VideoSurfaceSettingsList.Single().EnableVideoSurfaceStreaming = false;
            db.SaveChanges();
            foreach (var file in new[] { "settings.json", "agents.json", "location.json" })
                File.Delete(Path.Combine(config, file));
        }
    }

    [Fact]
    public async Task An_anchor_preset_binding_is_added_renamed_and_removed()
    {
        // These binding routes are called on a fresh client that has not logged in.
        using var http = new HttpClient { BaseAddress = RunningService.Http };
        (await http.PostAsync("api/Locations/AddAnchorPresetBinding", Operator.Json(new { Name = "Wall A", IsActive = true }))).EnsureSuccessStatusCode();
        int id;
        // The new binding's ID is read back from the database; the add route's response is not
        // used.
        using (var db = Startup.dataContext)
            id = db.AnchorPresetBindings.Single(b => b.Name == "Wall A" && b.IsActive).ID;

        (await http.PostAsync("api/Locations/UpdateAnchorPresetBinding", Operator.Json(new { ID = id, Name = "Wall B" }))).EnsureSuccessStatusCode();
        var bindings = JObject.Parse(await http.GetStringAsync("api/Locations/getfullstate"))["anchorPresetBindings"]!;
        Assert.Contains(bindings, b => (int)b["id"] == id && (string)b["name"] == "Wall B");

        (await http.PostAsync("api/Locations/RemoveAnchorPresetBinding", Operator.Json(new { ID = id }))).EnsureSuccessStatusCode();
        bindings = JObject.Parse(await http.GetStringAsync("api/Locations/getfullstate"))["anchorPresetBindings"]!;
        // Removing only deactivates the binding: it disappears from getfullstate, but its row
        // stays in the database with IsActive false.
        Assert.DoesNotContain(bindings, b => (int)b["id"] == id);
        using (var db = Startup.dataContext)
            Assert.False(db.AnchorPresetBindings.Single(b => b.ID == id).IsActive);
    }

    [Fact]
    public async Task A_playground_image_is_stored_as_webp_and_deleted()
    {
        using var http = new HttpClient { BaseAddress = RunningService.Http };
        // Sends an 8 by 6 red bitmap encoded as PNG. The stored file must be WebP and keep the
        // width of 8.
        using var bitmap = new SKBitmap(8, 6);
        bitmap.Erase(SKColors.Red);
        using var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray()), "file", "hall.png" }
        };
        (await http.PostAsync("api/Playgrounds/AddPlaygroundImage/playgroundid?playgroundid=11", form)).EnsureSuccessStatusCode();

        // Finds where playground 11's image is kept through ConfigService's path helper.
        var path = Modules.ConfigService.GetPathForPlaygroundImage(11);
        using (var stored = SKCodec.Create(path))
        {
            Assert.Equal(SKEncodedImageFormat.Webp, stored.EncodedFormat);
            Assert.Equal(8, stored.Info.Width);
        }
        (await http.GetAsync("api/Playgrounds/DeletePlaygroundImage?PlaygroundID=11")).EnsureSuccessStatusCode();
        Assert.False(File.Exists(path));
    }
}
