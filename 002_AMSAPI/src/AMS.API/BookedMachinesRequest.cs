using System;

using AMS.API.Model;

using Newtonsoft.Json;

namespace AMS.API
{
    /// <summary>
    /// Replies deserialize into BookedMachinesResult, whose Data holds the machine list.
    /// </summary>
    public class BookedMachinesRequest : RequestMethod<BookedMachinesResult>
    {
        // NOTE: Not used, but declared in abstract class RequestMethod
        protected override String Uri => throw new NotSupportedException();
    }
}
