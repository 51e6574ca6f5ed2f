// Stand-in for the WatsonWebsocket library, which is not served: a WebSocket server with the members
// ControlService's WebSocketService calls (StartAsync, ListClients, SendAsync, DisconnectClient and the
// three events), written on ASP.NET Core's Kestrel and System.Net.WebSockets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace WatsonWebsocket
{
    public class ClientMetadata
    {
        public Guid Guid { get; } = Guid.NewGuid();
        public string Ip { get; internal set; }
        public int Port { get; internal set; }
        internal System.Net.WebSockets.WebSocket Socket { get; set; }
        internal SemaphoreSlim SendLock { get; } = new SemaphoreSlim(1, 1);

        public override string ToString() => $"[{Guid}] {Ip}:{Port}";
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ClientMetadata Client { get; internal set; }
    }

    public class DisconnectionEventArgs : EventArgs
    {
        public ClientMetadata Client { get; internal set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public ClientMetadata Client { get; internal set; }
        public byte[] Data { get; internal set; }
    }

    public class WatsonWsServer
    {
        private readonly string _host;
        private readonly int _port;
        private readonly ConcurrentDictionary<Guid, ClientMetadata> _clients = new();
        private WebApplication _app;

        public event EventHandler<ConnectionEventArgs> ClientConnected;
        public event EventHandler<DisconnectionEventArgs> ClientDisconnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Kept for the callers; plain ws:// has no certificates to check.</summary>
        public bool AcceptInvalidCertificates { get; set; }

        public WatsonWsServer(string hostname = "localhost", int port = 9000)
        {
            _host = hostname;
            _port = port;
        }

        public Task StartAsync(CancellationToken token = default)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://{_host}:{_port}");
            _app = builder.Build();
            _app.UseWebSockets();
            _app.Run(Accept);
            return _app.StartAsync(token);
        }

        public IEnumerable<ClientMetadata> ListClients() => _clients.Values.ToList();

        public async Task<bool> SendAsync(Guid guid, byte[] data, WebSocketMessageType msgType = WebSocketMessageType.Text, CancellationToken token = default)
        {
            if (!_clients.TryGetValue(guid, out var client) || client.Socket.State != WebSocketState.Open)
                return false;
            await client.SendLock.WaitAsync(token);
            try
            {
                await client.Socket.SendAsync(data, msgType, true, token);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                client.SendLock.Release();
            }
        }

        public void DisconnectClient(Guid guid)
        {
            if (_clients.TryRemove(guid, out var client))
                client.Socket.Abort();
        }

        private async Task Accept(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            var client = new ClientMetadata
            {
                Ip = context.Connection.RemoteIpAddress?.ToString(),
                Port = context.Connection.RemotePort,
                Socket = await context.WebSockets.AcceptWebSocketAsync()
            };
            _clients[client.Guid] = client;
            ClientConnected?.Invoke(this, new ConnectionEventArgs { Client = client });
            try
            {
                await Receive(client, context.RequestAborted);
            }
            finally
            {
                if (_clients.ContainsKey(client.Guid))
                    ClientDisconnected?.Invoke(this, new DisconnectionEventArgs { Client = client });
                _clients.TryRemove(client.Guid, out _);
            }
        }

        private async Task Receive(ClientMetadata client, CancellationToken token)
        {
            var buffer = new byte[65536];
            var message = new List<byte>();
            while (client.Socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result;
                try
                {
                    result = await client.Socket.ReceiveAsync(buffer, token);
                }
                catch (Exception)
                {
                    return;
                }
                if (result.MessageType == WebSocketMessageType.Close)
                    return;
                message.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                if (!result.EndOfMessage)
                    continue;
                MessageReceived?.Invoke(this, new MessageReceivedEventArgs { Client = client, Data = message.ToArray() });
                message.Clear();
            }
        }
    }
}
