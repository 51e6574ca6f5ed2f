/*
 * Exposes the booking service's remote-machine operations as HTTP endpoints, each action parsing
 * its route text and passing it to the injected service. Actions taking a playground id throw when
 * it is not an integer, while UnbindMachine reports the same problem as an unsuccessful result.
 */
using System;
using System.Collections.Generic;
using ControlService.Models.AMS;
using ControlService.Modules.AMS;
using ControlService.Modules.Location;
using ControlService.Modules.Sessions;
using ControlService.Web.Model;
using Microsoft.AspNetCore.Mvc;
using Serilog;

namespace ControlService.Web.Controllers
{
    using Agent = ControlService.Web.Model.Agent;

    [ApiController]
    [Route("api/[controller]")]
    public class AmsController : ControllerBase
    {
        private readonly Service _service;
        private readonly SessionService _sessionService;
        /// <summary>
        /// Every entry from this logger carries a Location property from
        /// Startup.CurrentLocationGid; false keeps that value from being destructured.
        /// </summary>
        private readonly ILogger log = Log.ForContext(typeof(AmsController)).ForContext("Location", Startup.CurrentLocationGid, false);
        public AmsController(Service service, SessionService sessionService, LocationService locationService)
        {
            _service = service;
            _sessionService = sessionService;
        }

        [HttpGet]
        [Route("BookForAgent/{guid}")]
        public AMSOperationResult BookForAgent(string guid)
        {
            Guid.TryParse(guid, out Guid agentGuid);
            var result = _service.BookForAgent(agentGuid);

            return result;
        }
        [HttpGet]
        [Route("WaitBook/{guid}")]
        public List<AMSproto.RemoteMachine.RemoteMachine> WaitBook(string guid)
        {
            // A non-integer segment throws InvalidOperationException before anything is logged or
            // awaited.
            if (!int.TryParse(guid, out int playground_id))
            {
                throw new InvalidOperationException("Cannot parse playgroundId value " + guid);
            }

            log.Information($"AMS: WaitBook for playground {playground_id}");
            // The action returns only when this synchronous call returns, handing back the machine
            // list it produces.
            var result = _service.WaitForAllBookings(playground_id, 300);

            return result;
        }

        [HttpGet]
        [Route("CancelAll/{guid}")]
        public void CancelAll(string guid)
        {
            if (!int.TryParse(guid, out int playground_id))
            {
                throw new InvalidOperationException("Cannot parse playgroundId value " + guid);
            }

            _service.CancelTasks(playground_id);
        }

        [HttpGet]
        [Route("GetMaxCount")]
        public int GetMaxCount()
        {
            return _service.GetMaxMachinesBookCount();
        }

        [HttpGet]
        [Route("UnbindMachine/{id}")]
        public AMSOperationResult UnbindMachine(string id)
        {
            // Unlike the playground actions, a bad id is logged and returned as a failed
            // AMSOperationResult, so the HTTP call itself completes normally.
            if (!int.TryParse(id, out int remoteMachineId))
            {
                this.log.Information("UnbookMachine, cannot parse guid " + id);
                return new AMSOperationResult
                {
                    Result = "UnbookMachine, cannot parse guid " + id,
                    Success = false
                };
            }

            return _service.UnbindRMFromAgent(remoteMachineId);
        }

        [HttpGet]
        [Route("UnbookMachine/{rmId}")]
        public bool UnbookMachine(int rmId)
        {
            return _service.UnbookRM(rmId);
        }

        [HttpPost]
        [Route("UnbookMachineList")]
        public AMSOperationResult UnbookMachineList([FromBody] List<Agent> agents)
        {
            string result = string.Empty;
            // Each agent's Id goes to UnbindRMFromAgent, and each outcome's string form is
            // appended with a newline, so two agents give two lines.
            foreach (var agent in agents)
            {
                result += $"{_service.UnbindRMFromAgent(agent.Id)} {Environment.NewLine}";
            }
            // Success is set to true once the loop finishes, whatever the individual outcomes in
            // Result say.
            return new AMSOperationResult
            {
                Result = result,
                Success = true
            };
        }

        [HttpGet]
        [Route("UnbookAll")]
        public bool UnbookAll()
        {
            // The response is true whenever UnbookAll returns; an exception from the service
            // propagates instead.
            _service.UnbookAll();
            return true;
        }
    }
}
