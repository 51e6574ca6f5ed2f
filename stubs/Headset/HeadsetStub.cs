// Stand-in for a VR headset (an Android device) that the control service reaches through ADB and through the gRPC
// service of the Talmetia app on it; no real device is called. Start: the ports from the command line, the ADB
// server's first (default 5037), then the gRPC service's (default 8734, an agent's OculusQuestPort).
using System;
using System.Threading;

namespace Stubs.Headset
{
    public static class HeadsetStub
    {
        public static void Main(string[] args)
        {
            int adbPort = args.Length > 0 ? int.Parse(args[0]) : 5037;
            int grpcPort = args.Length > 1 ? int.Parse(args[1]) : 8734;
            var headset = new HeadsetDevice();
            AdbServerStub.Start(adbPort, headset);
            HeadsetService.Start(grpcPort, headset);
            Console.WriteLine($"Headset {headset.Serial}: ADB server on 127.0.0.1:{adbPort}, Talmetia service on 127.0.0.1:{grpcPort}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
