using Talmetia.Model;
using ControlService.Models.Builds;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace ControlService.Models
{
    /// <summary>
    /// Runtime state of a running session. _timer checks elapsed time against DurationMinutes and
    /// the promo limits.
    /// </summary>
    public class Session
    {
        // DataBase identified
        public int Id { get; set; }

        // Session Global identifier
        public int Gid { get; set; }

        // Unique session ifentifier string
        public Guid Guid { get; set; }

        // Playground state
        public SessionState State { get; set; }

        // Session type
        public SessionType Type { get; set; }

        // Playground that runs this session
        public Playground Playground { get; set; }

        // Artifact selected to run on this class
        public ArtifactManifest Build { get; set; }

        // Application runned with his artifact
        public Application App { get; set; }

        // Dictionary with agent guid and ID's
        public Dictionary<int, Agent> Agents { get; set; }

        // Server that runs with this session
        public Agent Server { get; set; }

        // Admin that runs with this session
        public Agent Admin { get; set; }

        // Observer that runs with this session
        public Agent Observer { get; set; }

        // Client Server that runs with this session
        public Agent ClientServer { get; set; }

        // Server proccess descriptor
        public global::Agent.Models.ProcessDescriptor ServerProcessDescriptor { get; set; } = null!;

        // Admin proccess descriptor
        public global::Agent.Models.ProcessDescriptor AdminProcessDescriptor { get; set; } = null!;

        // Client SErver descriptor
        public global::Agent.Models.ProcessDescriptor ClientServerProcessDescriptor { get; set; } = null!;
        // Observer proccess descriptor
        public global::Agent.Models.ProcessDescriptor ObserverProcessDescriptor { get; set; } = null!;

        public string ExecutedSteamGameProcess { get; set; }

        public string ExecutedSteamGamePath { get; set; }

        // guid -> proccess descriptor for each headset
        [JsonIgnore]
        public Dictionary<Agent, global::Agent.Models.ProcessDescriptor> ClientProcessDescriptors { get; set; }

        public DateTime? Started { get; set; }
        public DateTime? Stopped { get; set; }

        // Если с запуском системы не получилось, то ставим False, чтобы не запускать заново. ( Обыкновенно из-за зацикливания)
        public bool InitialLaunch { get; set; } = true;

        public DateTime? EndTimePlan { get; set; } = null;

        public string? BookTime { get; set; } = null;

        public Talmetia.Model.Session? BookingSession { get; set; } = null;

        // Количество переподключений ( больше 3х - вырубаем систему)
        public int Launches { get; set; } = 0;

        public ScheduleItem? ScheduleItem { get; set; } = null;

        // Время куда нужно бронировать, если система будет работать больше
        public int DurationMinutes { get; set; }

        public bool LaunchedByHub { get; set; }

        // Flag to determine streamer can stream ingame sound
        public bool CanStream { get; set; } = false;

        // Путь до конфига
        public string SessionConfigPath { get; set; }

        // Пресет старта анкор стены, хардкод
        public string AnchorPreset { get; set; }

        // Выбранный язык в сессии, результат акции
        public Language Language { get; set; } = null!;

        // Какое входило сообщение с последним уведомлением до конца сессии отправляетося клиенту( генерация акций)
        public int EndNotificationCount { get; set; } = 0;

        // Paсширенная конфигурация сессии, вдруг ее захотят запустить еще раз
        public SessionConfiguration? Configuration { get; set; } = null;

        // Таймер для обновления количества играющих, пришлось сделать, потому что сервер не сразу видит как клиентов выходят
        [JsonIgnore]
        public System.Threading.Timer PlayerCountUpdateTimer { get; set; } = null;
        public int PreviousPlayersCount { get; set; } = 0;

        // Тип трекинга hmd and 2controllers or hmd and controllers
        public TrackingType TrackingType { get; set; } = TrackingType.Hmd_2Controller_1Tracker;

        /// <summary>
        /// Enumerate all session agents including admin, server, and clients
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Agent> AllAgents
        {
            // Agents must be non-null. Clients come first, then Server, Admin, ClientServer and
            // Observer. Null roles are skipped, and Admin, ClientServer and Observer are skipped
            // if already present.
            get
            {
                var result = Agents.Values.ToList();

                if (Server != null)
                    result = result.Concat(new List<Agent> { Server }).ToList();
                if (Admin != null && !result.Contains(Admin))
                    result = result.Concat(new List<Agent> { Admin }).ToList();
                if (ClientServer != null && !result.Contains(ClientServer))
                    result = result.Concat(new List<Agent> { ClientServer }).ToList();
                if (Observer != null && !result.Contains(Observer))
                    result = result.Concat(new List<Agent> { Observer }).ToList();

                return result;
            }
        }

        /// <summary>
        /// Session ID that donesn't take part in any CRUD operations on database. JsonProperty is used here to identify instance
        /// of session object
        /// </summary>
        public int? Sid { get; set; }

        /// <summary>
        /// Флаг для выбора серверной библиотеки для матчмейкинга
        /// </summary>
        public bool? IsServerMatchmakingSession { get; set; }

        /// <summary>
        /// Флаг для выбора клиентской библиотеки для матчмейкинга
        /// </summary>
        public bool? IsClientMatchmakingSession { get; set; }
        
        /// <summary>
        /// Ip сервера
        /// </summary>
        public string ServerIp { get; set; } = null!;

        /// <summary>
        /// Every 5000 ms. System.Timers raises Elapsed on thread-pool threads, so handlers run off
        /// the caller's thread.
        /// </summary>
        [JsonIgnore]
        private System.Timers.Timer _timer = new System.Timers.Timer(5000);


        public event EventHandler Timeout;
        public event EventHandler Tick;

        /// <summary>
        /// DurationMinutes is updated on every call, even while the timer runs. The handler is only
        /// subscribed when the timer was not enabled, so repeated calls do not subscribe twice.
        /// Started must be set before the first tick.
        /// </summary>
        internal void StartTimer(int duartionMinutes)
        {
            DurationMinutes = duartionMinutes;
            if (!_timer.Enabled)
            {
                _timer.Start();
                _timer.Elapsed += _timer_Elapsed;
            }
        }

        /// <summary>
        /// Unsubscribes, stops and disposes the timer.
        /// </summary>
        internal void StopTimer()
        {
            _timer.Elapsed -= _timer_Elapsed;
            _timer.Stop();
            _timer.Dispose();
        }

        /// <summary>
        /// Promo limits in minutes: RalreLio and QuakeArena 8, Menu 21, all others 5.
        /// </summary>
        private int GetMaxPromoDuration()
        {
            switch (Playground.Type)
            {
                case PlaygroundType.RalreLio:
                    return 8;
                case PlaygroundType.QuakeArena:
                    return 8;
                case PlaygroundType.Menu:
                    return 21;
                default:
                    return 5;
            }
        }

    private void _timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Local-time minutes since Started. A negative value, such as after a clock change, is
      // treated as a timeout below.
      var minutes_passed = (DateTime.Now - Started.Value).TotalMinutes;

      try
      {
        // Exceptions from Tick handlers are swallowed so the timeout checks still run.
        Tick?.Invoke (this, EventArgs.Empty);
      }
      catch (Exception)
      {
      }

      // Example: DurationMinutes 30 and 30.1 minutes passed raises Timeout once and stops the
      // timer.
      if (minutes_passed > DurationMinutes || minutes_passed < 0)
      {
        Timeout?.Invoke(this, EventArgs.Empty);
        StopTimer();
      }

      // The timer is not stopped here, so Timeout repeats every 5 s after the limit while the
      // promo stays Started. For example, a Menu promo repeats from minute 21.
      if(Type == SessionType.Promo &&  State == SessionState.Started)
      {
        if(minutes_passed >= GetMaxPromoDuration())
        {
          Timeout?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    }
}
