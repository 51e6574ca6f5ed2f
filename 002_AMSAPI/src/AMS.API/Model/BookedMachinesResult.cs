/*
 * Success flag plus a list of RemoteMachine entries read from the Data field.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace AMS.API.Model
{
    public class BookedMachinesResult
    {
        public bool Result { get; set; }
        public List<RemoteMachine> Data { get; set; }
    }
}
