/*
 * Booking result wrapping an OperationResult whose final result is a RemoteMachine.
 */
namespace AMSproto.Tasks
{
    public class BookTaskResult
    {
        public bool Result { get; set; }
        public OperationResult<RemoteMachine.RemoteMachine> Task { get; set; }
    }
}
