using System;
using System.Collections.Generic;
using System.Threading;
using ControlService.Models;
using ControlService.Web.Model;
using Session = ControlService.Models.Session;

namespace ControlService.Modules.Sessions
{
    /// <summary>
    /// How the sessions of one type of application are prepared, launched on the agents and finished; it keeps
    /// its own sessions.
    /// </summary>
    public interface ISessionBehaviour
    {
        event EventHandler<Session> SessionStarted;

        event EventHandler<Session> SessionFinished;

        SessionResult Prepare(SessionConfiguration conf);

        SessionResult Launch(Session session, Application application, CancellationToken token, bool stopPlayingAudio = false,
            bool runServer = true, bool runAdmin = true);

        SessionResult OnFinish(Session session, bool launchHub = false, bool playAudio = false);

        Session CancelSession(Session session);

        Session Get(Guid guid);

        Session GetCurrentSession(int playgroundGid);

        List<Session> List();

        void SetCurrentSession(Session session);

        void StartSessionTimer(Session session);
    }
}
