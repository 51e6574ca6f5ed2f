/*
 * Links sessions to booking records. After launch it starts a booking session in the background,
 * stores it on the session and saves a backup. On finish it closes that booking, and
 * UpdateBookingSession forwards changes to it. The duration and pre-launch hooks are empty.
 */
using Serilog;
using ControlService.Models;

namespace ControlService.Modules.Sessions
{
    public class AccountingSessionMiddleware : ISessionMiddleware
    {
        private readonly TalmetiaSite _talmetiaSite;

        private readonly ILogger log = Serilog.Log.ForContext(typeof(AccountingSessionMiddleware))
            .ForContext("Location", Startup.CurrentLocationGid);

        public AccountingSessionMiddleware(TalmetiaSite talmetiaSite)
        {
            _talmetiaSite = talmetiaSite;
        }

        public void OnChangeSessionDurationHook(Session session, int seconds)
        {
        }

        public void OnEndOfSessionDurationHook(Session session)
        {
        }

        public void PostFinishHook(Session session)
        {
            if (session.BookingSession != null) TalmetiaSite.CloseBookingSession(session.BookingSession);
        }


        public void PostLaunchHook(Session session)
        {
            // Task.Run lets the hook return before the booking exists. Until the task sets
            // BookingSession, PostFinishHook and UpdateBookingSession see null and skip the
            // booking. Nothing awaits the task, so errors are only logged here.
            Task.Run(async () =>
            {
                try
                {
                    var bookingSession = await _talmetiaSite.StartBookingSession(session.Guid,
                        session.Playground,
                        session.App,
                        session.Agents.Count(),
                        session.Type,
                        session.ScheduleItem);
                    session.BookingSession = bookingSession;
                    BackupSessionService.SaveSessionAsync(session);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Error starting booking session");
                }
            });
        }


        public void PreLaunchHook(SessionConfiguration conf)
        {
        }


        public void UpdateBookingSession(Session session)
        {
            if (session.BookingSession != null)
                TalmetiaSite.UpdateBookingSession(session.BookingSession);
        }
    }
}
