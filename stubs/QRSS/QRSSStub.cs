// Stand-in for a QR scanner (QRSS): a Raspberry Pi device that reads tickets' QR codes, which is not
// rebuilt here. On one port of 127.0.0.1 it accepts the TCP connections of QRSSClient's online check
// and the HTTP commands QRSS.API.Rpi sends (POST service/start|stop|restart, session/start|stop,
// settings). It keeps what it is told in memory and answers every command, and GET /, with that state.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.QRSS
{
    public static class QRSSStub
    {
        public static void Main(string[] args) => Start(int.Parse(args[0])).WaitForShutdown();

        /// <summary>
        /// Builds and starts the stand-in on 127.0.0.1:port.
        /// </summary>
        public static WebApplication Start(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var scanner = new Scanner();
            app.MapGet("/", () => scanner.Answer());
            app.MapPost("/service/start", () => scanner.Set(() => scanner.Service = true));
            app.MapPost("/service/stop", () => scanner.Set(() => scanner.Service = scanner.Session = false));
            app.MapPost("/service/restart", () => scanner.Set(() => { scanner.Service = true; scanner.Session = false; scanner.Restarts++; }));
            app.MapPost("/session/start", () => scanner.Service ? scanner.Set(() => scanner.Session = true) : scanner.Answer(StatusCodes.Status409Conflict));
            app.MapPost("/session/stop", () => scanner.Set(() => scanner.Session = false));
            app.MapPost("/settings", async (HttpRequest request) =>
            {
                var config = JObject.Parse(await new System.IO.StreamReader(request.Body).ReadToEndAsync());
                return scanner.Set(() => { scanner.Url = (string)config["Url"]; scanner.Port = (string)config["Port"]; });
            });
            app.Start();
            return app;
        }

        /// <summary>
        /// The scanner's state: its QR service runs from power-on; a session runs only while the service does.
        /// </summary>
        private class Scanner
        {
            public bool Service = true;
            public bool Session;
            public int Restarts;
            public string Url;
            public string Port;

            public IResult Set(System.Action change)
            {
                lock (this) change();
                return Answer();
            }

            public IResult Answer(int status = StatusCodes.Status200OK) => Results.Content(State(), "application/json", null, status);

            public string State()
            {
                lock (this)
                    return JsonConvert.SerializeObject(new { Service, Session, Restarts, Config = new { Url, Port } });
            }
        }
    }
}
