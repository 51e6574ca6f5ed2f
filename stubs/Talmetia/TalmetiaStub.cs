// Stand-in for the maker's cloud (the Talmetia API at talmetia.com), a sign-in service and the
// maker's server, which is not rebuilt here. It serves, under /api/v2 and /api/v2.1, the routes that
// 005_TalmetiaAPI calls, with its data from talmetia.json beside it; login tokens, booked sessions,
// added builds and used tickets are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Stubs.Talmetia
{
    public static class TalmetiaStub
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
            var cloud = new Cloud(JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "talmetia.json"))));
            // The client asks for "x/", "apps/sources//" and "locations/my/?no_fake_pg=true/".
            app.Use((context, next) =>
            {
                context.Request.Path = Regex.Replace(context.Request.Path.Value ?? "", "/+", "/").TrimEnd('/');
                return next();
            });
            app.UseRouting();
            cloud.Map(app.MapGroup("/api/v2"));
            cloud.Map(app.MapGroup("/api/v2.1"));
            app.Start();
            return app;
        }
    }

    /// <summary>
    /// The cloud's state and its answers. An answer of null is 404; a refused sign-in or token is 401.
    /// </summary>
    class Cloud
    {
        private readonly JObject _data;
        private readonly Dictionary<string, JObject> _users = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _sessions = new Dictionary<string, JObject>();
        private readonly HashSet<string> _usedTickets = new HashSet<string>();
        private readonly object _lock = new object();

        public Cloud(JObject data)
        {
            _data = data;
        }

        public void Map(RouteGroupBuilder api)
        {
            api.MapPost("login", c => Answer(c, Login, false));
            api.MapGet("locations/my", c => Answer(c, (user, _) => new JArray(MyLocations(user))));
            api.MapGet("locations", c => Answer(c, (_, _) => _data["locations"]));
            api.MapGet("playgrounds/{pg}/schedule", c => Answer(c, (user, _) => Schedule(user, c)));
            api.MapGet("playgrounds/{pg}/tech_sessions", c => Answer(c, (user, _) =>
                Playground(user, c) is { } pg ? new JObject { ["Access"] = pg["TechSessionsAllowed"] } : null));
            api.MapPost("playgrounds/check_token", c => Answer(c, (_, body) => new JObject
            {
                ["Result"] = Playgrounds(_data["locations"]).Any(p => (string)p["Token"] == (string)body["token"])
            }, false));
            api.MapPost("limepay/activate_ticket", c => Answer(c, (_, body) => new JObject { ["Success"] = ActivateTicket(body) }));
            api.MapGet("builds", c => Answer(c, (_, _) => _data["builds"]));
            api.MapGet("apps", c => Answer(c, (_, _) => _data["apps"]));
            api.MapGet("apps/sources", c => Answer(c, (_, _) => _data["sources"]));
            api.MapGet("apps/{app}/builds", c => Answer(c, (_, _) =>
                new JArray(_data["builds"].Where(b => (string)b["Game"] == (string)c.Request.RouteValues["app"]))));
            api.MapPost("apps/{app}/builds", c => Answer(c, (_, body) => AddBuild(c, body)));
            api.MapPut("sessions/{id}", c => Answer(c, (_, body) =>
            {
                body["Id"] = (string)c.Request.RouteValues["id"];
                return _sessions[(string)body["Id"]] = body;
            }));
            api.MapPatch("sessions/{id}", c => Answer(c, (_, body) =>
                Session((string)c.Request.RouteValues["id"]) is { } session ? Set(session, "Ended", body["ended"]) : null));
            api.MapPost("sessions/update_native", c => Answer(c, (_, body) =>
                Session((string)body["session_uuid"]) is { } session ? Set(session, "PlayersCount", body["persons"]) : null));
        }

        /// <summary>
        /// Checks the token (where the route needs it), reads the JSON body and writes the computed answer.
        /// </summary>
        private async Task Answer(HttpContext context, Func<JObject, JObject, JToken> compute, bool needsToken = true)
        {
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            JToken answer;
            lock (_lock)
            {
                try
                {
                    var token = context.Request.Headers.Authorization.ToString();
                    JObject user = null;
                    if (needsToken && !(token.StartsWith("Token ") && _users.TryGetValue(token.Substring(6), out user)))
                        throw new UnauthorizedAccessException("Authentication credentials were not provided.");
                    answer = compute(user, body);
                    if (answer == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                        answer = new JObject { ["detail"] = "Not found." };
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    answer = new JObject { ["detail"] = e.Message };
                }
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(answer.ToString(Newtonsoft.Json.Formatting.None));
        }

        private JToken Login(JObject _, JObject body)
        {
            var user = _data["users"].Children<JObject>().FirstOrDefault(u =>
                (string)u["email"] == (string)body["email"] && (string)u["password"] == (string)body["password"]);
            if (user == null)
                throw new UnauthorizedAccessException("Unable to log in with provided credentials.");
            var token = Guid.NewGuid().ToString("N");
            _users[token] = user;
            return new JObject { ["Token"] = token, ["Email"] = user["email"] };
        }

        private IEnumerable<JToken> MyLocations(JObject user) =>
            _data["locations"].Where(l => user["locations"].Any(id => (long)id == (long)l["Id"]));

        private static IEnumerable<JToken> Playgrounds(IEnumerable<JToken> locations) =>
            locations.SelectMany(l => l["Playgrounds"]);

        private JToken Playground(JObject user, HttpContext context) =>
            Playgrounds(MyLocations(user)).FirstOrDefault(p => (string)p["Id"] == (string)context.Request.RouteValues["pg"]);

        private JToken Schedule(JObject user, HttpContext context)
        {
            if (Playground(user, context) is not { } pg) return null;
            var items = new JArray(_data["schedule"].Where(s => (long)s["PlaygroundId"] == (long)pg["Id"]).Select(s => s.DeepClone()));
            if (context.Request.Query["orders"] != "1")
                foreach (var item in items) item["Orders"] = new JArray();
            return items;
        }

        private bool ActivateTicket(JObject body)
        {
            var qr = (string)body["qr"];
            var known = _data["tickets"].Any(t => (string)t["qr"] == qr && (string)t["playground_id"] == (string)body["playground_id"]);
            return known && _usedTickets.Add(qr);
        }

        private JToken AddBuild(HttpContext context, JObject body)
        {
            var builds = (JArray)_data["builds"];
            var build = new JObject(body.Properties())
            {
                ["Id"] = builds.Max(b => (int)b["Id"]) + 1,
                ["Game"] = long.Parse((string)context.Request.RouteValues["app"])
            };
            builds.Add(build);
            return build;
        }

        private JObject Session(string id) => _sessions.TryGetValue(id ?? "", out var session) ? session : null;

        private static JObject Set(JObject session, string name, JToken value)
        {
            session[name] = value;
            return session;
        }
    }
}
