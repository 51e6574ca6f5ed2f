using System.IO.Compression;
using System.Text;
using ControlService.Models;
using ControlService.Models.Downloads;
using ControlService.Modules.Download;
using ControlService.Modules.Location;
using ControlService.Modules.WebSocket;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using HTTPProtocol.Models.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renci.SshNet;
using Stubs.Agent;
using Xunit;

namespace ControlService.Tests.Builds;

using Download = ControlService.Models.Download;

/// <summary>
/// The SFTP build server that .ci/run starts (127.0.0.1:22, user "builds", folder /builds), as the cloud stand-in's build
/// source names it. Each test works in a folder of its own there.
/// </summary>
internal sealed class BuildServer : IDisposable
{
    public const string Source = "6f1c2a0e-3b5d-4c7e-9a10-2b3c4d5e6f70";

    private readonly SftpClient _sftp = new("127.0.0.1", "builds", "builds");

    /// <summary>
    /// "game" followed by the first 8 of the 32 hex digits of a new Guid, so parallel or repeated
    /// runs get separate folders.
    /// </summary>
    public readonly string App = "game" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// The constructor is private and connects at once. Instances come only from Default, after the
    /// server is set as default.
    /// </summary>
    private BuildServer() => _sftp.Connect();

    public string Folder => "/builds/" + App;

    /// <summary>
    /// Signs in (the build servers come from the cloud with the location) and makes the cloud's source the default server.
    /// </summary>
    public static async Task<(BuildServer, HttpClient)> Default()
    {
        var http = await Operator.LogIn();
        // The build servers arrive from the cloud after the login, so the row may not exist yet.
        await Operator.WaitFor(() =>
        {
            using var db = Startup.dataContext;
            return db.BuildServerInfos.Any(b => b.Guid == Guid.Parse(Source));
        });
        Assert.Equal("true", await http.GetStringAsync("api/Download/setdefaultserver/" + Source));
        var server = new BuildServer();
        server._sftp.CreateDirectory(server.Folder);
        return (server, http);
    }

    public void Upload(string name, byte[] content) => _sftp.WriteAllBytes(Folder + "/" + name, content);

    public void Run(string command)
    {
        using var ssh = new SshClient("127.0.0.1", "builds", "builds");
        ssh.Connect();
        // A command that fails on the server fails the test through its exit status.
        Assert.Equal(0, ssh.RunCommand(command).ExitStatus);
    }

    public void Dispose()
    {
        // Removes the test's folder with everything in it.
        Run($"rm -r {Folder}");
        _sftp.Dispose();
    }
}

[Collection(nameof(RunningService))]
public class BuildsTests
{
    /// <summary>
    /// The manifest is version 4 with UseSpatialAnchors true. The builds-list test expects version
    /// 5 and false after the service migrates it.
    /// </summary>
    private static readonly string Manifest = JsonConvert.SerializeObject(new
    {
        Description = new { Gid = 7001, Aid = 1, Title = "City Z", BuildVersion = "2.0.7", ManifestVersion = 4, UseSpatialAnchors = true },
        Artifacts = new[] { new { Name = "Server", Path = "Server.exe", Args = "-server" } }
    });

    private static byte[] Zip()
    {
        using var stream = new MemoryStream();
        // The archive is disposed before ToArray, because disposing it writes the zip's central
        // directory. MemoryStream.ToArray still works after the stream is disposed.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("CityZ/" + DownloadService.ManifestFileName).Open()))
            writer.Write(Manifest);
        return stream.ToArray();
    }

    private static string BuildsFolder()
    {
        using var db = Startup.dataContext;
        // The local download folder is read from the first settings row.
        return db.SettingsItems.First().BuildsToDownloadPath;
    }

