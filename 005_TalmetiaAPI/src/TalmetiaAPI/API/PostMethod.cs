/*
 * Base for POST requests. The concrete request is serialized once into a JSON body, then each
 * attempt wraps that content in a new message, sends it through the shared client and deserializes
 * the reply. Any exception is retried, with waits that grow by five seconds per attempt.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;

namespace Talmetia.API
{
    /// <summary>
    /// Post request base class
    /// </summary>
    /// <typeparam name="TResponse">Response model</typeparam>
    public abstract class PostMethod<TResponse> : RequestMethod<TResponse> where TResponse : new()
    {
        private const int TIME_BTW_ATTEMPTS = 5;

        /// <summary>
        /// Post API call
        /// </summary>
        /// <returns></returns>
        public async Task<TResponse> PostAsync(int maxRetries = 5, ILogger log = null)
        {
            var attemptsCount = 0;
            var json = JsonConvert.SerializeObject(this);
            var content = new StringContent(json, Encoding.UTF8, DefaultContentType);
            TResponse response = default;
            RetryPolicy retryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetry(maxRetries, _ => TimeSpan.FromSeconds(attemptsCount * TIME_BTW_ATTEMPTS));
            retryPolicy.Execute(() =>
            {
                attemptsCount++;
                var request = new HttpRequestMessage(HttpMethod.Post, RequestUri) {Content = content};
                // From the second attempt on, ProcessRequest allows 30 seconds instead of 15.
                var isRetry = attemptsCount > 1;
                var responseJsonTask = ProcessRequest(request, isRetry);
                responseJsonTask.Wait();
                var responseJson = responseJsonTask.Result;
                response = ProcessResponse(responseJson);
            });
            return response;
        }
    }
}
