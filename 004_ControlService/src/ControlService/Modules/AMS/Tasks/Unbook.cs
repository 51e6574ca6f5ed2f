/*
 * Runs one unbook request for a remote machine and waits for it to finish. Start blocks on the
 * request's task, records the returned task id and message, then raises OnUnbook when the result
 * flag is true, or OnUnbookFail when it is false or any exception is thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AMS.API;
using ControlService.DataBaseContext;
using Serilog;

namespace ControlService.Modules.AMS.Tasks;

public class Unbook : IDisposable
{
    public readonly int RmId;
    public int UnbookTaskId { get; private set; }
    public int PlaygroundId { get; private set; }

    public string Description { get; private set; }

    public string Status { get; private set; }

    public DateTime CreationTime { get; private set; }
    private Task<AMSproto.Tasks.UnbookTaskResult> _result;

    private readonly ILogger log = Log.ForContext(typeof(Unbook))
        .ForContext("Location", Startup.CurrentLocationGid);

    /// <summary>
    /// Both events pass RmId as their argument, so one handler can tell which machine each outcome
    /// belongs to.
    /// </summary>
    public event EventHandler<int>? OnUnbook;
    public event EventHandler<int>? OnUnbookFail;

    public Unbook(int rmId)
    {
        RmId = rmId;
        Description = $"Unbook remote machine with id {rmId}";
        CreationTime = DateTime.Now;
    }

    public void Start()
    {
        try
        {
            DataContext dataContext = Startup.dataContext;
            string accessToken = dataContext.SettingsItems.FirstOrDefault().AmsSettings.Token;

            UnbookRequest request = new UnbookRequest(RmId);
            _result = request.GetAsync();
            // Reading Result blocks the calling thread until the request completes; if the task
            // faults, it throws here and the catch below reports failure.
            UnbookTaskId = _result.Result.TaskId;
            Status = _result.Result.Message;
            _result.Wait();
            OnCompleted();

        }
        catch (Exception e)
        {
            // Failures are logged and turned into an OnUnbookFail event rather than rethrown, so
            // Start never throws to its caller.
            log.Error(e, $"Error removing machine {RmId}");
            OnUnbookFail?.Invoke(this, RmId);
        }
    }

    private void OnCompleted()
    {
        if (!_result.Result.Result)
        {
            OnUnbookFail?.Invoke(this, RmId);
        }
        else
            OnUnbook?.Invoke(this, RmId);
    }
    public void Dispose() { }
}