    [Fact]
    public async Task A_build_on_the_server_is_available_downloaded_to_done_listed_its_manifest_read_and_removed()
    {
        var (server, http) = await BuildServer.Default();
        using var _ = server;
        var zip = Zip();
        server.Upload("2.0.7.zip", zip);
        Assert.Equal("true", await http.GetStringAsync("api/Download/setdefaultserver/" + BuildServer.Source)); // lists the server again
        // availableDownloads is keyed by app folder. The build must be listed under this test's
        // folder with the exact name and size of the uploaded zip.
        await Operator.WaitFor(() => JObject.Parse(http.GetStringAsync("api/Locations/getfullstate").Result)["availableDownloads"]![server.App]?
            .Any(b => (string)b["name"] == "2.0.7.zip" && (long)b["size"] == zip.Length) == true);

        var progress = new List<double>();
        // Collects the Downloaded values of this test's app only. A value of 1 marks a finished
        // download. The lock guards against the event being raised on another thread while the
        // test polls.
        EventHandler<WebSocketMessage<List<Download>>> record = (_, m) =>
        {
            lock (progress)
                progress.AddRange(m.Body.Where(d => d.AppPath == server.App).Select(d => d.Downloaded));
        };
        var downloads = ServiceHost.Get<DownloadService>();
        downloads.DownloadsChange += record;
        try
        {
            var started = await http.PostAsync("api/Download/downloadlbuild",
                Operator.Json(new { Filename = "2.0.7.zip", AppPath = server.App, Size = zip.Length }));
            // An empty answer means the download was started.
            Assert.Equal("", await started.Content.ReadAsStringAsync());
            await Operator.WaitFor(() =>
            {
                lock (progress)
                    return progress.Contains(1);
            });
        }
        finally
        {
            // Unsubscribed in finally, so the handler does not outlive the test.
            downloads.DownloadsChange -= record;
        }
        // Downloads are stored under the builds folder, then the app folder, then the file name.
        var local = Path.Combine(BuildsFolder(), server.App, "2.0.7.zip");
        Assert.Equal(zip, File.ReadAllBytes(local));
        Assert.Contains(server.App + "/2.0.7.zip", JArray.Parse(await http.GetStringAsync("api/Download/downloadedbuilds")).Values<string>());

        var manifest = JObject.Parse(await http.GetStringAsync($"api/Download/getmanifest/{server.App}/2.0.7"));
        Assert.Equal("2.0.7", (string)manifest["description"]!["buildVersion"]);
        Assert.Equal("Server.exe", (string)manifest["artifacts"]![0]!["path"]);

        // Remove answers with an empty string and deletes the local file.
        Assert.Equal("", await http.GetStringAsync($"api/Download/remove/{server.App}/2.0.7.zip"));
        Assert.False(File.Exists(local));
        Assert.DoesNotContain(server.App + "/2.0.7.zip", JArray.Parse(await http.GetStringAsync("api/Download/downloadedbuilds")).Values<string>());
    }

    [Fact]
    public async Task Stopdownload_stops_a_running_download()
    {
        var (server, http) = await BuildServer.Default();
        using var _ = server;
        // truncate -s 1G creates a 1 GiB file on the server without writing its bytes, so the
        // download takes long enough to be stopped mid-way.
        server.Run($"truncate -s 1G {server.Folder}/big.zip");
        var errors = new List<Message>();
        EventHandler<WebSocketMessage<Message>> record = (_, m) => errors.Add(m.Body);
        var downloads = ServiceHost.Get<DownloadService>();
        downloads.DownloadError += record;
        var local = Path.Combine(BuildsFolder(), server.App, "big.zip");
        try
        {
            // 1L << 30 is 1,073,741,824 bytes.
            await http.PostAsync("api/Download/downloadlbuild", Operator.Json(new { Filename = "big.zip", AppPath = server.App, Size = 1L << 30 }));
            // Waits until the download is registered and some bytes have reached the local file.
            await Operator.WaitFor(() => downloads.GetDownloads().Any(d => d.AppPath == server.App) && File.Exists(local) && new FileInfo(local).Length > 0);

            Assert.Equal("", await http.GetStringAsync("api/Download/stopdownload/big.zip"));
            Assert.DoesNotContain(downloads.GetDownloads(), d => d.AppPath == server.App);
            // The local size must stay the same over 1.5 s and remain below the full size, so
            // writing has really stopped.
            var size = new FileInfo(local).Length;
            await Task.Delay(1500);
            Assert.Equal(size, new FileInfo(local).Length);
            Assert.True(size < 1L << 30);
            // A stopped download raises no download error.
            Assert.Empty(errors);
        }
        finally
        {
            downloads.DownloadError -= record;
            File.Delete(local);
        }
    }

