/*
 * Plugs build sync into the session lifecycle as an ISessionMiddleware, but each of its six hooks
 * has an empty body. Launch, duration changes, the end of the duration and finish of a session
 * therefore run as if it were not there. PreLaunchHook receives the configuration; the other hooks
 * receive the Session.
 */
using ControlService.Modules.Download;
using ControlService.Modules.Sessions;
using ControlService.Models;
using System.Security.Cryptography;

namespace ControlService.Modules.Sftp
{
    public class BuildSyncSessionMiddleware : ISessionMiddleware
    {
        private readonly ConfigService _configService;
        private readonly DownloadService _downloadService;
        public BuildSyncSessionMiddleware( ConfigService configService, DownloadService downloadService) {
            _configService = configService;
            _downloadService = downloadService;
        }

        public void OnChangeSessionDurationHook(Session session, int seconds) { }

        public void OnEndOfSessionDurationHook(Session session) { }

        public void PostFinishHook(Session session) { }

        public void PostLaunchHook(Session session) { }

        public void PreLaunchHook(SessionConfiguration conf) { }

        public void UpdateBookingSession(Session session) { }
    }
}
