/*
 * Activity states of a remote machine; RemoteMachine defaults to Unknown.
 */
namespace AMSproto.RemoteMachine
{
    public enum ActivityStatus
    {
        DELETED,
        STOPPED,
        RUNNING,
        Runned,
        Unknown
    }
}
