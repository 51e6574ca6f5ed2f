/*
 * Sends the booking record of a played session to the cloud. StartBookingSession fills a
 * BookingSession and puts it with StartSessionRequest. Later calls post the same object through
 * UpdateNativeSession or UpdateSessionRequest. The start hands its task back, so a failure reaches
 * the caller, while the update and the close log a failure instead of throwing it.
 */
using System;
using System.Threading.Tasks;
using ControlService.Models;
using Serilog;
using Talmetia.API.Internal.Session;
using BookingSession = global::Talmetia.Model.Session;
using ScheduleItem = global::Talmetia.Model.ScheduleItem;
using SessionType = global::Talmetia.Model.SessionType;

namespace ControlService.Modules.Sessions
{
    /// <summary>
    /// The booking (accounting) session of each session played, opened, updated and closed on the maker's cloud.
    /// </summary>
    public class TalmetiaSite
    {
        /// <summary>
        /// Static, so the Location tag holds CurrentLocationGid as it was when the type was first
        /// used.
        /// </summary>
        private static readonly ILogger log = Log.ForContext<TalmetiaSite>().ForContext("Location", Startup.CurrentLocationGid);

        public Task<BookingSession> StartBookingSession(Guid sessionGuid, Playground playground, Application application,
            int playersCount, SessionType sessionType, ScheduleItem scheduleItem)
        {
            // The cloud record takes the played session's guid as its Id. Without a schedule item
            // the three booking fields stay null; with one, the date goes out as zero-padded
            // year-month-day.
            var bookingSession = new BookingSession
            {
                Id = sessionGuid,
                AppId = application.Gid,
                PlaygroundId = playground.Gid,
                PlayersCount = playersCount,
                SessionType = sessionType,
                Started = DateTime.UtcNow,
                BookingSessionId = scheduleItem?.BookingSessionId,
                BookingSessionDate = scheduleItem?.BookingSessionDate.ToString("yyyy-MM-dd"),
                BookingSessionTime = scheduleItem?.BookingSessionTime
            };
            return new StartSessionRequest(bookingSession).PutAsync();
        }

        public static async Task CloseBookingSession(BookingSession bookingSession)
        {
            try
            {
                await new UpdateSessionRequest(bookingSession).PostAsync();
            }
            catch (Exception e)
            {
                log.Error(e, "Error closing booking session {Id}", bookingSession.Id);
            }
        }

        public static async Task UpdateBookingSession(BookingSession bookingSession)
        {
            try
            {
                await new UpdateNativeSession(bookingSession).PostAsync(1);
            }
            catch (Exception e)
            {
                log.Error(e, "Error updating booking session {Id}", bookingSession.Id);
            }
        }
    }
}
