/*
 * Status query for a booking task: TaskId goes into the path, so 42 gives api/rm/book/42/status,
 * and the reply is read as BookTaskResult.
 */
using System;

using AMS.API.Model;

using Newtonsoft.Json;

namespace AMS.API
{
    public class BookTaskStatusRequest : RequestMethod<BookTaskResult>
    {
        protected override String Uri => $"api/rm/book/{TaskId}/status";

        public int TaskId { get; }

        public BookTaskStatusRequest(int taskId)
        {
            TaskId = taskId;
        }
    }
}
