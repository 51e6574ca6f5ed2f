/*
 * Why a machine last stopped; new machines default to NeverUsed.
 */
namespace AMSproto.RemoteMachine
{
    public class StopReasonType
    {
        public enum StopReason
        {
            ByUser,
            ByAMS,
            ByError,
            NeverUsed
        }
    }
}
