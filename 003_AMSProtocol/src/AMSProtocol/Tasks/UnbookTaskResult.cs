/*
 * Unbooking reply: success flag, task id and a message.
 */
namespace AMSproto.Tasks
{
    public class UnbookTaskResult
    {
        public bool Result { get; set; }
        public int TaskId{get;set;}
        public string Message { get; set; }
    }
}
