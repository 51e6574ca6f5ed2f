/*
 * Records finished sessions and reads them back for browsing. `LogSession` appends each session as
 * YAML to a per-month file and also adds it as a `SessionLog` row. The read methods all query that
 * table: listing months that have sessions, filtering to one month, and paging newest first.
 * Separately, schedule items are kept in a JSON config collection inside a folder named after the
 * current day.
 */
using Talmetia.Model;
using ControlService.DataBaseContext;
using ControlService.Models;
using HTTPProtocol.Models.Config;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using Session = ControlService.Models.Session;

namespace ControlService.Modules.Registry
{
    public class SessionHistoryService
    {
        private readonly ILogger log = Log.ForContext(typeof(SessionHistoryService)).ForContext("Location", Startup.CurrentLocationGid);

        /// <summary>
        /// The YAML file name is the year.month stamp followed by this suffix and ".yaml", giving
        /// one file per month.
        /// </summary>
        private string _fileMask = "_sessionsV2";

        private string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talmetia", "Location Control System",
                "ControlService", "Sessions");
        /// <summary>
        /// Builds the day-stamped folder path and creates the folder if it is missing. It is read
        /// only in `InitConfig` during construction, so the schedule file stays in the folder of
        /// the day the service was created.
        /// </summary>
        public string ConfigRoot
        {
            get
            {
                var solutionPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talmetia", "Location Control System",
                "ControlService", "LaunchedSessions", DateTime.Now.ToString(@"yyyy.MM.dd"));
                if (!Directory.Exists(solutionPath))
                {
                    Directory.CreateDirectory(solutionPath);

                }
                return solutionPath;
            }
        }

        /// <summary>
        /// Each access copies the current items into a new list.
        /// </summary>
        public List<ScheduleItem> Items => ScheduleItem.Items().ToList();

        public ConfigCollectionComponent<ScheduleItem> ScheduleItem { get; private set; }

        public SessionHistoryService()
        {
            InitConfig();
        }

        private void InitConfig()
        {
            ScheduleItem = new ConfigCollectionComponent<ScheduleItem>(ConfigRoot, "scheduleItems.json");
        }

        public void AddScheduleItem(ScheduleItem value)
        {
            // Only one schedule item is kept per `BookingSessionTime`; later items with the same
            // time are dropped.
            if (!ScheduleItem.Items().Any(i => i.BookingSessionTime == value.BookingSessionTime))
                ScheduleItem.InsertItem(value);
        }

        /// <summary>
        /// The directory is ensured first, then the YAML line is appended, then the row is saved.
        /// If the database save fails, the YAML entry is already written.
        /// </summary>
        public void LogSession(Session session)
        {
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }

            using (var dataContext = Startup.dataContext)
            {
                var log = new SessionLog()
                {
                    Id = session.Id,
                    Gid = session.Gid,
                    Guid = session.Guid,
                    SessionType = session.Type.ToString(),
                    PlaygroundGid = session.Playground.Gid,
                    BuildVersion = session.Build.Description.BuildVersion,
                    App = dataContext.Applications.Where(a => a.Gid == session.App.Gid).FirstOrDefault(),
                    Started = session.Started,
                    Stopped = session.Stopped,
                    BookingSession = session.BookingSession,
                    DurationMinutes = session.DurationMinutes,
                    LaunchedByHub = session.LaunchedByHub,
                    TrackingType = session.TrackingType.ToString(),
                    Language = session.Language.Title,
                    Launches = session.Launches,
                };

                var dateFileMask = DateTime.Now.ToString(@"yyyy.MM");

                // Opening in append mode adds each session to the month's file. Each call
                // serializes a one-element list, so the file becomes a run of YAML sequences
                // separated by blank lines.
                using (StreamWriter file = new StreamWriter(Path.Combine(LogPath, dateFileMask + _fileMask + ".yaml"), true))
                {
                    var serializer = new SerializerBuilder()
                    .WithNamingConvention(CamelCaseNamingConvention.Instance)
                    .Build();

                    serializer.Serialize(file, new List<SessionLog>
                    {
                        log
                    });
                    file.WriteLine("");
                    file.Close();
                }

                dataContext.SessionHistory.Add(log);
                dataContext.SaveChanges();
            }
        }

        private List<SessionLog> GetLogsList()
        {
            using (var dataContext = Startup.dataContext)
            {
                // `Include` loads each log's `App` so it is available after the context is
                // disposed.
                var logs = dataContext.SessionHistory.Include(s => s.App).ToList();
                return logs;
            }
        }

        /// <summary>
        /// Returns the distinct year.month stamps of the logged sessions in the order first seen;
        /// sessions without `Started` are skipped.
        /// </summary>
        public List<string> GetAvailableLogs()
        {
            var logs = GetLogsList();
            var availableDates = new List<string>();

            foreach (var item in logs)
            {
                var date = item.Started?.ToString(@"yyyy.MM");
                if (date == null)
                {
                    continue;
                }
                else if (!availableDates.Contains(date))
                {
                    availableDates.Add(date);
                }
            }

            return availableDates;
        }

        public List<SessionLog> ReadLogsForMonth(string date)
        {
            // Expects year.month text as produced by `GetAvailableLogs`. A missing dot or a
            // non-numeric part throws.
            int curr_year = Convert.ToInt32(date.Split('.')[0]);
            int curr_month = Convert.ToInt32(date.Split('.')[1]);

            var logs = GetLogsList();
            logs = logs.Where(s => (s.Started.HasValue && s.Started.Value.Month == curr_month && s.Started.Value.Year == curr_year)).ToList();
            if (logs == null) return new List<SessionLog>();
            else return logs;
        }

        /// <summary>
        /// The literal text "null", as a query string may carry, also means no month filter. For
        /// example, 23 logs with a page size of 10 give ceil(2.3) = 3 pages.
        /// </summary>
        public int GetPageCount(int pageSize, string date = null)
        {
            var logs = new List<SessionLog>();

            if (date == null || date == "null") logs = GetLogsList();

            else logs = ReadLogsForMonth(date);

            return (int)Math.Ceiling(logs.Count() / (double)pageSize);
        }

        public List<SessionLog> GetSessionsFiltered(int page = 1, int pageSize = 10, string date = null)
        {
            var logs = new List<SessionLog>();

            if (date == null || date == "null") logs = GetLogsList();

            else logs = ReadLogsForMonth(date);

            // Pages are 1-based and newest first: page 3 of size 10 skips 20 and takes 10. Logs
            // with no `Started` value sort last, since null compares lowest.
            return logs.OrderByDescending(session => session.Started)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();
        }
    }
}
