using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AMS.API;
using AMSproto.RemoteMachine;
using AMSproto.Tasks;
using AMSprotocol.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using ControlService.Tests.Service;
using Stubs.AMS;
using Xunit;

namespace ControlService.Tests.AMS;

/// <summary>
/// 002's requests against the AMS stand-in, with the task results read from the broker that .ci/run starts
/// (127.0.0.1:5672, user lcs). The token is one header of 002's shared client: these tests run one by one.
/// </summary>
[Collection(nameof(RunningService))]
public class AmsRequestTests : IDisposable
{
    /// <summary>
    /// A random six-digit gid gives each test instance its own queue, amslocation{gid}, on the
    /// shared broker.
    /// </summary>
    private readonly int _locationGid = Random.Shared.Next(100000, 999999);
    private readonly WebApplication _ams;
    private readonly IConnection _rabbit;
    private readonly IModel _channel;
    private readonly BlockingCollection<string> _results = new();

    public AmsRequestTests()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _ams = AmsStub.Start(port, _locationGid);
        // The same static client serves all requests below, with the token "ams-token".
        RequestMethod.Init("ams-token", "127.0.0.1", port, "http");

        _rabbit = new ConnectionFactory { HostName = "127.0.0.1", Port = 5672, UserName = "lcs", Password = "lcs" }.CreateConnection();
        _channel = _rabbit.CreateModel();
        // The queue is declared non-durable, non-exclusive and without auto-delete, so Dispose
        // deletes it explicitly.
        _channel.QueueDeclare($"amslocation{_locationGid}", false, false, false, null);
        var consumer = new EventingBasicConsumer(_channel);
        // The consumer runs on the broker client's thread, and the BlockingCollection hands each
        // message body to the test thread in order of arrival.
        consumer.Received += (_, e) => _results.Add(Encoding.UTF8.GetString(e.Body.ToArray()));
        // autoAck is true, so a message is acknowledged when delivered, whether or not a test
        // reads it.
        _channel.BasicConsume($"amslocation{_locationGid}", true, consumer);
    }

    public void Dispose()
    {
        _channel.QueueDelete($"amslocation{_locationGid}");
        _rabbit.Dispose();
        _ams.StopAsync().Wait();
    }

    private OperationResult<List<RemoteMachine>> NextResult()
    {
        // Waits up to 15 seconds for the next queued result. Without one, the test fails with the
        // given message.
        Assert.True(_results.TryTake(out var json, TimeSpan.FromSeconds(15)), "no task result on the queue");
        return JsonConvert.DeserializeObject<OperationResult<List<RemoteMachine>>>(json);
    }

    [Fact]
    public async Task Booked_machine_comes_over_the_queue_shows_in_the_status_and_unbooks_once()
    {
        var booked = await new BookRequest("region", "talmetia_dev").PostAsync();
        Assert.True(booked.Result, booked.Message);
        var book = NextResult();
        // The queued result must belong to the book task that was just answered: same task id, a
        // completed Book operation, and the gid of this instance.
        Assert.Equal((booked.TaskId, OperationType.Book, AMSproto.Tasks.TaskStatus.COMPLETED, _locationGid),
            (book.Id, book.OperationType, book.Status, book.LocationGid));
        var rm = Assert.Single(book.FinalResult);
        Assert.Equal("127.0.0.1", rm.IpAddress);

        var status = await new GetMachinesRequest().GetAsync();
        Assert.Equal(rm.Guid, Assert.Single(status.RemoteMachines).Guid);
        Assert.Equal(2, status.MachinesMaxAmount);

        var unbooked = await new UnbookRequest(rm.Id).GetAsync();
        Assert.True(unbooked.Result, unbooked.Message);
        var unbook = NextResult();
        Assert.Equal((unbooked.TaskId, OperationType.Unbook, rm.Id), (unbook.Id, unbook.OperationType, Assert.Single(unbook.FinalResult).Id));
        Assert.Empty((await new GetMachinesRequest().GetAsync()).RemoteMachines);
        // A second unbook of a machine that is already free is refused.
        Assert.False((await new UnbookRequest(rm.Id).GetAsync()).Result);
    }

    [Fact]
    public async Task A_wrong_token_is_refused_in_the_answer()
    {
        // Only the token is changed and the domain is kept. The next test's constructor re-inits
        // the client with the right token.
        RequestMethod.Init("wrong-token", RequestMethod.ApiDomain);

        var booked = await new BookRequest("region", "talmetia_dev").PostAsync();
        Assert.False(booked.Result);
        Assert.Contains("token", booked.Message);
        Assert.False((await new UnbookRequest(101).GetAsync()).Result);
        // A refused status request gives no machine list at all, rather than an empty one.
        Assert.Null((await new GetMachinesRequest().GetAsync()).RemoteMachines);
    }
}
