/*
 * Adds typed reply handling. ProcessResponse deserializes the reply text into TResponse, and
 * subclasses such as AuthRequest override it to change the result.
 */
using Newtonsoft.Json;

namespace Talmetia.API
{
    public abstract class RequestMethod<TResponse> : RequestMethod where TResponse : new()
    {
        protected virtual TResponse ProcessResponse(string response)
        {
            var responseObj = JsonConvert.DeserializeObject<TResponse>(response);
            return responseObj;
        }
    }
}
