/*
 * Tests MMSessionsService against the service's database. Launching a session stores it along with
 * its headset argument bindings, and GetLaunchParams returns the arguments bound to a headset.
 * Finishing with the right playground token deactivates the session and its bindings. The
 * constructor applies migrations before each test so the tables exist. Fresh GUIDs in every
 * session keep the tests from seeing each other's headsets.
 */
using Microsoft.EntityFrameworkCore;
using MMSessionService;
using MMSessionService.Models;
using Xunit;

namespace ControlService.Tests.MaMa;

/// <summary>
/// The local MM service over the service's database (a temp folder, see TestEnvironment).
/// </summary>
public class MMSessionsServiceTests
{
    private readonly MMSessionsService _service = new();

    public MMSessionsServiceTests()
    {
        using var db = Startup.dataContext;
        db.Database.Migrate();
    }

    /// <summary>
    /// Builds a session valid for the given number of minutes, where a negative count means it has
    /// already expired. It binds the headset to args and a second, random headset to -admin, so
    /// each launch stores two bindings.
    /// </summary>
    private static MaMaSessionDescription Session(string hmd, string args, int minutes) => new()
    {
        SessionGuid = Guid.NewGuid(),
        LocationGid = 1,
        PlaygroundToken = "playground-token",
        ValidUntil = DateTime.UtcNow.AddMinutes(minutes),
        ClientArgsBinding = { [hmd] = args, [Guid.NewGuid().ToString()] = "-admin" }
    };

    [Fact]
    public async Task Launch_stores_the_binds_that_a_headset_gets_until_finish()
    {
        var hmd = Guid.NewGuid().ToString();
        var session = Session(hmd, "-server=127.0.0.1 -team=1", 30);

        Assert.True((await _service.LaunchSession(session)).Success);
        using (var db = Startup.dataContext)
        {
            Assert.True(db.Sessions.Single(s => s.SessionGuid == session.SessionGuid).Active);
            Assert.Equal(2, db.HMDArgsBinds.Count(b => b.SessionGuid == session.SessionGuid && b.Active));
        }
        var launch = await _service.GetLaunchParams(hmd);
        Assert.True(launch.Success);
        Assert.Equal("-server=127.0.0.1 -team=1", launch.Value);
        Assert.False((await _service.GetLaunchParams(Guid.NewGuid().ToString())).Success);

        // A wrong playground token is refused.
        Assert.False((await _service.FinishSession("other-token", session.SessionGuid)).Success);
        Assert.True((await _service.FinishSession("playground-token", session.SessionGuid)).Success);
        Assert.False((await _service.GetLaunchParams(hmd)).Success);
        using (var db = Startup.dataContext)
        {
            Assert.False(db.Sessions.Single(s => s.SessionGuid == session.SessionGuid).Active);
            Assert.False(db.HMDArgsBinds.Any(b => b.SessionGuid == session.SessionGuid && b.Active));
        }
    }

    [Fact]
    public async Task A_headset_gets_the_arguments_of_its_newest_valid_session()
    {
        var hmd = Guid.NewGuid().ToString();
        // A session that expired a minute ago gives no launch parameters.
        await _service.LaunchSession(Session(hmd, "-expired", -1));
        Assert.False((await _service.GetLaunchParams(hmd)).Success);

        await _service.LaunchSession(Session(hmd, "-first", 30));
        await _service.LaunchSession(Session(hmd, "-second", 30));
        // Two valid sessions bind the same headset, and the one launched last wins.
        Assert.Equal("-second", (await _service.GetLaunchParams(hmd)).Value);
    }
}
