/*
 * Base for PATCH requests. The concrete request is serialized as a JSON body and sent once through
 * the shared client under its 15-second limit, then the reply is deserialized. Unlike the POST and
 * GET bases, it does not retry.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Talmetia.API
{
    /// <summary>
    /// Patch request base class
    /// </summary>
    /// <typeparam name="TResponse">Response model</typeparam>
    public abstract class PatchMethod<TResponse> : RequestMethod<TResponse> where TResponse : new()
    {
        static readonly HttpMethod PatchHttpMethod = new HttpMethod("PATCH");


        /// <summary>
        /// Patch API call
        /// </summary>
        /// <returns></returns>
        public async Task<TResponse> PostAsync()
        {
            // This sends PATCH even though the method is named PostAsync. Because it awaits, a
            // failure status reaches the caller as ApiException and a timeout as TimeoutException.
            var json = JsonConvert.SerializeObject(this);
            var content = new StringContent(json, Encoding.UTF8, DefaultContentType);
            var request = new HttpRequestMessage(PatchHttpMethod, RequestUri) {Content = content};
            var responseJson = await ProcessRequest(request);
            var response = ProcessResponse(responseJson);
            return response;
        }
    }
}
