/*
 * Wraps a hardware report with the time it was requested and a free-text status string.
 */
using HTTPProtocol.Models.Settings;
using System;

namespace HTTPProtorol.Models.HealthCheck
{
    public class SystemComponentsViewModel
    {
        public SystemComponentsViewModel() { }

        public DateTime RequestTime { get; set; }
        public string Status { get; set; }


        public HTTPProtocol.Models.HealthCheck.SystemComponents HealthCheckReport { get; set; }



    }

}
