/*
 * Success flag and task id; with no attributes, the JSON keys must match Result and TaskId,
 * ignoring case.
 */
using System;

using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class UnbookTaskResult
    {
        public Boolean Result { get; set; }
        public Int32 TaskId { get; set; }
    }
}
