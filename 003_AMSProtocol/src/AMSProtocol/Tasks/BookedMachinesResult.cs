/*
 * Success flag with a list of RemoteMachine records as Data.
 */
using System.Collections.Generic;
using AMSproto.RemoteMachine;

namespace AMSproto.Tasks
{
    public class BookedMachinesResult
    {
        public bool Result { get; set; }
        public List<RemoteMachine.RemoteMachine> Data { get; set; }
    }
}
