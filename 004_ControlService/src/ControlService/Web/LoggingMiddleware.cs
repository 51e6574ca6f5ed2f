/*
 * Logs each request's method and URI to the web log before passing it down the OWIN pipeline.
 * Exceptions from later stages are reported to Sentry and the web log, then rethrown.
 */
using System;
using System.Threading.Tasks;
using ControlService.Modules;
using Microsoft.Owin;
using Sentry;


namespace ControlService.Web
{
    public  class LoggingMiddleware : OwinMiddleware
    {
        private readonly OwinMiddleware _next;

        public LoggingMiddleware(OwinMiddleware next)
            : base(next)
        {
            _next = next;
        }

        /// <summary>
        /// Registered first in WebUIStartup, so it also sees requests answered by the file servers.
        /// </summary>
        public override async Task Invoke(IOwinContext context)
        {
            Log.Instance.web.Information($"{context.Request.Method.ToString()} {context.Request.Uri.ToString()}");
            try
            {
                await _next.Invoke(context);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                Log.Instance.web.Error(ex, $"Web server error on: {context.Request.Uri.ToString()}");
                throw ex;
            }
        }

    }
}
