// Replacement of SharpAdbClient's AdbSocket (the SharpAdbClient package is not served): one TCP connection to
// the ADB server of this machine, speaking the ADB host protocol. A request is its length in four hex digits
// and its text; the server answers OKAY, or FAIL and a message sent as its length in four hex digits and its text.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SharpAdbClient
{
    public class AdbSocket : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();
        private readonly NetworkStream _stream;

        /// <summary>
        /// Connects to the ADB server at endPoint. Callers name the local server by its standard address,
        /// 127.0.0.1:5037; that address stands for AdbClient.DefaultEndPoint, where the server of this machine is.
        /// </summary>
        public AdbSocket(EndPoint endPoint)
        {
            var address = (IPEndPoint)endPoint;
            if (IPAddress.IsLoopback(address.Address) && address.Port == AdbClient.AdbServerPort)
            {
                address = AdbClient.DefaultEndPoint;
            }
            _client.Connect(address);
            _stream = _client.GetStream();
        }

        /// <summary>
        /// Sends a request and reads the server's answer; a FAIL throws with the server's message
        /// </summary>
        public void SendAdbRequest(string request)
        {
            byte[] text = Encoding.UTF8.GetBytes(request);
            Send(Encoding.ASCII.GetBytes(text.Length.ToString("X4")));
            Send(text);
            string status = Encoding.ASCII.GetString(Read(4));
            if (status == "FAIL")
            {
                throw new IOException(ReadString());
            }
            if (status != "OKAY")
            {
                throw new IOException($"Unexpected answer of the ADB server: {status}");
            }
        }

        /// <summary>
        /// Reads a string sent as its length in four hex digits and its text
        /// </summary>
        public string ReadString()
        {
            int length = Convert.ToInt32(Encoding.ASCII.GetString(Read(4)), 16);
            return Encoding.UTF8.GetString(Read(length));
        }

        /// <summary>
        /// Reads what the server sends until it closes the connection (the output of a shell command)
        /// </summary>
        public string ReadToEnd()
        {
            using var reader = new StreamReader(_stream, Encoding.UTF8, false, 4096, true);
            return reader.ReadToEnd();
        }

        public void Send(byte[] data)
        {
            _stream.Write(data, 0, data.Length);
        }

        public byte[] Read(int count)
        {
            byte[] data = new byte[count];
            _stream.ReadExactly(data);
            return data;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
