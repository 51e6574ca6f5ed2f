/*
 * Ownership states of a remote machine; new RemoteMachine instances default to Holded.
 */
namespace AMSproto.RemoteMachine
{
    public class OwningStatusType
    {
        public enum OwningStatus
        {
            Free,
            Closed,
            Provided,
            Holded,
        }
    }
}
