using System;
using System.IO;
using ControlService.Models;
using ControlService.Models.Settings;
using HTTPProtocol.Models.Config;
using HTTPProtocol.Models.Settings;

namespace ControlService.Modules
{
    using Agent = ControlService.Models.Agent;

    public class ConfigService
    {
        /// <summary>
        /// The maker's folder on this PC; builds, tracking inis, ADB and playground images go under it.
        /// </summary>
        public static string GetPathToTalmetiaFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Talmetia");

        /// <summary>
        /// The service's config folder (beside its database), where the older version kept its config as JSON files.
        /// </summary>
        public string ConfigRoot { get; set; } = Path.Combine(GetPathToTalmetiaFolder, "Location Control System", "ControlService", "Config");

        #region the older version's JSON config

        public ConfigCollectionComponent<Agent> Agents => new(ConfigRoot, "agents.json");

        public ConfigComponent<OldLocation> Location => new(ConfigRoot, "location.json");

        public ConfigComponent<WebSettings> Settings => new(ConfigRoot, "settings.json");

        #endregion

        /// <summary>
        /// The settings an agent gets from the service.
        /// </summary>
        public AgentSettings GetCurrentAgentSettings(Agent agent)
        {
            return new AgentSettings { BuildsPaths = agent.BuildsPaths };
        }

        public static string GetPathForPlaygroundImage(int playgroundId)
        {
            return GetPathForPlaygroundImageToDelete(playgroundId.ToString());
        }

        public static string GetPathForPlaygroundImageToDelete(string playgroundId)
        {
            Directory.CreateDirectory(Models.Settings.Settings.GetPlaygroundsImagePath);
            return Path.Combine(Models.Settings.Settings.GetPlaygroundsImagePath, playgroundId + ".webp");
        }
    }
}
