/*
 * Holds only a success or failure status for a command reply.
 */
namespace MaMa.Model
{
    public class CommandResponse
    {
        public CommandResponseStatus Status { get; set; }
    }

    public enum CommandResponseStatus
    {
        Success, Fail
    }
}
