/*
 * Sends commands to a QR scanner over HTTP. Each public method is one POST route and only awaits
 * Post, which builds the URL from the scanner's IP address and port and adds a JSON body when
 * there is data. Errors from building the request, the network or the status code are caught and
 * logged, not passed to the caller, so a command that did not arrive looks the same to the caller
 * as one that did.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QRSS.API.Models;
using Serilog;

namespace QRSS.API
{
    /// <summary>
    /// HTTP client of a QR scanner (a Raspberry Pi at QRSSSettings.IPAddress:Port). Every command is a POST:
    /// service/start, service/stop, service/restart, session/start, session/stop, and settings with a ConfigForRPI body.
    /// </summary>
    public class Rpi
    {
        /// <summary>
        /// All instances share one client, so connections are reused; a scanner that does not
        /// answer in 15 seconds ends the call with a timeout that gets logged.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private readonly ILogger log = Log.ForContext<Rpi>();

        public Task StartService(QRSSSettings rpi) => Post("service/start", null, rpi);
        public Task StopService(QRSSSettings rpi) => Post("service/stop", null, rpi);
        public Task RestartQRService(QRSSSettings rpi) => Post("service/restart", null, rpi);
        public Task StartSession(QRSSSettings rpi) => Post("session/start", null, rpi);
        public Task StopSession(QRSSSettings rpi) => Post("session/stop", null, rpi);
        public Task SetSettings(ConfigForRPI config, QRSSSettings rpi) => Post("settings", config, rpi);

        private async Task Post(string route, object data, QRSSSettings rpi)
        {
            try
            {
                // Routes without data post no body at all; only SetSettings sends JSON.
                var content = data == null ? null : new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync($"http://{rpi.IPAddress}:{rpi.Port}/{route}", content);
                // A status outside 2xx throws here, so it is logged the same way as a network
                // failure.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                // rpi?.Name lets the entry be written even when a null rpi is what made the call
                // fail.
                log.Error(ex, "QRSS {Name} {Route} failed", rpi?.Name, route);
            }
        }
    }
}
