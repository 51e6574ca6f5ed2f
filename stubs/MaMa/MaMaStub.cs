// Stand-in for the matchmaking (MaMa) server, a game's server that matches players across locations and
// commands each location's control service, and for the remote MM service that gives headsets their
// launch arguments; neither can be had here. This one sends the commands it is told (POST /send/{gid},
// a command's JSON) to the RabbitMQ queue lcs{gid}, records the commands that MaMa.API's PostCommand posts
// to it (POST /command, signed "Authorization: Token <secret>"; read back at GET /commands), and keeps the
// sessions that MM.Talmetia.Tech.Api launches and finishes (the playground token in the cookie "token";
// read back at GET /sessions). Its secret and broker are in mama.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MaMa.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;

namespace Stubs.MaMa
{
    public static class MaMaStub
    {
        public static void Main(string[] args) => Start(int.Parse(args[0])).WaitForShutdown();

        /// <summary>Builds and starts the stand-in on 127.0.0.1:port.</summary>
        public static WebApplication Start(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var server = new MaMaServer(JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mama.json"))));
            app.MapPost("send/{gid:int}", c => server.Answer(c, body => server.Send((string)c.Request.RouteValues["gid"], body)));
            app.MapPost("command", c => server.Answer(c, body => server.Record(c.Request.Headers.Authorization.ToString(), body)));
            app.MapGet("commands", c => server.Answer(c, _ => server.Commands()));
            app.MapPost("mm/lcs/api/launch", c => server.Answer(c, body => server.Launch(c.Request.Cookies["token"], body)));
            app.MapGet("mm/lcs/api/finish/{guid:guid}", c => server.Answer(c, _ =>
                server.Finish(c.Request.Cookies["token"], (string)c.Request.RouteValues["guid"])));
            app.MapGet("sessions", c => server.Answer(c, _ => server.Sessions()));
            app.Lifetime.ApplicationStopped.Register(server.Dispose);
            app.Start();
            return app;
        }
    }

    /// <summary>
    /// The recorded commands, the MM sessions by guid and the broker channel.
    /// </summary>
    class MaMaServer : IDisposable
    {
        private readonly string _secret;
        private readonly ConnectionFactory _factory;
        private IConnection _connection;
        private IModel _channel;
        private readonly List<JObject> _commands = new List<JObject>();
        private readonly Dictionary<string, JObject> _sessions = new Dictionary<string, JObject>();
        private readonly object _lock = new object();

        public MaMaServer(JObject config)
        {
            _secret = (string)config["Secret"];
            _factory = config["RabbitMQ"].ToObject<ConnectionFactory>();
        }

        /// <summary>
        /// Reads the JSON body, computes the answer and writes it; an UnauthorizedAccessException is 401 and
        /// a body that is no command is 400.
        /// </summary>
        public async Task Answer(HttpContext context, Func<JObject, object> compute)
        {
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            object answer;
            try
            {
                lock (_lock)
                    answer = compute(string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text));
            }
            catch (UnauthorizedAccessException)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                answer = new CommandResponse { Status = CommandResponseStatus.Fail };
            }
            catch (JsonException e)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                answer = new { Error = e.Message };
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(answer));
        }

        /// <summary>Sends a command to the location gid's queue, as the matchmaking server does.</summary>
        public object Send(string gid, JObject command)
        {
            command.ToObject<Command>();
            string queue = "lcs" + gid;
            _connection ??= _factory.CreateConnection();
            _channel ??= _connection.CreateModel();
            _channel.QueueDeclare(queue, false, false, false, null);
            _channel.BasicPublish("", queue, null, Encoding.UTF8.GetBytes(command.ToString(Formatting.None)));
            return new { Queue = queue };
        }

        public object Record(string authorization, JObject command)
        {
            if (authorization != "Token " + _secret)
                throw new UnauthorizedAccessException();
            command.ToObject<Command>();
            _commands.Add(command);
            return new CommandResponse { Status = CommandResponseStatus.Success };
        }

        public object Commands() => _commands;

        public object Launch(string token, JObject session)
        {
            var guid = (string)session["SessionGuid"];
            if (token == null || token != (string)session["PlaygroundToken"])
                return Result(guid, false, "Validation error");
            session["Active"] = true;
            _sessions[guid] = session;
            return Result(guid, true, string.Empty);
        }

        public object Finish(string token, string guid)
        {
            if (!_sessions.TryGetValue(guid, out var session) || (bool)session["Active"] != true)
                return Result(guid, false, $"No active session {guid}");
            if (token != (string)session["PlaygroundToken"])
                return Result(guid, false, "Validation error");
            session["Active"] = false;
            return Result(guid, true, string.Empty);
        }

        public object Sessions() => _sessions.Values.ToList();

        private static object Result(string guid, bool success, string message) =>
            new { Value = guid, Success = success, Message = message };

        public void Dispose()
        {
            _channel?.Dispose();
            _connection?.Dispose();
        }
    }
}
