/*
 * Exposes two GET endpoints keyed by a GUID: one asks HealthCheckService to create a report under
 * that identifier, the other returns the service's HTML for it. The same GUID links the two calls.
 */
using ControlService.Modules.HealthCheck;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net.Http;
using System.Net.Sockets;

namespace ControlService.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class HealthCheckController : ControllerBase
    {
        private readonly HealthCheckService _healthCheckService;

        public HealthCheckController(HealthCheckService healthCheckService)
        {
            _healthCheckService = healthCheckService;
        }

        [HttpGet]
        [Route("CreateReport/{guid}")]
        public bool CreateReport(Guid guid)
        {
            _healthCheckService.CreateNewReport(guid);

            // True is returned whenever CreateNewReport returns without throwing.
            return true;
        }

        [HttpGet]
        [Route("GenerateHtml/{guid}")]
        public string GenerateHtml(Guid guid)
        {
            return _healthCheckService.GenerateHtmlFromReport(guid);
        }
    }
}
