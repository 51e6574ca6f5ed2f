// Stand-in for a VR headset (an Android device) that the control service reaches through ADB; no real device
// is called. Start: the ports from the command line, the ADB server's first (default 5037).
using System;
using System.Threading;

namespace Stubs.Headset
{
    public static class HeadsetStub
    {
        public static void Main(string[] args)
        {
            int adbPort = args.Length > 0 ? int.Parse(args[0]) : 5037;
            var headset = new HeadsetDevice();
            AdbServerStub.Start(adbPort, headset);
            Console.WriteLine($"Headset {headset.Serial}: ADB server on 127.0.0.1:{adbPort}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
