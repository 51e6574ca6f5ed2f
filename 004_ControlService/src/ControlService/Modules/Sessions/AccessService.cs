/*
 * Checks a scanned QR code for the scanner given by qrssGuid. The scanner is resolved to a
 * playground id, and the code and playground are posted as a ValidateQR request. A session starts
 * only on success; an unknown scanner is logged and gives false.
 */
using Talmetia.API.Internal.Access;
using Serilog;

namespace ControlService.Modules.Sessions
{
    public class AccessService
    {
        private readonly ILogger log = Serilog.Log.ForContext(typeof(AccessService))
            .ForContext("Location", Startup.CurrentLocationGid);
        private readonly QRScanner.QRScannerService _qrScannerService;

        public AccessService(QRScanner.QRScannerService qrScannerService)
        {
            _qrScannerService = qrScannerService;
        }

        public async Task<bool> QRValidation(string QRCode, Guid qrssGuid)
        {
            var playgroundGid = _qrScannerService.Dispatch(qrssGuid);
            if (playgroundGid != null)
            {
                var validateQR = new ValidateQR(QRCode, playgroundGid);
                var result = await validateQR.PostAsync();

                // The property pattern also rejects a null result, so a missing or failed response
                // falls through to false without starting a session.
                if (result is { Success: true })
                {
                    await _qrScannerService.StartSession(qrssGuid);
                    return result.Success;
                }
            }
            else
            {
                log.Information($"QRSS not found {qrssGuid}");
            }

            return false;
        }
    }
}
