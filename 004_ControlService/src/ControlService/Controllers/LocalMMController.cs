/*
 * Serves launch parameters for an hmdUID, gated by a "token" cookie. Checks run in order: missing
 * cookie, then a token that PlaygroundsService rejects, then lookup through MMSessionsService.
 * Each failure is logged and returns an unsuccessful RequestResult with an empty value instead of
 * an HTTP error status.
 */
using ControlService.Modules.Playgrounds;
using MMSessionService;
using MMSessionService.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System.Threading.Tasks;

namespace ControlService.Controllers
{
    [ApiController]
    [Route("mm/cli/api/")]
    public class LocalMMController : ControllerBase
    {
        private MMSessionsService _sessionsService;
        private PlaygroundsService _playgroundsService;

        public LocalMMController(MMSessionsService sessionsService, PlaygroundsService playgroundsService)
        {
            _sessionsService = sessionsService;
            _playgroundsService = playgroundsService;
        }
        [HttpGet("get/{hmdUID}")]
        public async Task<RequestResult<string>> GetLaunchParams(string hmdUID)
        {
            var token = Request.Cookies["token"];
            // An absent cookie reads as null, so ValidateToken is never called without a token.
            if (token == null)
            {
                Log.Information("Authorization error");
                return new RequestResult<string>(string.Empty, false, "Authorization error");
            }

            var isValidToken = _playgroundsService.ValidateToken(token);
            if (isValidToken == false)
            {
                Log.Information("Validation error");
                return new RequestResult<string>(string.Empty, false, "Validation error");
            }

            // Reached only after validation passes; the session service's result is passed back
            // unchanged.
            return await _sessionsService.GetLaunchParams(hmdUID);
        }
    }
}
