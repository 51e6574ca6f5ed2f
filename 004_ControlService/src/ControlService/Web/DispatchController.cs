/*
 * Manages bindings between headsets and agents through DispatchService and pushes configuration to
 * devices through ADBService. Dispatch looks up the agent bound to a headset guid. Add stores a
 * binding and then uploads the config for the device's serial, while Remove and List edit and read
 * the same binding set. Results are wrapped in HResult, except ReloadConfig, which returns the
 * upload's bool directly.
 */
using ControlService.Modules.HMDDispatch;
using ControlService.Modules.ADB;
using HTTPProtocol;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using SysProcess = System.Diagnostics.Process;
using ControlService.Models;
using HttpResult = System.Boolean;

namespace ControlService.Web
{
    [ApiController]
    [Route("api/[controller]")]
    public class DispatchController : ControllerBase
    {
        private readonly DispatchService _dispatchService;
        private readonly ADBService _adbService;

        public DispatchController(DispatchService dispatchService, ADBService aDBService)
        {
            _dispatchService = dispatchService;
            _adbService = aDBService;
        }

        [HttpGet]
        [Route("get/{HMDGuid}")]
        public HResult<string> Dispatch(string HMDGuid)
        {
            if (HMDGuid == null)
            {
                return new HResult<string> { Success = false, Result = null };
            }

            // A null agent guid from the service means no binding was found, and this is reported
            // as Success = false.
            var agenGuid = _dispatchService.Dispatch(HMDGuid);
            if (agenGuid == null)
            {
                return new HResult<string> { Success = false, Result = null };
            }
            return new HResult<string> { Success = true, Result = agenGuid };
        }

        /// <summary>
        /// The route token teamid binds to the teamId parameter because model binding ignores case.
        /// Note that the service takes the playground set before teamId.
        /// </summary>
        [HttpPost]
        [Route("add/{name}/{hmdGuid}/{agentGuid}/{serial}/{teamid}")]
        public HResult<HttpResult> Add(string name, string hmdGuid, string agentGuid, string serial, int teamId, [FromBody] HashSet<int> playgounds)
        {
            _dispatchService.Add(name, hmdGuid, agentGuid, serial, playgounds, teamId);
            // The upload runs after the binding is stored. Its bool result is ignored, so Add
            // reports success even if the config upload fails.
            _adbService.UploadCfgFile(serial);
            return new HResult<HttpResult> { Success = true, Result = true };
        }

        [HttpGet]
        [Route("remove/{hmdGuid}")]
        public HResult<HttpResult> Remove(string hmdGuid)
        {
            _dispatchService.Remove(hmdGuid);
            // Success is reported without checking whether a binding existed for this hmdGuid.
            return new HResult<HttpResult> { Success = true, Result = true };
        }

        [HttpGet]
        [Route("list")]
        public HResult<List<HMDtoAgentBind>> List()
        {
            // ToList builds the list here, so the response holds a copy of the bindings taken now
            // and does not depend on later changes.
            return new HResult<List<HMDtoAgentBind>> { Success = true, Result = _dispatchService.List().ToList() };
        }

        [HttpGet]
        [Route("reloadconfig/{serial}")]
        public HttpResult ReloadConfig(string serial)
        {
            return _adbService.UploadCfgFile(serial);
        }
    }
}
