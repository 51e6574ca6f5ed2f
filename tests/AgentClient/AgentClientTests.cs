using System.Net;
using System.Net.Sockets;
using Agent.Models;
using HTTPProtocol.Models.Settings;
using Stubs.Agent;
using Xunit;
using Client = AgentClient.AgentClient;

namespace ControlService.Tests.Agents
{
    /// <summary>AgentClient against the agent stand-in hosted in this process.</summary>
    public class AgentClientTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Every client looks for builds under "/builds".
        /// </summary>
        private static Client NewClient(int port)
            => new Client(new Uri($"http://127.0.0.1:{port}/"), new AgentSettings { BuildsPaths = new List<string> { "/builds" } }, 5);

        /// <summary>
        /// Polls every 100 ms for at most seconds*10 rounds and then checks once more. For 5
        /// seconds that is up to 50 waits, about 5 s. The returned value is the final check, so a
        /// condition that turns true during the last wait still passes.
        /// </summary>
        private static async Task<bool> Eventually(Func<bool> condition, int seconds)
        {
            for (var i = 0; i < seconds * 10 && !condition(); i++)
                await Task.Delay(100);
            return condition();
        }

        [Fact]
        public async Task StartsFindsAndStopsAGameProcess()
        {
            var port = FreePort();
            await using var agent = AgentStub.Start(port);
            using var client = NewClient(port);

            // The path is relative to the agent's builds folder.
            var started = await client.StartProcess(new ProcessDescriptor { Name = "Server", Path = "ARENA/1.0/Server.exe", IsSessionInstance = true });
            Assert.Equal(StartProcessResult.Errors.None, started.Error);
            // The agent assigns the process GUID, and Guid.Empty would mean none was assigned.
            var guid = started.ProcessDescriptor.GUID;
            Assert.NotEqual(Guid.Empty, guid);
            Assert.Contains((await client.AgentInfo()).GameProcesses, p => p.GUID == guid && p.IsRun);

            var stopped = await client.StopProcess(guid.ToString());
            Assert.Equal(StartProcessResult.Errors.None, stopped.Error);
            // A stopped process is answered without a descriptor.
            Assert.Null(stopped.ProcessDescriptor);
            Assert.DoesNotContain((await client.AgentInfo()).GameProcesses, p => p.GUID == guid);

            // Stopping the same GUID again is an error that carries a text.
            var again = await client.StopProcess(guid.ToString());
            Assert.NotEqual(StartProcessResult.Errors.None, again.Error);
            Assert.NotNull(again.ErrorText);
        }

        [Fact]
        public async Task ComesOnlineWithTheAgentsStateAndFollowsIt()
        {
            var port = FreePort();
            await using var agent = AgentStub.Start(port);
            using var client = NewClient(port);
            var cameOnline = 0;
            // Counts the online events, so that repeated ones would show.
            client.AgentOnlineChangedUp += (s, e) => cameOnline++;

            Assert.True(await Eventually(() => client.Online && client.CurrentAgentInfo != null, 5));
            // Exactly one online event is expected, after the first agent info arrives.
            Assert.True(await Eventually(() => cameOnline == 1, 2));
            Assert.NotNull(client.Ping);

            // SteamVR's process is kept on the agent info as it starts and stops (the device switch waits on it).
            await client.StartSteamVR();
            Assert.NotNull(client.CurrentAgentInfo.OpenVrInfo.SteamVrProcess);
            await client.StopSteamVR();
            Assert.Null(client.CurrentAgentInfo.OpenVrInfo.SteamVrProcess);

            // A build installed on the agent is seen at the next ping and raised as a change.
            var changed = false;
            client.InstalledversionsChanged += (s, e) => changed = true;
            // The manifest is uploaded to ARENA/1.0. The installed versions are then keyed by the
            // app folder, so "ARENA" maps to ["1.0"].
            Assert.True(await client.UploadManifest(new ManifestInfo { AppPath = "ARENA/1.0", ArtifactManifest = "{}" }));
            // The change is only seen at a later ping, so this waits up to 8 s.
            Assert.True(await Eventually(() => changed, 8));
            Assert.Equal(new List<string> { "1.0" }, client.CurrentAgentInfo.InstalledVersions["ARENA"]);
            // The later pings must not raise the online event again.
            Assert.Equal(1, cameOnline);
        }

        [Fact]
        public async Task AnAgentThatDoesNotAnswerIsOffline()
        {
            // Nothing listens on this free port.
            using var client = NewClient(FreePort());
            var cameOnline = false;
            client.AgentOnlineChangedUp += (s, e) => cameOnline = true;

            // One second gives the client time to try the agent before the offline state is
            // checked.
            await Task.Delay(1000);
            Assert.False(client.Online);
            Assert.Null(client.Ping);
            Assert.Null(client.CurrentAgentInfo);
            Assert.False(cameOnline);
        }
    }
}
