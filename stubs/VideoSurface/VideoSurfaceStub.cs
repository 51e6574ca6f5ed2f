// Stand-in for the mplayer PC of a video surface: a Windows PC whose controller plays videos and
// streams on its screens, which is not rebuilt here. It serves the routes VideoSurface.API.Player
// calls (GET /mplayercontrollernew/..., POST /mplayercontrollernew/profileset) on 127.0.0.1, keeps
// what plays on which of its Screens, the profile and whether Explorer runs in memory, and answers
// from that: `info` and every play command with the players as [{procId, typeOfContent, screenNumber}],
// profileget and profilegetdefault with the profile last set. It starts no real player.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VideoSurface.API;

namespace Stubs.VideoSurface
{
    public static class VideoSurfaceStub
    {
        /// <summary>The screens of the PC, numbered from 0.</summary>
        public const int Screens = 2;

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
            var pc = new Pc();
            var api = app.MapGroup("/mplayercontrollernew");
            api.MapGet("startvideo", (int screennum) => pc.Play(TypeOfContent.Video, screennum));
            api.MapGet("startstream", (int port, int screennum) => pc.Play(TypeOfContent.Stream, screennum));
            api.MapGet("stopvideo", (int screennum) => pc.Stop(screennum));
            api.MapGet("startall", () => pc.PlayAll(TypeOfContent.Video, false));
            api.MapGet("StartSyncVideos", () => pc.PlayAll(TypeOfContent.SyncVideos, true));
            api.MapGet("StartMultiScreen", () => pc.PlayAll(TypeOfContent.MultiScreen, true));
            api.MapGet("info", () => pc.Info());
            api.MapGet("profileget", () => pc.Profile);
            api.MapGet("profilegetdefault", () => pc.Profile);
            api.MapPost("profileset", async (HttpRequest request) =>
                pc.Profile = JsonConvert.DeserializeObject<string>(await new StreamReader(request.Body).ReadToEndAsync()) ?? "");
            api.MapGet("StartExplorer", () => Json(pc.Explorer = true));
            api.MapGet("StopExplorer", () => Json(pc.Explorer = false));
            api.MapGet("RebootPC", () => pc.Reboot());
            app.Start();
            return app;
        }

        private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        /// <summary>
        /// The PC's state: one player (a process) per screen, or one process over all screens.
        /// </summary>
        private class Pc
        {
            private readonly SortedDictionary<int, PlayerInfo> _players = new SortedDictionary<int, PlayerInfo>();
            private int _lastProcId = 1000;
            public string Profile = "";
            public bool Explorer = true;

            public IResult Play(TypeOfContent content, int screen)
            {
                if (screen < 0 || screen >= Screens)
                    return Results.BadRequest($"no screen {screen}");
                lock (_players)
                    _players[screen] = new PlayerInfo { procId = ++_lastProcId, typeOfContent = content, screenNumber = screen };
                return Info();
            }

            public IResult PlayAll(TypeOfContent content, bool oneProcess)
            {
                lock (_players)
                {
                    int? shared = oneProcess ? ++_lastProcId : null;
                    for (var screen = 0; screen < Screens; screen++)
                        _players[screen] = new PlayerInfo { procId = shared ?? ++_lastProcId, typeOfContent = content, screenNumber = screen };
                }
                return Info();
            }

            public IResult Stop(int screen)
            {
                lock (_players)
                    _players.Remove(screen);
                return Info();
            }

            public IResult Reboot()
            {
                lock (_players)
                    _players.Clear();
                Explorer = true;
                return Info();
            }

            public IResult Info()
            {
                lock (_players)
                    return Json(_players.Values.ToList());
            }
        }
    }
}
