// Stand-in for the AMS server, the maker's server that books remote machines (cloud PCs that run the
// games) for a location and commands them; it cannot be had here. This one keeps a pool of remote
// machines from ams.json beside it (or the file it is given), books them for one location, frees them
// and reports the location's status over HTTP as 002's requests call it (the token in
// "Authorization: Token <t>"), and publishes each task's result, an OperationResult<List<RemoteMachine>>,
// to the RabbitMQ queue amslocation{gid} after the task's ETA, as 004's AMS Service reads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AMSproto.RemoteMachine;
using AMSproto.Tasks;
using AMSprotocol.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;

namespace Stubs.AMS
{
    public static class AmsStub
    {
        /// <summary>args: port, location gid.</summary>
        public static void Main(string[] args) => Start(int.Parse(args[0]), int.Parse(args[1])).WaitForShutdown();

        /// <summary>
        /// Builds and starts the stand-in on 127.0.0.1:port for the location locationGid, with its pool,
        /// token and broker from dataFile (ams.json beside it when null).
        /// </summary>
        public static WebApplication Start(int port, int locationGid, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var data = JObject.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "ams.json")));
            var server = new AmsServer(data, locationGid);
            app.MapPost("api/rm/book", c => server.Answer(c, body => server.Book((int?)body["count"] ?? 1, (bool?)body["force"] ?? false)));
            app.MapGet("api/rm/unbook/{rmId:int}", c => server.Answer(c, _ => server.Unbook(int.Parse((string)c.Request.RouteValues["rmId"]))));
            app.MapGet("api/location/status", c => server.Answer(c, _ => server.Status()));
            app.Lifetime.ApplicationStopped.Register(server.Dispose);
            app.Start();
            return app;
        }
    }

    /// <summary>
    /// The pool and the tasks. A machine is booked while its CurrentLocationUsing is the location's gid.
    /// </summary>
    class AmsServer : IDisposable
    {
        private readonly string _token;
        private readonly int _locationGid, _maxAmount, _etaSeconds;
        private readonly List<RemoteMachine> _machines;
        private readonly ConnectionFactory _factory;
        private IConnection _connection;
        private IModel _channel;
        private int _lastTaskId;
        private readonly object _lock = new object();

        public AmsServer(JObject data, int locationGid)
        {
            _token = (string)data["Token"];
            _maxAmount = (int)data["MachinesMaxAmount"];
            _etaSeconds = (int)data["EtaSeconds"];
            _locationGid = locationGid;
            _machines = data["RemoteMachines"].ToObject<List<RemoteMachine>>();
            foreach (var rm in _machines)
            {
                rm.OwningStatus = OwningStatusType.OwningStatus.Free;
                rm.CurrentLocationUsing = -1;
            }
            _factory = data["RabbitMQ"].ToObject<ConnectionFactory>();
        }

        /// <summary>
        /// Checks the token, computes the answer from the JSON body and writes it; a wrong token is 401 with
        /// Result false, as the request layer reads every answer.
        /// </summary>
        public async Task Answer(HttpContext context, Func<JObject, object> compute)
        {
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            object answer;
            if (context.Request.Headers.Authorization.ToString() != "Token " + _token)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                answer = new { Result = false, Message = "Invalid token." };
            }
            else
            {
                lock (_lock)
                    answer = compute(string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text));
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(answer));
        }

        /// <summary>
        /// Books count free machines; the location holds at most MachinesMaxAmount unless force.
        /// </summary>
        public BookResult Book(int count, bool force)
        {
            var free = _machines.Where(m => m.CurrentLocationUsing == -1).Take(count).ToList();
            if (free.Count < count)
                return new BookResult { Result = false, Message = $"Only {free.Count} free remote machines, {count} asked" };
            if (!force && _machines.Count(m => m.CurrentLocationUsing == _locationGid) + count > _maxAmount)
                return new BookResult { Result = false, Message = $"The location may hold {_maxAmount} remote machines" };

            foreach (var rm in free)
            {
                rm.CurrentLocationUsing = _locationGid;
                rm.OwningStatus = OwningStatusType.OwningStatus.Provided;
                rm.ActivityStatus = ActivityStatus.RUNNING;
                rm.State = StateStatus.READY;
                rm.LastBookTime = DateTime.UtcNow;
            }
            int id = ++_lastTaskId;
            Publish(id, OperationType.Book, $"Book {count} remote machines", free);
            return new BookResult { Result = true, TaskId = id, Eta = _etaSeconds, Message = $"Book task {id} is in progress" };
        }

        public UnbookTaskResult Unbook(int rmId)
        {
            var rm = _machines.FirstOrDefault(m => m.Id == rmId && m.CurrentLocationUsing == _locationGid);
            if (rm == null)
                return new UnbookTaskResult { Result = false, Message = $"Remote machine {rmId} is not booked by the location" };

            rm.CurrentLocationUsing = -1;
            rm.OwningStatus = OwningStatusType.OwningStatus.Free;
            rm.ActivityStatus = ActivityStatus.STOPPED;
            rm.LastStopReason = StopReasonType.StopReason.ByUser;
            rm.LastUnBookTime = DateTime.UtcNow;
            int id = ++_lastTaskId;
            Publish(id, OperationType.Unbook, $"Unbook remote machine {rmId}", new List<RemoteMachine> { rm });
            return new UnbookTaskResult { Result = true, TaskId = id, Message = $"Unbook task {id} is in progress" };
        }

        public LocationStatus Status() => new LocationStatus
        {
            RemoteMachines = _machines.Where(m => m.CurrentLocationUsing == _locationGid).ToList(),
            MachinesMaxAmount = _maxAmount
        };

        /// <summary>
        /// The task's result as it stands now, sent to amslocation{gid} once its ETA has passed.
        /// </summary>
        private void Publish(int taskId, OperationType type, string description, List<RemoteMachine> machines)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new OperationResult<List<RemoteMachine>>
            {
                Id = taskId,
                Success = true,
                Status = AMSproto.Tasks.TaskStatus.COMPLETED,
                Description = description,
                FinalResult = machines,
                LocationGid = _locationGid,
                OperationType = type,
                CompletedTime = DateTime.UtcNow.AddSeconds(_etaSeconds)
            }));
            string queue = $"amslocation{_locationGid}";
            Task.Delay(_etaSeconds * 1000).ContinueWith(_ =>
            {
                try
                {
                    lock (_lock)
                    {
                        _connection ??= _factory.CreateConnection();
                        _channel ??= _connection.CreateModel();
                        _channel.QueueDeclare(queue, false, false, false, null);
                        _channel.BasicPublish("", queue, null, body);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"AMS stand-in: task {taskId} not published to {queue}: {e.Message}");
                }
            });
        }

        public void Dispose()
        {
            _channel?.Dispose();
            _connection?.Dispose();
        }
    }
}
