using System;

namespace Talmetia.Model
{
    /// <summary>
    /// A session booked in the cloud (the accounting side of a session played on a playground).
    /// </summary>
    public class Session
    {
        public Guid Id { get; set; }
        public long AppId { get; set; }
        public long? PlaygroundId { get; set; }
        public ulong? BookingSessionId { get; set; }
        public string BookingSessionDate { get; set; }
        public string BookingSessionTime { get; set; }
        public int PlayersCount { get; set; }
        public SessionType SessionType { get; set; }
        public DateTime Started { get; set; }
        public DateTime? Ended { get; set; }
    }

    public enum SessionType
    {
        ShowMode,
        TestMode,
        Promo
    }
}
