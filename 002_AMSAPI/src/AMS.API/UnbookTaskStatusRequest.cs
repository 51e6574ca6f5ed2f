/*
 * Status query for an unbook task: 9 gives api/rm/9/status, with no book segment, and the reply is
 * read as UnbookTaskResult.
 */
using System;

namespace AMS.API
{
    using AMS.API.Model;

    using Newtonsoft.Json;

    public class UnbookTaskStatusRequest : RequestMethod<UnbookTaskResult>
    { 
        protected override String Uri => $"api/rm/{TaskId}/status";

        public int TaskId { get; }

        public UnbookTaskStatusRequest(int taskId)
        {
            TaskId = taskId;
        }
    }
}
