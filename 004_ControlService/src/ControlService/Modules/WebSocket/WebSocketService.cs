/*
 * Runs a WatsonWebsocket server and pushes camel-cased JSON to every connected client, sending the
 * full state when a client connects. Each client keeps at most one pending message in a static map
 * keyed by client Guid, and a newer send overwrites the older one. A timer resends whatever is
 * still pending every two seconds. A client's "ack" message or its disconnect clears its entry.
 * The server and the map are static, so the static SendMessage only reaches clients after an
 * instance has been constructed.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Timers;
using ControlService.DataBaseContext;
using ControlService.Models.State;
using WatsonWebsocket;
using Timer = System.Timers.Timer;

namespace ControlService.Modules.WebSocket;

public class WebSocketService
{
    private readonly ILogger _log = Log.ForContext<WebSocketService>();
    private readonly State.StateService _stateService;

    /// <summary>
    /// Static so the static SendMessage can use it; constructing a second instance replaces it.
    /// </summary>
    private static WatsonWsServer _server;
    private readonly Timer _retryTimer;
    private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
    {
        Formatting = Formatting.Indented,
        ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
    };


    /// <summary>
    /// One unacknowledged message per client. An ack carries no id, so it clears whatever message
    /// is pending for that client.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, object> _pendingMessages = new ConcurrentDictionary<Guid, object>();

    public WebSocketService(State.StateService stateService)
    {
        // Interval is 2000 ms; AutoReset below makes it fire repeatedly rather than once.
        _retryTimer = new Timer(2000); 
        _stateService = stateService;

        DataContext db = Startup.dataContext;
        // With no settings row, or a null ServiceWSPort, the port falls back to 8080; otherwise
        // the stored value is used as is.
        int port = db.SettingsItems.FirstOrDefault()?.ServiceWSPort ?? 8080;
        _server = new WatsonWsServer("*", port);
        _server.ClientConnected += ClientConnected;
        _server.ClientDisconnected += ClientDisconnected;
        _server.MessageReceived += MessageReceived;
        _server.AcceptInvalidCertificates = false;
        _server.StartAsync();

        _retryTimer.Elapsed += RetryPendingMessages;
        _retryTimer.AutoReset = true;
        _retryTimer.Enabled = true;
    }

    private void ClientConnected(object sender, ConnectionEventArgs args)
    {
        _log.Information($"Client connected: {args.Client}");

        // Goes through SendObject, so the full state is sent to every listed client, not only the
        // new one, and becomes pending for each of them.
        SendObject(this,
            new WebSocketMessage<FullState>
            {
                Body = _stateService.GetFullState().Result,
                Type = MessageType.Fullstate
            });
    }

    private void ClientDisconnected(object sender, DisconnectionEventArgs args)
    {
        _log.Information($"Client disconnected: {args.Client}");
        _server.DisconnectClient(args.Client.Guid);
            
        // Clearing the entry stops the timer from resending to this client.
        _pendingMessages.TryRemove(args.Client.Guid, out _);
    }

    private void MessageReceived(object sender, MessageReceivedEventArgs args)
    {
        var messageString = Encoding.UTF8.GetString(args.Data);
        // Newtonsoft matches property names case-insensitively by default, so {"type":"ack"} fills
        // Type; the value itself must be exactly "ack". Text that is not JSON makes
        // DeserializeObject throw.
        var ackMessage = JsonConvert.DeserializeObject<AckMessage>(messageString);
        if (ackMessage != null && ackMessage.Type == "ack")
        {
            _pendingMessages.TryRemove(args.Client.Guid, out _);
        }
    }

    public void SendObject(object source, EventArgs obj)
    {
        // Serialized once; the same bytes go to each client.
        var jsonObject = JsonConvert.SerializeObject(obj, _jsonSerializerSettings);

        foreach (var client in _server.ListClients())
        {
            if (client.Guid == Guid.Empty)
            {
                return;
            }

            // The message is recorded before sending, so the timer resends it until an ack
            // arrives.
            _pendingMessages[client.Guid] = obj;

            _server.SendAsync(client.Guid, Encoding.UTF8.GetBytes(jsonObject), WebSocketMessageType.Binary);
        }
    }

    public static void SendMessage(WebSocketMessage<Message> message)
    {
        // Serializes before checking for a server; with no server it returns and nothing is
        // queued.
        var jsonObject = JsonConvert.SerializeObject(message, _jsonSerializerSettings);
        if (_server == null)
        {
            return;
        }

        foreach (var client in _server.ListClients())
        {
            _pendingMessages[client.Guid] = message;
            _server.SendAsync(client.Guid, Encoding.UTF8.GetBytes(jsonObject), WebSocketMessageType.Binary);
        }
    }

    private void RetryPendingMessages(object sender, ElapsedEventArgs e)
    {
        // ToList takes a snapshot, so entries can be removed while looping.
        foreach (var message in _pendingMessages.ToList())
        {
            if (message.Value != null) // Перевірка наявності повідомлення
            {
                var jsonObject = JsonConvert.SerializeObject(message.Value, _jsonSerializerSettings);
                // Clients are listed again on each tick; an entry whose client is no longer listed
                // is dropped instead of resent.
                var client = _server.ListClients().FirstOrDefault(c => c.Guid == message.Key);
                if (client != null)
                {
                    _server.SendAsync(client.Guid, Encoding.UTF8.GetBytes(jsonObject), WebSocketMessageType.Binary);
                }
                else
                {
                    _pendingMessages.TryRemove(message.Key, out _);
                }
            }
        }
    }
}

public class AckMessage
{
    public string? Type { get; set; }
}
