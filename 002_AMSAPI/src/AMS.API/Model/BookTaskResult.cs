/*
 * Reply of BookTaskStatusRequest: a success flag plus the polled booking task.
 */
using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class BookTaskResult
    {
        public bool Result { get; set; }
        public BookTask Task { get; set; }
    }
}
