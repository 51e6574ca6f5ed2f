namespace ControlService.Models
{
    /// <summary>
    /// Where a session stands, from its preparation to its end.
    /// </summary>
    public enum SessionState
    {
        Pending,
        Ready,
        Started,
        Finished,
        TimeOut,
        Canceled
    }
}
