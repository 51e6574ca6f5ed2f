/*
 * Pairs a list of remote machines with an integer MachinesMaxAmount.
 */
using System.Collections.Generic;
using AMSproto.RemoteMachine;

namespace AMSprotocol.Tasks
{
    public class LocationStatus
    {
        public List<AMSproto.RemoteMachine.RemoteMachine> RemoteMachines { get; set; }
        public int MachinesMaxAmount { get; set; }
    }

}
