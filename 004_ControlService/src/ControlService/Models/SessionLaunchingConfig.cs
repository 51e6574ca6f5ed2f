/*
 * Gathers what one session launch uses: manifest, session, applications, settings, start time,
 * agent guid, client agents and a cancellation token. It also has flags for stopping audio and for
 * starting the server and the admin.
 */
using Talmetia.Model;
using ControlService.Models.Builds;
using ControlService.Models.Settings;
using System.ComponentModel.DataAnnotations.Schema;

namespace ControlService.Models
{
    public class SessionLaunchingConfig
    {
        public ArtifactManifest Manifest { get; set; }

        public Session Session { get; set; }

        public Application Application { get; set; }

        public List<Application> Applications { get; set; }

        public ControlService.Models.Settings.Settings Settings { get; set; }

        public DateTime SessionStart { get; set; }

        public string Artifact { get; set; }

        public string Error { get; set; }

        public Guid AgentGuid { get; set; }

        public CancellationToken Token { get; set; }

        public List<AgentWrapper> ClientAgents { get; set; }

        // Нужно ли останавливать воспроизведения аудио приветствия и аудио с музыкой
        public bool StopPlayngAudio { get; set; } = false;

        // Нужно ли запускать сервер
        public bool RunServer { get; set; } = false;

        // Нужно ли запускать админа
        public bool RunAdmin { get; set; } = false;
    }
}
