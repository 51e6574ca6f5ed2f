namespace AMSproto.Tasks
{
    /// <summary>
    /// These go over the wire as numbers by default, so reordering changes the meaning of values
    /// already stored.
    /// </summary>
    public enum TaskStatus
    {
        TODO,
        INPROG,
        DONE,
        CLOSE,
        COMPLETED,
        CLOSED
    }
}
