/*
 * Checks a playground token by posting it through `ValidatePlgToken` and blocking until the answer
 * arrives. Any exception is logged and reported as an invalid token.
 */
using Talmetia.API;
using Talmetia.API.Internal;
using ControlService.Modules.QRScanner;
using Microsoft.AspNetCore.Http.Features;
using Serilog;
using System;

namespace ControlService.Modules.Playgrounds
{
    public class PlaygroundsService
    {
        private readonly ILogger log = Log.ForContext(typeof(PlaygroundsService)).ForContext("Location", Startup.CurrentLocationGid);

        public PlaygroundsService()
        {
        }

        public bool ValidateToken(string token)
        {
            try
            {
                // The first `.Result` waits synchronously for `PostAsync`; the second reads the
                // boolean carried by the completed response.
                var response = new ValidatePlgToken(token).PostAsync().Result.Result;
                return response;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return false;
            }
        }

    }
}
