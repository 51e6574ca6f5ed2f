// Stand-in for the ADB server of a PC with one headset plugged in (no real adb server or device is used): it
// answers the ADB host protocol on 127.0.0.1 (a request is its length in four hex digits and its text; the answer
// OKAY, or FAIL and a message) with host:version, host:devices(-l), host:track-devices and
// host:transport:<serial>, then shell:<command> or sync: (SEND, DATA, DONE) on the simulated headset.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs.Headset
{
    public class AdbServerStub
    {
        private readonly TcpListener _listener;

        public HeadsetDevice Device { get; }

        private AdbServerStub(TcpListener listener, HeadsetDevice device)
        {
            _listener = listener;
            Device = device;
        }

        /// <summary>Starts the ADB server on 127.0.0.1:port with the given headset (a new one if none).</summary>
        public static AdbServerStub Start(int port, HeadsetDevice device = null)
        {
            var server = new AdbServerStub(new TcpListener(IPAddress.Loopback, port), device ?? new HeadsetDevice());
            server._listener.Start();
            Task.Run(server.Accept);
            return server;
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    string request = ReadRequest(stream);
                    switch (request)
                    {
                        case "host:version":
                            // The version is fixed text here; a real adb server reports its own
                            // protocol version.
                            Okay(stream, "0029");
                            return;
                        case "host:devices":
                        case "host:devices-l":
                            Okay(stream, Device.DeviceLine(request.EndsWith("-l")));
                            return;
                        case "host:track-devices":
                            Okay(stream, Device.DeviceLine(false));
                            // the headset stays plugged in: the list is sent again only when the client goes
                            stream.ReadByte();
                            return;
                    }
                    // Only host:transport:<serial> is handled, so adb's host:transport-any and
                    // host:transport-usb get "unknown host service" here; a real server would pick
                    // its one device.
                    if (!request.StartsWith("host:transport:"))
                    {
                        Fail(stream, "unknown host service");
                        return;
                    }
                    if (request.Substring("host:transport:".Length) != Device.Serial)
                    {
                        Fail(stream, $"device '{request.Substring("host:transport:".Length)}' not found");
                        return;
                    }
                    Write(stream, "OKAY");
                    request = ReadRequest(stream);
                    if (request.StartsWith("shell:"))
                    {
                        Write(stream, "OKAY");
                        Write(stream, Device.Shell(request.Substring("shell:".Length)));
                    }
                    else if (request == "sync:")
                    {
                        Write(stream, "OKAY");
                        Sync(stream);
                    }
                    else
                    {
                        Fail(stream, "unknown service");
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        /// <summary>
        /// The file service: SEND "path,mode", DATA chunks, DONE; each file is answered OKAY or FAIL, until QUIT
        /// </summary>
        private void Sync(NetworkStream stream)
        {
            while (true)
            {
                (string id, int length) = ReadSyncHeader(stream);
                // Any other sync request, such as STAT, LIST or RECV, closes the connection here
                // without an answer, while a real adb server serves them.
                if (id != "SEND")
                {
                    return;
                }
                string pathAndMode = Encoding.UTF8.GetString(Read(stream, length));
                string path = pathAndMode.Substring(0, pathAndMode.LastIndexOf(','));
                var content = new MemoryStream();
                while (ReadSyncHeader(stream) is ("DATA", int size))
                {
                    content.Write(Read(stream, size));
                }
                string error = Device.Push(path, content.ToArray());
                byte[] message = Encoding.UTF8.GetBytes(error ?? string.Empty);
                byte[] answer = new byte[8];
                Encoding.ASCII.GetBytes(error == null ? "OKAY" : "FAIL", 0, 4, answer, 0);
                BinaryPrimitives.WriteInt32LittleEndian(answer.AsSpan(4), message.Length);
                stream.Write(answer);
                stream.Write(message);
            }
        }

        private static (string Id, int Length) ReadSyncHeader(NetworkStream stream)
        {
            byte[] header = Read(stream, 8);
            return (Encoding.ASCII.GetString(header, 0, 4), BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4)));
        }

        private static string ReadRequest(NetworkStream stream)
        {
            int length = Convert.ToInt32(Encoding.ASCII.GetString(Read(stream, 4)), 16);
            return Encoding.UTF8.GetString(Read(stream, length));
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] data = new byte[count];
            stream.ReadExactly(data);
            return data;
        }

        private static void Okay(NetworkStream stream, string text)
        {
            Write(stream, "OKAY");
            WriteString(stream, text);
        }

        private static void Fail(NetworkStream stream, string message)
        {
            Write(stream, "FAIL");
            WriteString(stream, message);
        }

        private static void WriteString(NetworkStream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            Write(stream, data.Length.ToString("X4"));
            stream.Write(data);
        }

        private static void Write(NetworkStream stream, string text)
        {
            stream.Write(Encoding.UTF8.GetBytes(text));
        }
    }
}
