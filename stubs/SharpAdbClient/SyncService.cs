// Replacement of SharpAdbClient's SyncService (the SharpAdbClient package is not served): pushes files to a
// device through the ADB server's file service (host:transport:<serial>, then sync:). A sync request is a
// four-letter id and a little-endian 32-bit length: SEND "<path>,<mode>", DATA chunks of at most 64 KiB, DONE
// with the file's time; the device answers OKAY, or FAIL and a message.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Threading;

namespace SharpAdbClient
{
    public class SyncService : IDisposable
    {
        private const int MaxDataSize = 64 * 1024;
        private readonly AdbSocket _socket;

        public SyncService(AdbSocket socket, DeviceData device)
        {
            _socket = socket;
            _socket.SendAdbRequest("host:transport:" + device.Serial);
            _socket.SendAdbRequest("sync:");
        }

        /// <summary>
        /// Pushes stream to remotePath; permissions is the file mode as written in octal digits (444 is r--r--r--)
        /// </summary>
        public void Push(Stream stream, string remotePath, int permissions, DateTime timestamp, IProgress<int> progress, CancellationToken cancellationToken)
        {
            int mode = Convert.ToInt32(permissions.ToString(), 8);
            Send("SEND", Encoding.UTF8.GetBytes($"{remotePath},{mode}"));
            byte[] buffer = new byte[MaxDataSize];
            long sent = 0;
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Send("DATA", buffer.AsSpan(0, read).ToArray());
                sent += read;
                if (stream.CanSeek)
                {
                    progress?.Report((int)(100 * sent / Math.Max(1, stream.Length)));
                }
            }
            Send("DONE", Array.Empty<byte>(), (int)new DateTimeOffset(timestamp).ToUnixTimeSeconds());
            string status = Encoding.ASCII.GetString(_socket.Read(4));
            int length = BinaryPrimitives.ReadInt32LittleEndian(_socket.Read(4));
            if (status != "OKAY")
            {
                throw new IOException($"Push of {remotePath} failed: {Encoding.UTF8.GetString(_socket.Read(length))}");
            }
        }

        /// <summary>
        /// Sends a sync request: its id, its length (or, for DONE, the time) and its data
        /// </summary>
        private void Send(string id, byte[] data, int? length = null)
        {
            byte[] header = new byte[8];
            Encoding.ASCII.GetBytes(id, 0, 4, header, 0);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), length ?? data.Length);
            _socket.Send(header);
            _socket.Send(data);
        }

        public void Dispose()
        {
            _socket.Dispose();
        }
    }
}
