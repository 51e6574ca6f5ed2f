/*
 * Checks what the service's start leaves behind. The test confirms that the web page is served and
 * that unknown paths redirect to the root. It confirms that no migrations remain pending and that
 * four default tracker presets exist. It also confirms that a new WebSocket client first receives
 * a fullstate message holding those presets. Receive reassembles one WebSocket message from its
 * frames.
 */
using System.Net.WebSockets;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ControlService.Tests.Service;

[Collection(nameof(RunningService))]
public class StartTests
{
    [Fact]
    public async Task Main_migrates_the_database_listens_and_pushes_the_full_state()
    {
        using var http = new HttpClient();
        var page = await http.GetAsync(RunningService.Http);
        Assert.Contains("Location Control System", await page.Content.ReadAsStringAsync());
        // Redirects are not followed, so the Location header of the redirect stays readable.
        var unknown = await new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(new Uri(RunningService.Http, "no/such/page"));
        Assert.Equal("/", unknown.Headers.Location?.OriginalString);

        using (var db = Startup.dataContext)
        {
            // RunningService leaves the database one migration behind before Main runs, so an
            // empty list here means Main applied it.
            Assert.Empty(db.Database.GetPendingMigrations());
            Assert.Equal(4, db.DefaultTrackersPresets.Count());
        }

        using var socket = new ClientWebSocket();
        await socket.ConnectAsync(RunningService.WebSocket, CancellationToken.None);
        // The first message after connecting is expected to be the full state.
        var message = JObject.Parse(await Receive(socket));
        Assert.Equal("fullstate", (string)message["type"]);
        Assert.Equal(4, message["body"]!["defaultTrackersPresets"]!.Count());
    }

    /// <summary>
    /// Appends each frame's bytes as UTF-8 text until a frame marks EndOfMessage, so a message
    /// larger than the 64 KiB buffer is still read whole. The 30 second token cancels a receive
    /// that never gets an answer.
    /// </summary>
    private static async Task<string> Receive(ClientWebSocket socket)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var buffer = new byte[1 << 16];
        var text = new StringBuilder();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, timeout.Token);
            text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
        } while (!result.EndOfMessage);
        return text.ToString();
    }
}
