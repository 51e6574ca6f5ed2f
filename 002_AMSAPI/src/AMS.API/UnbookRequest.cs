/*
 * Unbook call: the machine id goes into the path, so 12 gives api/rm/unbook/12, and the reply is
 * read as AMSproto.Tasks.UnbookTaskResult.
 */
using System;

using Newtonsoft.Json;

namespace AMS.API
{
    using AMS.API.Model;

    public class UnbookRequest : RequestMethod<AMSproto.Tasks.UnbookTaskResult>
    {
        protected override String Uri => $"api/rm/unbook/{RemoteMachineId}";

        public int RemoteMachineId { get; set; }

        public UnbookRequest(int remoteMachineId)
        {
            RemoteMachineId = remoteMachineId;
        }
    }
}
