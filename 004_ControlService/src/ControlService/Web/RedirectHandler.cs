/*
 * Answers every request it handles with a 301 redirect to the site root, or to the root plus
 * Prefix when one is set.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ControlService.Web
{
    public class RedirectHandler : DelegatingHandler
    {
        public string Prefix { get; set; }
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = request.CreateResponse(HttpStatusCode.MovedPermanently);
            response.Headers.Location = string.IsNullOrEmpty(Prefix)
                ? new Uri(request.RequestUri.Scheme + Uri.SchemeDelimiter + request.RequestUri.Authority)
                : new Uri(request.RequestUri.Scheme + Uri.SchemeDelimiter + request.RequestUri.Authority + "/" + Prefix);
            return Task.FromResult(response);
        }
    }
}
