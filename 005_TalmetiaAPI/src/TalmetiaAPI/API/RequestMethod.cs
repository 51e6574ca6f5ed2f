/*
 * Holds what all requests share: one static HttpClient with cookies and redirects, the base
 * address, and URI assembly from each subclass's Uri. ProcessRequest sends a message under a
 * timeout and turns failure statuses into ApiException and cancellations into TimeoutException.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Talmetia.API
{
    /// <summary>
    /// Any request method
    /// </summary>
    public abstract class RequestMethod
    {
        protected const string DefaultContentType = "application/json";
        /// <summary>
        /// Read anew on each access, so a change to TALMETIA_DOMAIN affects requests constructed
        /// afterwards. When the variable is unset, a built-in default is used.
        /// </summary>
        protected static string Domain => Environment.GetEnvironmentVariable("TALMETIA_DOMAIN") ?? "https://talmetia.com";
        protected static string ApiVersion = "v2";
        /// <summary>
        /// Set by a field initializer when each request is constructed, before derived constructors
        /// run, so a subclass can overwrite it.
        /// </summary>
        protected string ApiDomain = Domain + "/api/" + ApiVersion;
        private static readonly HttpClientHandler ClientHandler;
        protected static readonly HttpClient Client;
        private static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(15);

        static RequestMethod()
        {
            ClientHandler = new HttpClientHandler {AllowAutoRedirect = true, UseCookies = true, CookieContainer = new CookieContainer()};
            Client = new HttpClient(ClientHandler);
            // The UI culture goes into Accept-Language first, then the formatting culture. A name
            // that does not parse is skipped.
            if (StringWithQualityHeaderValue.TryParse(CultureInfo.CurrentUICulture.Name, out var uiLanguage))
                Client.DefaultRequestHeaders.AcceptLanguage.Add(uiLanguage);
            if (StringWithQualityHeaderValue.TryParse(CultureInfo.CurrentCulture.Name, out var language))
                Client.DefaultRequestHeaders.AcceptLanguage.Add(language);
        }

        /// <summary>
        /// Build URI
        /// </summary>
        [JsonIgnore]
        protected abstract string Uri { get; }


        /// <summary>
        /// For GetPlaygroundList this gives ApiDomain followed by /playgrounds/.
        /// </summary>
        [JsonIgnore] protected string RequestUri => ApiDomain + "/" + Uri + "/";
        protected string RequestUriWithoutTheSlashAtTheEnd => ApiDomain + "/" + Uri;

        protected static async Task<string> ProcessRequest(HttpRequestMessage request, bool isRetry = false)
        {
            var cancellationTokenTime = TimeOut;
            if (isRetry)
                cancellationTokenTime = TimeSpan.FromSeconds(TimeOut.Seconds * 2);
            using (var cts = new CancellationTokenSource(cancellationTokenTime))
            {
                try
                {
                    // SendAsync buffers the whole body by default, so the token's limit covers the
                    // download as well.
                    var httpResponseMessage = await Client.SendAsync(request, cts.Token);
                    var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();
                    if (!httpResponseMessage.IsSuccessStatusCode)
                        throw new ApiException(httpResponseMessage.StatusCode, responseContent);

                    return responseContent;
                }
                catch (OperationCanceledException)
                {
                    // HttpClient reports the token's expiry as a TaskCanceledException, which
                    // derives from OperationCanceledException.
                    throw new TimeoutException();
                }
            }
        }
    }
}
