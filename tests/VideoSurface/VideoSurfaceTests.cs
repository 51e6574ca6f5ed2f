/*
 * Registers a stub mplayer PC as a new surface in the shared database, starts video on all its
 * screens, closes screen 0, and expects a single video player left on screen 1. The surface is
 * removed afterwards so other tests see the settings unchanged.
 */
using ControlService.Modules.MplayerService;
using ControlService.Tests.Service;
using Microsoft.EntityFrameworkCore;
using Stubs.VideoSurface;
using VideoSurface.API;
using Xunit;

namespace ControlService.Tests.VideoSurface;

[Collection(nameof(RunningService))]
public class VideoSurfaceTests
{
    [Fact]
    public async Task Commands_to_a_surface_play_and_stop_videos_on_the_screens_of_its_mplayer_pc()
    {
        var service = ServiceHost.Get<VideoSurfaceService>();
        var port = RunningService.FreePort();
        // The stub listens on a free port, and the surface's Ip and Port point the service at it.
        await using var pc = VideoSurfaceStub.Start(port);
        var surface = new MplayerSettings { Guid = Guid.NewGuid(), Ip = "127.0.0.1", Port = port, Name = "Lobby wall" };
        using (var db = Startup.dataContext)
        {
            // First() throws if no settings row exists.
            var settings = db.VideoSurfaceSettingsList.Include(v => v.Surfaces).First();
            settings.Surfaces.Add(surface);
            db.SaveChanges();
        }
        try
        {
            await service.StartVideoOnAllScreens(surface.Guid);
            await service.ClosePlayerOnScreen(0, surface.Guid);

            var player = Assert.Single(await service.GetPlayersInfo(surface.Guid));
            Assert.Equal((1, TypeOfContent.Video), (player.screenNumber, player.typeOfContent));
        }
        finally
        {
            using var db = Startup.dataContext;
            // Matching on Guid deletes only the surface this test added.
            db.VideoSurfaceSettingsList.Include(v => v.Surfaces).First().Surfaces.RemoveAll(s => s.Guid == surface.Guid);
            db.SaveChanges();
        }
    }
}
