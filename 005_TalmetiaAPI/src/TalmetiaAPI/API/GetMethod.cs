/*
 * Base for GET requests. The public JSON members of the concrete request become the query string,
 * and the URI is built once. Each attempt sends a new message through the shared client and
 * deserializes the reply, and any exception is retried with waits that grow each time.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Polly.Retry;

namespace Talmetia.API
{
    /// <summary>
    /// Base class for GET API requests
    /// </summary>
    /// <typeparam name="TResponse">Response type</typeparam>
    public abstract class GetMethod<TResponse> : RequestMethod<TResponse>
        where TResponse : new()
    {
        /// <summary>
        /// Seconds of wait added for each attempt already made.
        /// </summary>
        private const int TIME_BTW_ATTEMPTS = 5;

        /// <summary>
        /// Get API call
        /// </summary>
        /// <returns></returns>
        public virtual async Task<TResponse> GetAsync(bool needDispose = true, int maxRetries = 5, ILogger log = null,
            bool forceRefresh = false, bool addSlash = true)
        {
            var attemptsCount = 0;
            TResponse response = default;
            var query = ObjectToQuery();
            string requestUri;
            if (addSlash)
            {
                requestUri = RequestUri + query;
            }
            else
            {
                requestUri = RequestUriWithoutTheSlashAtTheEnd + query;
            }

            // Polly retries up to maxRetries times after the first try. attemptsCount has already
            // been raised when the wait is computed, so with 5 retries the waits are 5, 10, 15, 20
            // and 25 seconds.
            RetryPolicy retryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetry(maxRetries, _ => TimeSpan.FromSeconds(attemptsCount *
                                                                    TIME_BTW_ATTEMPTS));
            retryPolicy.Execute(() =>
            {
                attemptsCount++;
                // A new message is made for each attempt because HttpClient refuses to send the
                // same message twice.
                var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                if (forceRefresh) request.Headers.CacheControl = new CacheControlHeaderValue {NoCache = true};
                var responseJsonTask = ProcessRequest(request);
                // Blocking keeps the whole loop, waits included, on the calling thread. Failures
                // arrive wrapped in AggregateException, which Polly retries and, once the retries
                // are used up, rethrows.
                responseJsonTask.Wait();
                if (needDispose) request.Dispose();
                var responseJson = responseJsonTask.Result;
                response = ProcessResponse(responseJson);
            });
            return response;
        }

        private string ObjectToQuery()
        {
            // Only members that Json.NET serializes appear, so private fields and JsonIgnore
            // members stay out. A request with none gives an empty query, and every value is
            // URL-encoded.
            var jObject = JObject.FromObject(this);
            var query = string.Join("&",
                from jp in jObject.Children().Cast<JProperty>()
                select jp.Name + "=" + HttpUtility.UrlEncode(jp.Value.ToString())
            );

            return string.IsNullOrWhiteSpace(query) ? string.Empty : "?" + query;
        }
    }
}
