/*
 * Four task states valued 0 to 3; UnbookTask deserializes task_status into this enum.
 */
namespace AMS.API.Model
{
    public enum TaskStatus
    {
        TODO, INPROG, DONE, CLOSE
    }
}