    [Fact]
    public async Task A_wrong_build_server_password_is_reported_as_the_download_error()
    {
        var (server, http) = await BuildServer.Default();
        using var _ = server;
        server.Upload("1.0.0.zip", Zip());
        // A server row with the wrong password is put straight into the database.
        var wrong = new BuildServerInfo
        {
            Guid = Guid.NewGuid(), BuildsServerHost = "127.0.0.1", BuildsServerDirectory = "/builds", BuildServerLogin = "builds", BuildServerPassword = "wrong"
        };
        using (var db = Startup.dataContext)
        {
            db.BuildServerInfos.Add(wrong);
            db.SaveChanges();
        }
        var errors = new List<Message>();
        EventHandler<WebSocketMessage<Message>> record = (_, m) => errors.Add(m.Body);
        var downloads = ServiceHost.Get<DownloadService>();
        downloads.DownloadError += record;
        try
        {
            Assert.Equal("true", await http.GetStringAsync("api/Download/setdefaultserver/" + wrong.Guid));
            var answer = await http.PostAsync("api/Download/downloadlbuild", Operator.Json(new { Filename = "1.0.0.zip", AppPath = server.App }));
            var error = $"Download {server.App}/1.0.0.zip: Cannot connect to the build server";
            // The answer body and the DownloadError message carry the same text, and the message
            // has the widget type "Error".
            Assert.Equal(error, await answer.Content.ReadAsStringAsync());
            Assert.Equal(("Error", error), (errors.Single().WidgetType, errors.Single().Text));
            // A download that cannot connect creates no app folder.
            Assert.False(Directory.Exists(Path.Combine(BuildsFolder(), server.App)));
        }
        finally
        {
            downloads.DownloadError -= record;
            // The cloud source is made default again, so later tests download from the real
            // server.
            Assert.Equal("true", await http.GetStringAsync("api/Download/setdefaultserver/" + BuildServer.Source));
            using var db = Startup.dataContext;
            db.BuildServerInfos.Remove(db.BuildServerInfos.Single(b => b.Guid == wrong.Guid));
            db.SaveChanges();
        }
    }

    [Fact]
    public async Task Builds_list_returns_the_migrated_manifests_of_the_builds_installed_on_the_agent()
    {
        using var http = await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var agentProgram = AgentStub.Start(port);
        using (var upload = new HttpClient())
            (await upload.PostAsync($"http://127.0.0.1:{port}/echo/uploadmanifest",
                Operator.Json(new ManifestInfo { AppPath = "CityZ/2.0.7", ArtifactManifest = Manifest }))).EnsureSuccessStatusCode();
        var locations = ServiceHost.Get<LocationService>();
        var agent = locations.CreateAgent();
        agent.Name = "PC " + port;
        agent.Port = port;
        agent.Roles = new List<string> { AgentRole.Server };
        agent.PlaygroundGids = new HashSet<int> { 11 };
        Assert.True(locations.UpdateAgent(agent));
        try
        {
            // The builds list needs the agent's info, so this waits for its client to come online.
            await Operator.WaitFor(() => LocationService.Agents[agent.Guid].Client.Online);
            Assert.Equal("true", await http.GetStringAsync("api/Builds/resetmanifests"));
            JToken build = null;
            // The build is found by id 7001, the Gid in the manifest's description.
            await Operator.WaitFor(() =>
                (build = JArray.Parse(http.GetStringAsync("api/Builds/List/1").Result).SingleOrDefault(b => (int)b["id"] == 7001)) != null);
            Assert.Equal("2.0.7", (string)build["description"]!["buildVersion"]);
            Assert.Equal(5, (int)build["description"]!["manifestVersion"]);
            Assert.False((bool)build["description"]!["useSpatialAnchors"]);
            // The agent's answer is a JSON string that holds JSON, so it is deserialized twice.
            // Version 5 there shows the migrated manifest was also written back to the agent.
            var onAgent = await new HttpClient().GetStringAsync($"http://127.0.0.1:{port}/echo/GetGameManifest/CityZ/2.0.7");
            Assert.Equal(5, (int)JObject.Parse(JsonConvert.DeserializeObject<string>(onAgent)!)["Description"]!["ManifestVersion"]);

            // Posting agents without installed versions filters the list, so the build installed
            // only on the real agent does not appear.
            var notOnAgent = await http.PostAsync("api/Builds/List/1", Operator.Json(new[] { new { InstalledVersions = Array.Empty<object>() } }));
            Assert.DoesNotContain(JArray.Parse(await notOnAgent.Content.ReadAsStringAsync()), b => (int)b["id"] == 7001);
        }
        finally
        {
            // The agent is removed in finally, whatever the assertions did.
            locations.DeleteAgent(agent.Guid);
        }
    }
}
