using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace ControlService.Modules.CustomMiddleWares.Helpers
{
    /// <summary>
    /// Sends an HttpResponseMessage that a controller returns as the response itself (its status, headers and
    /// content), as the Web API the controllers were written for did.
    /// </summary>
    public class HttpResponseMessageOutputFormatter : IOutputFormatter
    {
        public bool CanWriteResult(OutputFormatterCanWriteContext context) => context.Object is HttpResponseMessage;

        public async Task WriteAsync(OutputFormatterWriteContext context)
        {
            var message = (HttpResponseMessage)context.Object;
            var response = context.HttpContext.Response;
            response.StatusCode = (int)message.StatusCode;
            foreach (var header in message.Headers.Concat(message.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()))
                response.Headers[header.Key] = header.Value.ToArray();
            if (message.Content != null)
                await message.Content.CopyToAsync(response.Body);
        }
    }
}
