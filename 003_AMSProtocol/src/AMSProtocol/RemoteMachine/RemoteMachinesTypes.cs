/*
 * Kinds of remote machine; RemoteMachine.Type defaults to Game.
 */
namespace AMSproto.RemoteMachine
{
    public class RemoteMachinesTypes
    {
        public enum MachineType
        {
            Server,
            Game
        }
    }
}
