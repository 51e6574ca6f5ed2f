/*
 * Readiness states of a remote machine; new instances start as NOT_READY.
 */
namespace AMSproto.RemoteMachine
{
    public enum StateStatus
    {
        SETTINGUP,
        READY,
        NOT_READY
    }
}
