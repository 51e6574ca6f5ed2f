using ControlService.Models;

namespace ControlService.Modules.Sessions
{
    /// <summary>
    /// A part that takes its own steps around every session (accounting, cloud PCs, build sync), added to the
    /// <see cref="SessionService"/> at the start.
    /// </summary>
    public interface ISessionMiddleware
    {
        void PreLaunchHook(SessionConfiguration conf);

        void PostLaunchHook(Session session);

        void PostFinishHook(Session session);

        void OnChangeSessionDurationHook(Session session, int seconds);

        void OnEndOfSessionDurationHook(Session session);

        void UpdateBookingSession(Session session);
    }
}
