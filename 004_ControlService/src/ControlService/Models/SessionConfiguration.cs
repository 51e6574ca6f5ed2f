using Talmetia.Model;
using ControlService.DataBaseContext;
using ControlService.Models.Builds;
using ControlService.Modules;
using ControlService.Modules.Registry;
using System.ComponentModel.DataAnnotations.Schema;

namespace ControlService.Models
{
    /// <summary>
    /// Stored parameters for launching a session again. Build, Playground and Application are not
    /// mapped and are looked up on every get.
    /// </summary>
    public class SessionConfiguration
    {
        // DataBase identified
        [Newtonsoft.Json.JsonIgnore]
        public int Id { get; set; }

        // Playground that runs this session
        public int PlaygroundId { get; set; }

        // Artifact selected to run on this class
        public int BuildId { get; set; }

        // Application runned with his artifact
        public int AppId { get; set; }

        // Session type
        public SessionType Type { get; set; }

        // Dictionary with agent guid and ID's
        public List<Agent> Agents { get; set; }

        public ScheduleItem? ScheduleItem { get; set; } = null;

        // Если с запуском системы не получилось, то ставим False, чтобы не запускать заново. (Обыкновенно из-за зацикливания)
        public bool InitialLaunch { get; set; } = true;

        // Путь до конфига
        public string SessionConfigPath { get; set; }

        // Пресет старта анкор стены, хардкод
        public string AnchorPreset { get; set; }

        // Выбранный язык в сессии, результат акции
        public Language Language { get; set; } = null;

        // Тип трекинга hmd and 2controllers or hmd and controllers
        public TrackingType TType { get; set; } = TrackingType.Hmd_Only;


        // Артефакт
        [NotMapped]
        public ArtifactManifest Build { get {
                // Null when no manifest has BuildId. An empty manifest is returned only if the
                // lookup throws.
                try
                {
                    return RegistryService.ManifestList.FirstOrDefault(bld => bld.Id == BuildId);
                }catch
                {
                    return new ArtifactManifest();
                }
             } }

        [NotMapped]
        public Playground Playground
        {
            get
            {
                // The shared Startup.dataContext is disposed by this using on every get.
                // PlaygroundId is compared with Gid, not Id.
                using var db = Startup.dataContext;

                var locationGid = Startup.CurrentLocationGid;

                return db.Playgrounds.FirstOrDefault(p => p.Gid == PlaygroundId);
            }
        }

        [NotMapped]
        public Application Application
        {
            get
            {
                using var db = Startup.dataContext;

                // AppId is compared with the application's Id.
                return db.Applications.FirstOrDefault(a => a.Id == AppId).NotNull();
            }
        }
    }
}
