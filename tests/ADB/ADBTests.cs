using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ControlService.Tests.ADB;

/// <summary>api/ADB on the first headset the ADB server sees: the stand-in of <see cref="TestHeadset"/>.</summary>
[Collection(nameof(RunningService))]
public class ADBTests
{
    private const string Arena = "com.talmetia.arena", RecordAudio = "android.permission.RECORD_AUDIO";

    /// <summary>
    /// Each call also asserts the package version. The result is null when RECORD_AUDIO is not
    /// among the listed runtime permissions, because SingleOrDefault gives null and the ?[] index
    /// then gives null too.
    /// </summary>
    private static async Task<bool?> RecordAudioGranted(HttpClient http)
    {
        var info = JObject.Parse(await http.GetStringAsync($"api/ADB/packageinfo/{Arena}"));
        Assert.Equal("2.3", (string)info["version"]);
        return (bool?)info["runtimePermissions"]!.SingleOrDefault(p => (string)p["name"] == RecordAudio)?["enabled"];
    }

    [Fact]
    public async Task Packageinfo_reads_the_version_and_permissions_that_packageupdatepermission_changes()
    {
        using var http = new HttpClient { BaseAddress = RunningService.Http };
        // The package must start without RECORD_AUDIO granted.
        Assert.False(await RecordAudioGranted(http));

        Assert.Equal("true", await http.GetStringAsync($"api/ADB/packageupdatepermission/{Arena}/{RecordAudio}/true"));
        Assert.True(await RecordAudioGranted(http));

        Assert.Equal("true", await http.GetStringAsync($"api/ADB/packageupdatepermission/{Arena}/{RecordAudio}/false"));
        Assert.False(await RecordAudioGranted(http));
    }

    [Fact]
    public async Task Installapk_installs_a_package_that_uninstallapk_removes()
    {
        using var http = new HttpClient { BaseAddress = RunningService.Http };
        using var form = new MultipartFormDataContent { { new ByteArrayContent(new byte[50_000]), "file", "com.example.vrgame.apk" } };
        Assert.Equal("true", await (await http.PostAsync("api/ADB/installapk", form)).Content.ReadAsStringAsync());
        await Operator.WaitFor(() => { lock (TestHeadset.Device) return TestHeadset.Device.Packages.ContainsKey("com.example.vrgame"); });
        // This checks the service's copy of the upload in the working directory, which is named
        // after the form's file name.
        await Operator.WaitFor(() => !File.Exists(Path.Combine(Environment.CurrentDirectory, "com.example.vrgame.apk")));

        Assert.Equal("true", await http.GetStringAsync("api/ADB/uninstallapk/com.example.vrgame"));
        lock (TestHeadset.Device)
            Assert.DoesNotContain("com.example.vrgame", TestHeadset.Device.Packages.Keys);
    }
}
