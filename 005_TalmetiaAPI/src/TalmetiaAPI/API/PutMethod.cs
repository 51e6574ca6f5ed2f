/*
 * Base for PUT requests. The concrete request is serialized into a JSON body and sent once, with
 * no retry, through the shared client under the 15-second limit, and ProcessResponse deserializes
 * the reply text.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Talmetia.API
{
    /// <summary>
    /// Put request base class
    /// </summary>
    /// <typeparam name="TResponse">Response model</typeparam>
    public abstract class PutMethod<TResponse> : RequestMethod<TResponse> where TResponse : new()
    {
        /// <summary>
        /// Put API call
        /// </summary>
        /// <returns></returns>
        public async Task<TResponse> PutAsync()
        {
            // A type-level JsonConverter, as on StartSessionRequest, decides what this body holds.
            var json = JsonConvert.SerializeObject(this);
            var content = new StringContent(json, Encoding.UTF8, DefaultContentType);
            var request = new HttpRequestMessage(HttpMethod.Put, RequestUri) {Content = content};
            var responseJson = await ProcessRequest(request);
            var response = ProcessResponse(responseJson);
            return response;
        }
    }
}
