/*
 * Holds web view models. ScheduleItem turns a booking schedule entry into snake_case JSON and
 * works out its status, game, head count and user from the running session, the session history
 * and the entry's orders. SessionResult pairs a session with error text, and User carries an email
 * and password.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Collections.Generic;
using System.Linq;

using ControlService.Models;
using ControlService.Models.State;
using ControlService.Modules.State;

using Talmetia.Model;

namespace ControlService.Web.Model
{
    public class ScheduleItem
    {
        public ScheduleItem(Talmetia.Model.ScheduleItem item, ControlService.Models.Session session, List<Talmetia.Model.ScheduleItem> history = null)
        {
            BookingSessionId = item.BookingSessionId;
            BookingSessionTime = item.BookingSessionTime;
            Persons = item.AvailablePersons;
            PlaygroundId = item.PlaygroundId;
            // The session counts as current only when its schedule item's start time equals this
            // item's. A null session or null schedule item leaves it null.
            var currentSession = session?.ScheduleItem?.BookingSessionTime == BookingSessionTime ? session : null;
            var contains = history?.Any(i => i.BookingSessionTime == item.BookingSessionTime) ?? false;
            // Checks run in order: ongoing, then closed, then confirmed, then free. For example,
            // an item whose time is in history and that has orders is closed, not confirmed.
            Status = currentSession != null ? ScheduleItemStatus.ongoing
                : contains ? ScheduleItemStatus.closed
                : (item.Orders?.Any() ?? false) ? ScheduleItemStatus.confirmed
                : ScheduleItemStatus.free;
            Game = currentSession != null ? currentSession.App.Title : (item.Orders?.Any() ?? false ? item.Orders?.First()?.Game?.Name : null);
            // Replaces the value set from AvailablePersons: the current session's agent count,
            // else the first order's Persons, else 0.
            Persons = currentSession?.Agents.Count ?? (item.Orders?.Any() ?? false ? item.Orders.First().Persons : 0);
            User = (item.Orders?.Any() ?? false ? item.Orders.First().Name : null);
        }

        [JsonProperty("playsession_id")]
        public ulong? BookingSessionId { get; set; }

        [JsonProperty("playground")]
        public long PlaygroundId { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("time_start")]
        public string BookingSessionTime { get; set; }

        [JsonProperty("persons")]
        public long Persons { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum name, e.g. "ongoing", instead of its number.
        /// </summary>
        [JsonProperty("status"), JsonConverter(typeof(StringEnumConverter))]
        public ScheduleItemStatus Status { get; set; }

        [JsonProperty("game")]
        public string Game { get; set; }
    }

    public class SessionResult
    {
        public Session Session { get; set; }
        public string Error { get; set; }
    }
    public class User
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
