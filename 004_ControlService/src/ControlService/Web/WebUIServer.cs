/*
 * Holds the single OWIN web host behind a lock so Start and Stop run one at a time; calling either
 * in the wrong state throws InvalidOperationException.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;

namespace ControlService.Web
{
    public static class WebUIServer
    {
        private static readonly object Lock = new object();
        private static IDisposable _server;

        public static Task Start(uint port)
        {
            // Checked again inside the lock so two concurrent callers cannot both start a host.
            if (_server == null)
            {
                lock (Lock)
                {
                    if (_server == null)
                    {
                        // RunSynchronously runs the work on the calling thread and returns a
                        // completed task. A failure in WebApp.Start faults the task instead of
                        // throwing, leaves _server null so a later Start can retry, and surfaces
                        // as AggregateException on Wait.
                        var task = new Task(() =>
                        {
                            _server = WebApp.Start<WebUIStartup>($"http://+:{port}/");
                            Modules.Log.Info($"Web server started at port {port}");
                        });
                        task.RunSynchronously();
                        return task;
                    }
                }
            }

            // Also reached when another caller started the server while this one waited for the
            // lock.
            throw new InvalidOperationException("Server is already started");
        }

        public static Task Stop()
        {
            if (_server != null)
            {
                lock (Lock)
                {
                    if (_server != null)
                    {
                        var task = new Task(() =>
                        {
                            _server?.Dispose();
                            _server = null;
                            Modules.Log.Info($"Web server stopped");
                        });
                        task.RunSynchronously();
                        return task;
                    }
                }
            }

            throw new InvalidOperationException("Server is already stopped");
        }
    }
}
