using System.Net;
using System.Runtime.CompilerServices;
using ControlService.Tests.Service;
using SharpAdbClient;
using Stubs.Headset;

namespace ControlService.Tests.ADB;

/// <summary>
/// The headset plugged into this PC: the ADB stand-in, started when the tests load, so that the service's ADB endpoint
/// points at it before the service starts; the ADB tests share it and run one at a time.
/// </summary>
internal static class TestHeadset
{
    public static AdbServerStub Server { get; private set; }

    public static HeadsetDevice Device => Server.Device;

    /// <summary>
    /// ModuleInitializer runs once when the test assembly loads, ahead of every fixture and test.
    /// </summary>
    [ModuleInitializer]
    internal static void Start()
    {
        var port = RunningService.FreePort();
        Server = AdbServerStub.Start(port);
        AdbClient.DefaultEndPoint = new IPEndPoint(IPAddress.Loopback, port);
    }
}
