/*
 * Base class of the matchmaking requests. A subclass names its Uri and may override RequestUri and
 * Authorization, then calls SendAsync. SendAsync builds a new request message on each attempt,
 * sends it through one static HttpClient and reads the body as TResponse. Init must run before any
 * request that uses the default RequestUri, because BaseUrl starts out null. Only network failures
 * and timeouts are retried; an error status is not, and its body is still parsed.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MaMa.API
{
    /// <summary>
    /// Any request to the matchmaking services: one shared client; Init sets the MM service's address.
    /// </summary>
    public abstract class RequestMethod
    {
        protected const string DefaultContentType = "application/json";
        private static readonly TimeSpan TimeBtwAttempts = TimeSpan.FromSeconds(1);
        /// <summary>
        /// There is no cookie container, so a cookie is sent only as the header that SendAsync adds
        /// by hand.
        /// </summary>
        protected static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false })
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        [JsonIgnore]
        public static string BaseUrl { get; private set; }

        [JsonIgnore]
        protected abstract string Uri { get; }

        [JsonIgnore]
        protected virtual string RequestUri => BaseUrl + "/" + Uri;

        [JsonIgnore]
        protected virtual AuthenticationHeaderValue Authorization => null;

        public static void Init(string baseUrl)
        {
            // Trimming the slash lets RequestUri add exactly one "/" before Uri.
            BaseUrl = baseUrl.TrimEnd('/');
        }

        /// <summary>
        /// Sends the request, again while the service can't be reached (maxRetries more times), and reads
        /// the answer's JSON.
        /// </summary>
        protected async Task<TResponse> SendAsync<TResponse>(HttpMethod method, object body, int maxRetries,
            Cookie cookie = null, bool needDispose = true)
        {
            // attempt starts at 0, so maxRetries 2 allows three sends; on the third failure the
            // filter is false and the exception reaches the caller.
            for (int attempt = 0; ; attempt++)
            {
                // An HttpRequestMessage cannot be sent twice, so each attempt builds a new one.
                var request = new HttpRequestMessage(method, RequestUri);
                try
                {
                    if (body != null)
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, DefaultContentType);
                    if (cookie != null)
                        request.Headers.Add("Cookie", $"{cookie.Name}={cookie.Value}");
                    request.Headers.Authorization = Authorization;
                    var response = await Client.SendAsync(request);
                    return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync());
                }
                catch (Exception e) when (attempt < maxRetries && e is HttpRequestException or TaskCanceledException)
                {
                    // Waits one second, then the loop sends again.
                    await Task.Delay(TimeBtwAttempts);
                }
                finally
                {
                    if (needDispose) request.Dispose();
                }
            }
        }
    }
}
