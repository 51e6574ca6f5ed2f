/*
 * Adds no fields; Cmd keeps its enum default, ServerStatus, unless set.
 */
namespace MaMa.Model
{
    public class ServerStatusCommand : Command
    {
    }
}
