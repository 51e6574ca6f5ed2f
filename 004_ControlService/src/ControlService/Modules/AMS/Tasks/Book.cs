/*
 * Start posts a book request synchronously, using the AMS region and location from the first
 * settings row, and stores the returned task id and message; on success it arms a one-shot timer.
 * HandleTaskResult stops that timer, records the status and raises OnResult with the stored
 * playground id. The caller must subscribe to OnResult and OnTimeout before Start, and must route
 * the matching task result to HandleTaskResult. Any exception in Start is logged and returned as a
 * failed result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AMS.API;
using AMSproto.RemoteMachine;
using AMSproto.Tasks;
using ControlService.DataBaseContext;
using ControlService.Models;
using Serilog;

namespace ControlService.Modules.AMS.Tasks;

/// <summary>
/// A book task on the AMS server: Start asks for the machines and takes the task's id; the task's result comes
/// later over RabbitMQ (<see cref="HandleTaskResult"/>), or the task times out.
/// </summary>
public class Book : IDisposable
{
    public delegate void ResultHandler(Book sender, OperationResult<List<RemoteMachine>> result, int playgroundGid);

    public int BookTaskId { get; private set; }
    public int PlaygroundId { get; private set; }
    public AgentWrapper Agent { get; private set; }

    public string Description { get; private set; }

    public string Status { get; private set; }

    public DateTime CreationTime { get; private set; }

    private const int TimeoutMinutes = 2;
    private System.Timers.Timer _timeout;

    private readonly ILogger log = Log.ForContext(typeof(Book))
        .ForContext("Location", Startup.CurrentLocationGid);

    public event ResultHandler OnResult;
    public event EventHandler<int> OnTimeout;

    public Book(int playgroundGid)
    {
        PlaygroundId = playgroundGid;
        Description = $"Book remote machines for playground {playgroundGid}";
        CreationTime = DateTime.Now;
    }

    /// <summary>
    /// Uses the agent's first playground gid, or 0 when it has none, so PlaygroundId is set before
    /// the agent-specific Description replaces the default one.
    /// </summary>
    public Book(AgentWrapper agent) : this(agent.Model.PlaygroundGids?.FirstOrDefault() ?? 0)
    {
        Agent = agent;
        Description = $"Book remote machine for agent {agent.Model.Name}";
    }

    public BookResult Start(int count, bool force = false)
    {
        try
        {
            using DataContext dataContext = Startup.dataContext;
            var amsSettings = dataContext.SettingsItems.FirstOrDefault().AmsSettings;

            BookRequest request = new BookRequest(amsSettings.Region, amsSettings.Location) { Count = count, Force = force };
            // Blocks on the post. A null answer becomes a result whose Result is false, so TaskId
            // stays 0 and no timer is started.
            BookResult result = request.PostAsync().Result ?? new BookResult { Message = "No answer from AMS" };
            BookTaskId = result.TaskId;
            Status = result.Message;
            if (result.Result)
            {
                // AutoReset is false, so OnTimeout fires only once, two minutes after a successful
                // Start, on a thread-pool thread.
                _timeout = new System.Timers.Timer(TimeSpan.FromMinutes(TimeoutMinutes).TotalMilliseconds) { AutoReset = false };
                _timeout.Elapsed += (_, _) => OnTimeout?.Invoke(this, BookTaskId);
                _timeout.Start();
            }
            return result;
        }
        catch (Exception e)
        {
            log.Error(e, $"Error booking {count} machines");
            Status = e.Message;
            return new BookResult { Result = false, Message = e.Message };
        }
    }

    public void HandleTaskResult(OperationResult<List<RemoteMachine>> result)
    {
        // Stopping the timer first keeps a timeout from being raised after this result has been
        // handled.
        _timeout?.Stop();
        Status = result.Status.ToString();
        OnResult?.Invoke(this, result, PlaygroundId);
    }

    public void Dispose()
    {
        _timeout?.Dispose();
    }
}
