/*
 * Plain record of one session run: the session and playground it used, the application and build,
 * start and stop times, duration, how it was launched and tracked, its language and launch count.
 * It has no logic of its own. Callers fill and read the properties.
 */
using System;
using Talmetia.Model;
using ControlService.Modules;
using ControlService.DataBaseContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Serilog;


namespace ControlService.Models
{
    public class SessionLog
    {
        public int Id { get; set; }
        /// <summary>
        /// Глобальный (серверный) идентификатор запуска сессии
        /// </summary>
        public int Gid { get; set; }
        public Guid Guid { get; set; }
        public string SessionType { get; set; }
        public int PlaygroundGid { get; set; }
        public Application App { get; set; }
        public string BuildVersion { get; set; }
        /// <summary>
        /// Nullable, so a record can exist before either time is known.
        /// </summary>
        public DateTime? Started { get; set; }
        public DateTime? Stopped { get; set; }
        public Talmetia.Model.Session BookingSession { get; set; }
        public int DurationMinutes { get; set; }
        public bool LaunchedByHub { get; set; }
        public string TrackingType { get; set; }

        /// <summary>
        /// Описание языка, на котором проходила сессия
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Количество запусков сессии
        /// </summary>
        public int Launches { get; set; }
    }
}
