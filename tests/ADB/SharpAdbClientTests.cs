using System.Net;
using System.Text;
using ControlService.Tests.Service;
using SharpAdbClient;
using SharpAdbClient.DeviceCommands;
using Stubs.Headset;
using Xunit;

namespace ControlService.Tests.ADB
{
    /// <summary>The SharpAdbClient replacement's ADB host protocol against the headset stand-in hosted in this process.</summary>
    [Collection(nameof(RunningService))]
    public class SharpAdbClientTests
    {
        [Fact]
        public void PushesAFileAndInstallsAPackageOnTheHeadset()
        {
            var headset = TestHeadset.Server;
            var apk = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "com.example.game.apk");
            Directory.CreateDirectory(Path.GetDirectoryName(apk));
            File.WriteAllBytes(apk, new byte[100_000]);
            try
            {
                var client = new AdbClient();
                var device = Assert.Single(client.GetDevices());
                Assert.Equal(("Quest_2", DeviceState.Online), (device.Model, device.State));

                // as ADBService names the server: the standard address stands for DefaultEndPoint
                using (var sync = new SyncService(new AdbSocket(new IPEndPoint(IPAddress.Loopback, 5037)), device))
                    sync.Push(new MemoryStream(Encoding.UTF8.GetBytes("{\"token\":\"t\"}")), "/sdcard/UE4Game/TalmetiaGlobalSettings.json", 444, DateTime.Now, null, CancellationToken.None);
                Assert.Equal("{\"token\":\"t\"}", Encoding.UTF8.GetString(headset.Device.Files["/sdcard/UE4Game/TalmetiaGlobalSettings.json"]));

                var manager = new PackageManager(client, device);
                Assert.DoesNotContain("com.example.game", manager.Packages.Keys);
                manager.InstallPackage(apk, false);
                Assert.Equal("/data/app/com.example.game-1/base.apk", new PackageManager(client, device).Packages["com.example.game"]);
                Assert.DoesNotContain("/data/local/tmp/com.example.game.apk", headset.Device.Files.Keys);
                Assert.Throws<InvalidOperationException>(() => manager.InstallPackage(apk, false));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(apk), true);
            }
        }
    }
}
