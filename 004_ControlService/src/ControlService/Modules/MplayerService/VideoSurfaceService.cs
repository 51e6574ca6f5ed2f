/*
 * Sends each player command for a video surface to one shared Player, passing that surface's
 * settings. The settings are found by Guid in the first VideoSurfaceSettings record of the
 * database context. The class also adds and removes surfaces in that record and saves the change.
 * It then raises VideoSurfaceChanged with the reloaded record wrapped as a VideoSurface WebSocket
 * message, so subscribers get the new surface list. Both the constructor and Add/Remove read
 * Startup.dataContext, so it must be set before this service is used.
 */
using ControlService.Modules.State;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VideoSurface.API;
using ControlService.Models.Settings;

namespace ControlService.Modules.MplayerService
{
    public class VideoSurfaceService
    {
        private readonly ILogger log = Log.ForContext(typeof(VideoSurfaceService)).ForContext("Location", Startup.CurrentLocationGid);
        private readonly DataBaseContext.DataContext _dataBaseContext;

        /// <summary>
        /// A single Player serves every surface; each call is told which surface to act on through
        /// the MplayerSettings argument from GetSurface.
        /// </summary>
        private Player _player = new Player();

        public VideoSurfaceService()
        {
            _dataBaseContext = Startup.dataContext;
            log.Information("MPlayer Service started!");
        }

        public async Task StartVideo(int screenNumber, Guid guid)
        {
            _player.StartVideoOnScreen(screenNumber, GetSurface(guid));
        }

        public async Task StartStream(int port, int screenNumber, Guid guid)
        {
            _player.StartStreamOnScreen(port, screenNumber, GetSurface(guid));
        }

        public async Task ClosePlayerOnScreen(int screenNum, Guid guid)
        {
            _player.ClosePlayerOnScreen(screenNum, GetSurface(guid));
        }

        public async Task<string> StartVideoOnAllScreens(Guid guid)
        {
            // The Player methods return tasks; each one is waited on through Result here, and its
            // value becomes this method's result.
            return _player.StartVideoOnAllScreens(GetSurface(guid)).Result;
        }

        public async Task<List<PlayerInfo>> GetPlayersInfo(Guid guid)
        {
            return _player.GetPlayersInfo(GetSurface(guid)).Result;
        }

        public async Task<string> GetDefaultProfile(Guid guid)
        {
            return _player.GetDefaultProfile(GetSurface(guid)).Result;
        }

        public async Task<string> GetCurrentProfile(Guid guid)
        {
            return _player.GetCurrentProfile(GetSurface(guid)).Result;
        }

        public async Task<string> SetDefaultProfile(string profile, Guid guid)
        {
            return _player.SetDefaultProfile(profile, GetSurface(guid)).Result;
        }

        public async Task<string> StartSyncVideos(Guid guid)
        {
            return _player.StartSyncVideos(GetSurface(guid)).Result;
        }

        public async Task<string> StartMultiScreenVideo(Guid guid)
        {
            return _player.StartMultiScreenVideo(GetSurface(guid)).Result;
        }

        /// <summary>
        /// Only the first settings record is searched. An unknown Guid makes List.Find return null,
        /// and that null is handed to the Player call unchanged. If there is no settings record at
        /// all, FirstOrDefault gives null and reading Surfaces throws NullReferenceException.
        /// </summary>
        private MplayerSettings GetSurface(Guid guid)
        {
           return _dataBaseContext.VideoSurfaceSettingsList.FirstOrDefault().Surfaces.Find(s => s.Guid == guid);

        }
        public async Task<string> StartExplorerOnVideoSurface(Guid guid)
        {
            return _player.StartExplorer(GetSurface(guid)).Result;
        }

        public async Task<string> StopExplorerOnVideoSurface(Guid guid)
        {
            return _player.StopExplorer(GetSurface(guid)).Result;

        }

        public async Task<string> RestartPCOnVideoSurface(Guid guid)
        {
            return _player.RebootPC(GetSurface(guid)).Result;
        }

        #region

        /// <summary>
        /// Appends a surface that has a fresh Guid and default settings, creating the Surfaces list
        /// first if the record has none. Returns the record as read again after saving.
        /// </summary>
        public async Task<VideoSurfaceSettings> Add()
        {
            var db = Startup.dataContext;

            var currentVideoSurfaceConfig = db.VideoSurfaceSettingsList.FirstOrDefault();

            if(currentVideoSurfaceConfig.Surfaces == null) currentVideoSurfaceConfig.Surfaces = new List<MplayerSettings>();

            currentVideoSurfaceConfig.Surfaces.Add(new MplayerSettings() { Guid = Guid.NewGuid() });
            // Update marks the whole record as modified so SaveChanges writes the new surface. The
            // event is raised only after the save, so listeners read the stored list.
            db.VideoSurfaceSettingsList.Update(currentVideoSurfaceConfig);
            db.SaveChanges();
            UpdateVideoSurfaceInfo();

            var settings = db.VideoSurfaceSettingsList.FirstOrDefault();

            return settings;
        }

        public async Task<VideoSurfaceSettings> Remove(string guid)
        {
            var db = Startup.dataContext;

            // A string that is not a Guid, such as "abc", changes nothing and returns the current
            // record.
            if (!Guid.TryParse(guid, out Guid surfaceGuid))
            {
                return db.VideoSurfaceSettingsList.FirstOrDefault();
            }

            var currentVideoSurfaceConfig = db.VideoSurfaceSettingsList.FirstOrDefault();
            var surfaceToRemove = currentVideoSurfaceConfig.Surfaces.FirstOrDefault(c => c.Guid == surfaceGuid);
            var surface = db.VideoSurfaceSettingsList.FirstOrDefault();
            currentVideoSurfaceConfig.Surfaces.Remove(surfaceToRemove);
            // The surface is dropped from the parent's list and also deleted as an entity, so its
            // own row goes away along with the link.
            db.Remove(surfaceToRemove);
            db.VideoSurfaceSettingsList.Update(currentVideoSurfaceConfig);
            db.SaveChanges();
            UpdateVideoSurfaceInfo();

            var settings = db.VideoSurfaceSettingsList.FirstOrDefault();

            return settings;
        }

        /// <summary>
        /// The EventArgs passed is a WebSocketMessage&lt;object&gt; whose Body is the whole
        /// settings record, not only the changed surface. WebSocketService.SendObject has a
        /// matching (object, EventArgs) signature.
        /// </summary>
        public event EventHandler VideoSurfaceChanged;

        private void UpdateVideoSurfaceInfo()
        {
            var db = Startup.dataContext;
            // Reads the record again when the event is raised instead of reusing the caller's
            // instance.
            var settings = db.VideoSurfaceSettingsList.FirstOrDefault();
            VideoSurfaceChanged?.Invoke(this, new WebSocket.WebSocketMessage<object>
            {
                Body = settings,
                Type = WebSocket.MessageType.VideoSurface
            });
        }
        #endregion
    }
}
