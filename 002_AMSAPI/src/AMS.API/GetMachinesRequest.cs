using System;

namespace AMS.API
{
    /// <summary>
    /// The remote machines the AMS server holds for this location, and how many it may hold.
    /// </summary>
    public class GetMachinesRequest : RequestMethod<AMSprotocol.Tasks.LocationStatus>
    {
        protected override String Uri => "api/location/status";
    }
}
